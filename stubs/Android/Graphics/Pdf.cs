// Stand-in of Android.Graphics.Pdf.PdfDocument for the Android host stand-in: WriteTo writes a minimal
// valid PDF with one page per finished page, holding the text drawn on that page's canvas (standard
// Helvetica, at the drawn position and size). Lines, rectangles and bitmaps are not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Graphics.Pdf
{
    public class PdfDocument : Java.Lang.Object
    {
        readonly List<Page> finished = new List<Page>();
        Page current;
        bool closed;

        public PdfDocument() { }

        /// <summary>
        /// A null pageInfo is not rejected here and gives a page with no Info; Android's
        /// PdfDocument throws IllegalArgumentException for it.
        /// </summary>
        public Page StartPage(PageInfo pageInfo)
        {
            Check();
            if (current != null)
                throw new Java.Lang.IllegalStateException("Previous page not finished!");
            return current = new Page(pageInfo);
        }

        public void FinishPage(Page page)
        {
            Check();
            // A null page throws IllegalStateException here, while Android's PdfDocument throws
            // IllegalArgumentException for null before its "invalid page" check.
            if (page == null || page != current)
                throw new Java.Lang.IllegalStateException("invalid page");
            finished.Add(page);
            current = null;
        }

        public void Close()
        {
            closed = true;
            current = null;
        }

        void Check()
        {
            if (closed)
                throw new Java.Lang.IllegalStateException("document is closed!");
        }

        public void WriteTo(Stream output)
        {
            Check();
            if (current != null)
                throw new Java.Lang.IllegalStateException("Current page not finished!");
            var latin1 = Encoding.Latin1;
            var body = new MemoryStream();
            var offsets = new List<long>();
            void Write(string text) { var bytes = latin1.GetBytes(text); body.Write(bytes, 0, bytes.Length); }
            void Obj(string content) { offsets.Add(body.Length); Write($"{offsets.Count} 0 obj\n{content}\nendobj\n"); }

            Write("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            // 1 catalog, 2 page tree, 3 font, then a page and its content stream for each page.
            var kids = string.Join(" ", finished.Select((_, i) => $"{4 + 2 * i} 0 R"));
            Obj("<< /Type /Catalog /Pages 2 0 R >>");
            Obj($"<< /Type /Pages /Kids [{kids}] /Count {finished.Count} >>");
            Obj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < finished.Count; i++)
            {
                var info = finished[i].Info;
                var content = new StringBuilder();
                foreach (var (text, x, y, size) in finished[i].Canvas.Texts)
                    content.Append(string.Format(CultureInfo.InvariantCulture, "BT /F1 {0:0.##} Tf 1 0 0 1 {1:0.##} {2:0.##} Tm ({3}) Tj ET\n",
                        Math.Max(size, 1), x, info.PageHeight - y, Escape(text)));
                Obj($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {info.PageWidth} {info.PageHeight}] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                Obj($"<< /Length {latin1.GetByteCount(content.ToString())} >>\nstream\n{content}endstream");
            }
            long xref = body.Length;
            var table = new StringBuilder($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                table.Append(offset.ToString("D10")).Append(" 00000 n \n");
            Write(table + $"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            body.Position = 0;
            body.CopyTo(output);
            output.Flush();
        }

        // A PDF literal string in WinAnsi (Latin-1) bytes: backslash and parentheses escaped.
        static string Escape(string text)
        {
            var s = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '\\' || c == '(' || c == ')') s.Append('\\').Append(c);
                else if (c < 32) s.Append(' ');
                else s.Append(c <= 0xFF ? c : '?');
            }
            return s.ToString();
        }

        public sealed class Page : Java.Lang.Object
        {
            internal Page(PageInfo info) { Info = info; Canvas = new Canvas(keepText: true); }
            public Canvas Canvas { get; }
            public PageInfo Info { get; }
        }

        public sealed class PageInfo : Java.Lang.Object
        {
            PageInfo() { }
            public int PageWidth { get; private set; }
            public int PageHeight { get; private set; }
            public int PageNumber { get; private set; }

            public sealed class Builder : Java.Lang.Object
            {
                readonly PageInfo info = new PageInfo();

                public Builder(int pageWidth, int pageHeight, int pageNumber)
                {
                    if (pageWidth <= 0 || pageHeight <= 0 || pageNumber < 0)
                        throw new Java.Lang.IllegalArgumentException("page size and number must be positive");
                    info.PageWidth = pageWidth;
                    info.PageHeight = pageHeight;
                    info.PageNumber = pageNumber;
                }

                public PageInfo Create() => info;
            }
        }
    }
}
