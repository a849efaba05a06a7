using System.Drawing;
using System.Windows.Forms;
using Microsoft.CodeAnalysis.Classification;
using CODE = Microsoft.CodeAnalysis.VisualBasic;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    /// <summary>
    /// Partition the content of <see cref='RichScriptEdit'/> to the lexical
    /// components which can be identified as keywords or tokens.
    /// </summary>
    public class VbTokenizer : RoslynTokenizer
    {
        /// <summary>
        /// Construct a tokenizer over the given <see cref='RichScriptEdit'/>.
        /// </summary>
        /// <param name="textBox">The editor containing this Tokenizer.</param>
        public VbTokenizer(RichScriptEdit textBox)
            : base(textBox)
        {
        }

        /// <summary>
        /// Type-like names share TypeColor; other classifications fall back to the base colouring.
        /// </summary>
        protected override Color GetSyntaxColor(ClassifiedSpan span)
        {
            switch (span.ClassificationType)
            {
                case ClassificationTypeNames.ClassName:
                case ClassificationTypeNames.DelegateName:
                // Modules are coloured like other type names, a distinction only Visual Basic has.
                case ClassificationTypeNames.StructName:         
                case ClassificationTypeNames.ModuleName:
                case ClassificationTypeNames.EnumName:
                case ClassificationTypeNames.InterfaceName:
                case ClassificationTypeNames.TypeParameterName:
                    return TypeColor;

                // Anything not a type name, including keywords and members, is left to the base
                // tokenizer.
                default:
                    return base.GetSyntaxColor(span);
            }
        }
    }
}
