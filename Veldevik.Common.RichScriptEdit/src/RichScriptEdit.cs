using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("RalvaLia.Tests")]
[assembly: InternalsVisibleTo("Veldevik.Example")]

namespace Veldevik.Common.RichScriptEdit
{
    public enum UnderlineStyle
    {
        None,
        Wave,
    }

    public enum UnderlineColor
    {
        None,
        Red,
        Orange,
        Pink,
    }

    public interface IScriptEdit
    {
        string FileName { get; }

        void BeginUpdate();

        void EndUpdate();
    }

    /// <summary>
    /// A rich text box that colours its text with the tokenizer registered in Tokenizers for the
    /// extension of FileName, and draws wave underlines under ranges marked by SetUnderlineStyle.
    /// </summary>
    public class RichScriptEdit : RichTextBox, IScriptEdit
    {
        private const int WM_PAINT = 0x000F;

        private static readonly IDictionary<string, Type> tokenizers =
            new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        private readonly Timer parseTimer = new Timer { Interval = Tokenizer.DefaultParseInterval };
        private string fileName;
        private Tokenizer tokenizer;
        private int updateCount;
        private int undoCount;
        private bool undoBefore;
        private int selStart, selLength;

        /// <summary>
        /// Wave underlines as (start, length, colour), kept here because this text box has no
        /// underline style of its own.
        /// </summary>
        internal readonly List<Tuple<int, int, UnderlineColor>> Underlines = new List<Tuple<int, int, UnderlineColor>>();

        public RichScriptEdit()
        {
            parseTimer.Tick += (s, e) => Reparse();
        }

        /// <summary>
        /// Tokenizer types by file extension (with the dot).
        /// </summary>
        public static IDictionary<string, Type> Tokenizers
        {
            get => tokenizers;
        }

        /// <summary>
        /// Setting the file name picks the tokenizer for its extension and colours the text, once
        /// the handle exists: colours given before are lost, and leave Mono's text box with runs
        /// that put a click past a line's end on the next line.
        /// </summary>
        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                tokenizer?.Dispose();
                tokenizer = null;
                if (!string.IsNullOrEmpty(value) && tokenizers.TryGetValue(Path.GetExtension(value), out Type type))
                {
                    tokenizer = (Tokenizer)Activator.CreateInstance(type, this);
                    tokenizer.Update(value, Text);
                    if (IsHandleCreated)
                        Reparse();
                }
            }
        }

        public object TextDocument
        {
            get => tokenizer?.TextDocument;
        }

        /// <summary>
        /// Suspends painting and reparsing; the outermost EndUpdate restores the selection saved
        /// here, which colouring moves.
        /// </summary>
        public void BeginUpdate()
        {
            if (updateCount++ == 0)
            {
                selStart = SelectionStart;
                selLength = SelectionLength;
            }
        }

        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0)
            {
                Select(selStart, selLength);
                Invalidate();
            }
        }

        /// <summary>
        /// Edits made until the matching EnableUndo do not start an undo history.
        /// </summary>
        public void DisableUndo()
        {
            if (undoCount++ == 0)
                undoBefore = CanUndo;
        }

        public void EnableUndo()
        {
            if (undoCount > 0 && --undoCount == 0 && !undoBefore && CanUndo)
                ClearUndo();
        }

        /// <summary>
        /// Sets or clears the wave underline of the selection.
        /// </summary>
        public void SetUnderlineStyle(UnderlineStyle style, UnderlineColor color)
        {
            int start = SelectionStart, end = start + SelectionLength;
            for (int i = Underlines.Count - 1; i >= 0; i--)
            {
                var u = Underlines[i];
                int uEnd = u.Item1 + u.Item2;
                if (uEnd <= start || u.Item1 >= end)
                    continue;
                Underlines.RemoveAt(i);
                if (u.Item1 < start)
                    Underlines.Add(Tuple.Create(u.Item1, start - u.Item1, u.Item3));
                if (uEnd > end)
                    Underlines.Add(Tuple.Create(end, uEnd - end, u.Item3));
            }
            if (style == UnderlineStyle.Wave && color != UnderlineColor.None && end > start)
                Underlines.Add(Tuple.Create(start, end - start, color));
            if (updateCount == 0)
                Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BeginInvoke(new Action(() =>
            {
                if (tokenizer != null)
                    Reparse();
            }));
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (tokenizer != null && updateCount == 0)
            {
                parseTimer.Stop();
                parseTimer.Start();
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && updateCount == 0 && Underlines.Count > 0)
            {
                using (Graphics g = CreateGraphics())
                {
                    foreach (var u in Underlines)
                        DrawWave(g, u.Item1, Math.Min(u.Item1 + u.Item2, TextLength), Color.FromName(u.Item3.ToString()));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                parseTimer.Dispose();
                tokenizer?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Reparse()
        {
            parseTimer.Stop();
            tokenizer.CancelParsing();
            tokenizer.ReparseSyntax();
        }

        private void DrawWave(Graphics g, int start, int end, Color color)
        {
            using (Pen pen = new Pen(color))
            {
                while (start < end)
                {
                    // One segment per line, up to the next line's first character or the end.
                    int line = GetLineFromCharIndex(start);
                    int next = GetFirstCharIndexFromLine(line + 1);
                    int stop = next > start && next < end ? next : end;
                    int endX = stop < TextLength && GetLineFromCharIndex(stop) == line ?
                        GetPositionFromCharIndex(stop).X : GetPositionFromCharIndex(stop - 1).X + Font.Height / 2;
                    Point origin = GetPositionFromCharIndex(start);
                    var points = new List<Point>();
                    for (int x = origin.X; x <= Math.Max(endX, origin.X + 2); x += 2)
                        points.Add(new Point(x, origin.Y + Font.Height - (points.Count % 2) * 2));
                    g.DrawLines(pen, points.ToArray());
                    start = stop;
                }
            }
        }
    }
}
