/*
 * Chooses editor colors for C# code on top of the shared Roslyn tokenizer. Every classification
 * that names a type, including type parameters and modules, gets TypeColor, and all others fall
 * back to the base mapping.
 */
namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    using System.Drawing;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.Classification;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.FindSymbols;

    public class CsTokenizer : RoslynTokenizer
    {
        public CsTokenizer(RichScriptEdit textBox)
            : base(textBox)
        {
        }

        protected override Color GetSyntaxColor(ClassifiedSpan span)
        {
            switch (span.ClassificationType)
            {
                case ClassificationTypeNames.ClassName:
                case ClassificationTypeNames.InterfaceName:
                case ClassificationTypeNames.DelegateName:
                case ClassificationTypeNames.EnumName:
                case ClassificationTypeNames.StructName:
                case ClassificationTypeNames.ModuleName:
                case ClassificationTypeNames.TypeParameterName:
                    return TypeColor;
            }

            return base.GetSyntaxColor(span);
        }

        /// <summary>
        /// NamedType symbols share TypeColor with classified type names, so both paths color types
        /// alike; any other kind gets IdentifierColor.
        /// </summary>
        protected virtual Color GetSymbolColor(SymbolKind kind)
        {
            switch (kind)
            {
                case SymbolKind.NamedType:
                    return TypeColor;

                default:
                    return IdentifierColor;
            }
        }
    }
}
