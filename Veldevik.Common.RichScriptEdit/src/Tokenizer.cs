/*
 * Provides the base for syntax colouring of a RichScriptEdit control: it keeps the control and a
 * file name, owns a cancellation source for parse runs, and offers helpers that select a text
 * range and colour or underline it. ReparseSyntax creates a fresh cancellation source,
 * CancelParsing cancels the current one, and Dispose cancels any run still going. Its virtual
 * members do no parsing here.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
namespace Veldevik.Common.RichScriptEdit
{
    public class Tokenizer : IDisposable
    {
        public const int DefaultParseInterval = 1000;

        /// <summary>
        /// Shared by every instance; the colours set to Black never get applied, because
        /// AddSyntaxColor skips Black.
        /// </summary>
        public static Color ReswordColor = Color.Blue;
        public static Color SymbolColor = Color.Black;
        public static Color IdentifierColor = Color.Black;
        public static Color NumberColor = Color.Black;
        public static Color CommentColor = Color.Green;
        public static Color XmlCommentColor = Color.Gray;
        public static Color WhitespaceColor = Color.Black;
        public static Color TypeColor = Color.Teal;
        public static Color DirectiveColor = Color.Blue;
        public static Color StringColor = Color.Maroon;
        public static Color ParamColor = Color.Red;

        private RichScriptEdit textBox;
        private CancellationTokenSource parseTokenSource;

        public Tokenizer(RichScriptEdit textBox)
        {
            this.textBox = textBox;
            FileName = textBox.FileName;
        }

        ~Tokenizer()
        {
            Dispose(false);
        }

        public virtual object TextDocument
        {
            get
            {
                return null;
            }
        }

        protected CancellationTokenSource ParseTokenSource
        {
            get
            {
                return parseTokenSource;
            }
        }

        protected RichScriptEdit TextBox
        {
            get
            {
                return textBox;
            }
        }

        protected string FileName { get; set; }

        public virtual void ReparseSyntax()
        {
            // Replaces the field, so later CancelParsing calls reach only this newest source.
            parseTokenSource = new CancellationTokenSource();
        }

        public void CancelParsing()
        {
            // Copies the field first so a concurrent ReparseSyntax swapping it between the null
            // check and Cancel cannot cause a null call.
            var src = parseTokenSource;
            if (src != null) 
                src.Cancel();
        }

        public virtual void Update(string fileName, string text)
        {
            FileName = fileName;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose cancels; the finalizer path leaves other managed objects
            // alone.
            if (disposing)
            {
                CancelParsing();
            }
        }

        protected void AddSyntaxColor(int start, int length, Color color)
        {
            // For example, AddSyntaxColor(5, 3, Color.Black) returns without touching the
            // selection, leaving the existing colour.
            if ((length == 0) || (color == Color.Empty) || (color == Color.Black))
                return;
            // Leaves the control's selection on this range afterwards.
            TextBox.Select(start, length);
            TextBox.SelectionColor = color;
        }
        protected void AddUnderlineColor(int start, int length, UnderlineColor color)
        {
            if ((length == 0) || (color == UnderlineColor.None))
                return;
            TextBox.Select(start, length);
            TextBox.SetUnderlineStyle(UnderlineStyle.Wave, color);
        }
    }
}
