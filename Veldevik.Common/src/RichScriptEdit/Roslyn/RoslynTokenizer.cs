/*
 * Keeps a Roslyn document in step with a rich text box and colours the box's text from it. Update
 * gets the solution from the text box, points script search paths at the file's folder for .csx
 * and .vbx files, and replaces or adds the document. ReparseSyntax pushes the current text into
 * that document and starts HighlightText. HighlightText first resets the formatting and colours
 * the classified spans, then underlines the semantic model's diagnostics in a second pass. Each
 * pass restores the box's Modified flag, and a cancelled ParseTokenSource ends the work silently
 * at its next check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Veldevik.Common.RichScriptEdit.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.Text;
using Color = System.Drawing.Color;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    /// <summary>
    /// Parses source code written in Visual C# using Roslyn compiler.
    /// </summary>
    public class RoslynTokenizer : Tokenizer
    {
        /// <summary>
        /// The maximum diagnostic count.
        /// </summary>
        public const int MaxDiagnosticCount = 100;
        
        /// <summary>
        /// Obtained from the text box in Update; while it is null, ReparseSyntax clears Document
        /// and skips highlighting.
        /// </summary>
        private RoslynSolution solution;

        public RoslynTokenizer(RichScriptEdit textBox)
            : base(textBox)
        {
        }

        public Microsoft.CodeAnalysis.Document Document { get; set; }

        public override object TextDocument
        {
            get => Document;
        }

        /// <summary>
        /// Pushes the box's current text into the Roslyn document before recolouring. Passing the
        /// previous Document skips the lookup by file name when a document is already held.
        /// </summary>
        public override void ReparseSyntax()
        {
            base.ReparseSyntax();
            Document = solution != null ? solution.ReplaceDocument(
                Document, TextBox.FileName, TextBox.Text) : null;
            if (Document == null)
                return;

            HighlightText(Document);
        }

        public override void Update(string fileName, string text)
        {
            base.Update(fileName, text);
            // Fetched again on every Update, so a text box that switches solutions is followed.
            solution = TextBox.GetSolution();
            if (solution != null)
            {
                // Lower-cased, so ".CSX" matches as well. Both script extensions use the file's
                // own folder as the script search path, which RoslynSolution applies only to
                // script projects.
                string ext = System.IO.Path.GetExtension(fileName).ToLower();
                switch (ext)
                {
                    case ".csx":
                        solution.ScriptSearchPaths = new string[]
                        {
                            System.IO.Path.GetDirectoryName(fileName),
                        };
                        break;
                    case ".vbx":
                        solution.ScriptSearchPaths = new string[]
                        {
                            System.IO.Path.GetDirectoryName(fileName),
                        };
                        break;
                }
                
                // A null document makes ReplaceDocument look the file up by name, so reopening a
                // file updates its existing document instead of adding a second one.
                Document = solution.ReplaceDocument(null, fileName, text);
            }
            else
                Document = null;
        }

        protected virtual Color GetSyntaxColor(ClassifiedSpan span)
        {
            switch (span.ClassificationType)
            {
                case ClassificationTypeNames.Comment:
                    return CommentColor;

                case ClassificationTypeNames.Identifier:
                    return IdentifierColor;

                case ClassificationTypeNames.Keyword:
                case ClassificationTypeNames.ControlKeyword:
                    return ReswordColor;

                case ClassificationTypeNames.NumericLiteral:
                    return NumberColor;

                case ClassificationTypeNames.PreprocessorKeyword:
                    return DirectiveColor;

                // Preprocessor text takes the string colour, not the directive colour.
                case ClassificationTypeNames.PreprocessorText:
                    return StringColor;

                case ClassificationTypeNames.Punctuation:
                    return SymbolColor;

                case ClassificationTypeNames.StringLiteral:
                case ClassificationTypeNames.VerbatimStringLiteral:
                    return StringColor;

                case ClassificationTypeNames.XmlDocCommentAttributeName:
                case ClassificationTypeNames.XmlDocCommentAttributeQuotes:
                case ClassificationTypeNames.XmlDocCommentAttributeValue:
                case ClassificationTypeNames.XmlDocCommentCDataSection:
                case ClassificationTypeNames.XmlDocCommentComment:
                case ClassificationTypeNames.XmlDocCommentDelimiter:
                case ClassificationTypeNames.XmlDocCommentEntityReference:
                case ClassificationTypeNames.XmlDocCommentName:
                case ClassificationTypeNames.XmlDocCommentProcessingInstruction:
                case ClassificationTypeNames.XmlLiteralAttributeName:
                case ClassificationTypeNames.XmlLiteralAttributeQuotes:
                case ClassificationTypeNames.XmlLiteralAttributeValue:
                case ClassificationTypeNames.XmlLiteralCDataSection:
                case ClassificationTypeNames.XmlLiteralComment:
                case ClassificationTypeNames.XmlLiteralDelimiter:
                case ClassificationTypeNames.XmlLiteralEmbeddedExpression:
                case ClassificationTypeNames.XmlLiteralEntityReference:
                case ClassificationTypeNames.XmlLiteralName:
                case ClassificationTypeNames.XmlLiteralProcessingInstruction:
                case ClassificationTypeNames.XmlLiteralText:
                    return XmlCommentColor;

                // Plain text inside XML doc comments takes the ordinary comment colour; the other
                // doc-comment parts above use XmlCommentColor.
                case ClassificationTypeNames.XmlDocCommentText:
                    return CommentColor;

                default:
                    // Unlisted types, such as class and method names, get the whitespace colour.
                    return WhitespaceColor;
            }
        }

        protected virtual void AddSyntaxToken(ClassifiedSpan span)
        {
            Color color = GetSyntaxColor(span);
            // Span offsets index the document text, which came from TextBox.Text, so they line up
            // with the box's characters.
            AddSyntaxColor(span.TextSpan.Start, span.TextSpan.Length, color);
        }

        private async void HighlightText(Microsoft.CodeAnalysis.Document document)
        {
            // The token is read once, so cancelling ParseTokenSource for a newer pass stops this
            // one at its next check.
            var cancellationToken = ParseTokenSource.Token;
            try
            {
                var sourceText = await document.GetTextAsync(cancellationToken);
                if (sourceText == null)
                    return;
                cancellationToken.ThrowIfCancellationRequested();
                // The whole text is classified in one call; this call does not observe the pass's
                // token, which is checked again right after it.
                var spans = Microsoft.CodeAnalysis.Classification.Classifier.GetClassifiedSpansAsync(
                    document, new TextSpan(0, sourceText.Length), CancellationToken.None).Result;
                if (spans == null)
                    return;
                cancellationToken.ThrowIfCancellationRequested();

                // Modified is saved here and restored in finally, so recolouring leaves the box's
                // modified state as it was.
                bool modified = TextBox.Modified;
                TextBox.BeginUpdate();
                TextBox.DisableUndo();
                try
                {
                    // Formatting is reset to black with no underline first, so colours from the
                    // previous pass do not remain on text that changed. The colour is reset line
                    // by line without the line endings: Mono's text box recoloured whole keeps an
                    // empty run past a line's end, and a click there puts the caret on the next line.
                    int start = 0;
                    foreach (string line in TextBox.Text.Split('\n'))
                    {
                        if (line.Length > 0)
                        {
                            TextBox.Select(start, line.Length);
                            TextBox.SelectionColor = Color.Black;
                        }
                        // The +1 counts the '\n' that Split removed; for "ab\ncd" the second line
                        // starts at 3.
                        start += line.Length + 1;
                    }
                    TextBox.Select(0, TextBox.TextLength);
                    TextBox.SetUnderlineStyle(UnderlineStyle.None, UnderlineColor.None);
                    // Token colours go on after the reset, each span coloured by GetSyntaxColor.
                    AddSyntaxTokens(spans);
                }
                finally
                {
                    TextBox.EnableUndo();
                    TextBox.EndUpdate();
                    TextBox.Modified = modified;
                }

                cancellationToken.ThrowIfCancellationRequested();
                // The semantic model is requested only after the colours are applied, so the
                // underlines arrive in a second pass with its own cancellation checks.
                var model = await document.GetSemanticModelAsync(cancellationToken);
                if (model == null)
                    return;
                cancellationToken.ThrowIfCancellationRequested();

                modified = TextBox.Modified;
                TextBox.BeginUpdate();
                TextBox.DisableUndo();
                try
                {
                    AddDiagnostics(model.GetDiagnostics());
                }
                finally
                {
                    TextBox.EnableUndo();
                    TextBox.EndUpdate();
                    TextBox.Modified = modified;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }


        private void AddSyntaxTokens(IEnumerable<ClassifiedSpan> spans)
        {
            foreach (var span in spans)
                AddSyntaxToken(span);
        }

        private void AddDiagnostics(ImmutableArray<Diagnostic> diagnostics)
        {
            // Hidden diagnostics are skipped, and at most MaxDiagnosticCount (100) are underlined;
            // with 150 errors, only the first 100 in the model's order are shown.
            foreach (Diagnostic d in diagnostics.Where(t => t.Severity != DiagnosticSeverity.Hidden).
                Take(MaxDiagnosticCount))
            {
                var span = d.Location.SourceSpan;
                UnderlineColor color = UnderlineColor.None;
                switch (d.Severity)
                {
                    case DiagnosticSeverity.Error:
                        color = UnderlineColor.Red;
                        break;

                    case DiagnosticSeverity.Warning:
                        color = UnderlineColor.Orange;
                        break;

                    case DiagnosticSeverity.Info:
                        color = UnderlineColor.Pink;
                        break;
                }

                // Each severity that passes the filter gets a colour in the switch, so None
                // remains only the starting value.
                AddUnderlineColor(span.Start, span.Length, color);
            }
        }
    }
}
