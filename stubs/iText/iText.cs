// This is a small stand-in for the iText 7 PDF library, written from this project's callers
// (RequestApiController, AssetHandoutApiController): only the members they use exist.
// PDF writing, Standard 14 fonts, images and page copying are handed to PdfPig.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using iText.IO.Image;
using iText.Kernel.Font;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Pig = UglyToad.PdfPig.PdfDocument;

namespace iText.IO.Image
{
    public class ImageData
    {
        internal byte[] Bytes; internal bool Png; internal float W, H;
        public float GetHeight() => H;

        internal void Draw(PdfPageBuilder p, PdfRectangle r)
        {
            if (Png) p.AddPng(Bytes, r); else p.AddJpeg(Bytes, r);
        }
    }

    public static class ImageDataFactory
    {
        /// <summary>Reads a JPEG or PNG file; its pixel size is taken from the SOF marker or the IHDR chunk.</summary>
        public static ImageData Create(string filename)
        {
            var b = File.ReadAllBytes(filename);
            var d = new ImageData { Bytes = b };
            Func<int, int> u16 = i => b[i] << 8 | b[i + 1];
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                d.Png = true; d.W = u16(18); d.H = u16(22);
            }
            else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                for (int i = 2; i + 9 < b.Length;)
                {
                    int m = b[i + 1];
                    if (b[i] != 0xFF || m == 0xFF) { i++; continue; }
                    if (m == 0x01 || m >= 0xD0 && m <= 0xD8) { i += 2; continue; }
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { d.H = u16(i + 5); d.W = u16(i + 7); break; }
                    i += 2 + u16(i + 2);
                }
            }
            // Only PNG and JPEG are read in this stub, unlike iText, which also reads formats such
            // as GIF, BMP and TIFF. Any other file ends here with an IOException.
            if (d.W <= 0 || d.H <= 0) throw new IOException("Not a readable JPEG or PNG image: " + filename);
            return d;
        }
    }
}

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        readonly float x, y, w, h;
        public Rectangle(float x, float y, float width, float height) { this.x = x; this.y = y; w = width; h = height; }
        public float GetLeft() => x;
        public float GetTop() => y + h;
        public float GetWidth() => w;
        public float GetHeight() => h;
    }

    public class PageSize : Rectangle
    {
        public static readonly PageSize A4 = new PageSize(595, 842);
        public PageSize(float width, float height) : base(0, 0, width, height) { }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        static readonly Dictionary<Standard14Font, float[]> Cache = new Dictionary<Standard14Font, float[]>();
        internal readonly Standard14Font Std;
        readonly float[] widths; // advance per point of size, for ASCII 32..126

        internal PdfFont(Standard14Font f)
        {
            Std = f;
            lock (Cache)
                if (!Cache.TryGetValue(f, out widths))
                    using (var b = new PdfDocumentBuilder())
                    {
                        var key = b.AddStandard14Font(f);
                        var page = b.AddPage(100, 100);
                        widths = Enumerable.Range(32, 95).Select(c =>
                            (float)page.MeasureText(((char)c).ToString(), 1000, new PdfPoint(0, 0), key)[0].EndBaseLine.X / 1000f).ToArray();
                        Cache[f] = widths;
                    }
        }

        /// <summary>Width of text already passed through <see cref="Clean"/>.</summary>
        internal float Width(string s, float size) { float w = 0; foreach (var c in s) w += widths[c - 32]; return w * size; }

        /// <summary>Keeps what a Standard 14 font writes correctly: printable ASCII (accents dropped, tab as spaces).</summary>
        internal static string Clean(string s)
        {
            var sb = new StringBuilder();
            // In this stub accented letters lose their accents and other non-ASCII characters
            // become '?'. iText's Standard 14 fonts also write WinAnsi characters such as é.
            foreach (var c in s.Normalize(NormalizationForm.FormD))
                if (c == '\t') sb.Append("    ");
                else if (c >= 32 && c < 127) sb.Append(c);
                else if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c == '\u2018' || c == '\u2019' ? '\'' : c == '\u201C' || c == '\u201D' ? '"'
                        : c == '\u2013' || c == '\u2014' ? '-' : char.IsWhiteSpace(c) ? ' ' : '?');
            return sb.ToString();
        }
    }

    public static class PdfFontFactory
    {
        /// <summary>Standard 14 fonts by their PDF names, e.g. "Times-Roman", "Times-Bold".</summary>
        public static PdfFont CreateFont(string fontProgram)
        {
            // Only Standard 14 names are accepted in this stub, unlike iText, which also loads
            // font files such as TrueType from a path.
            if (!Enum.TryParse(fontProgram.Replace("-", ""), true, out Standard14Font f) || !Enum.IsDefined(typeof(Standard14Font), f))
                throw new ArgumentException("Not a Standard 14 font: " + fontProgram);
            return new PdfFont(f);
        }
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfWriter
    {
        internal readonly string Path;
        public PdfWriter(string filename) { Path = filename; }
    }

    public class PdfReader
    {
        internal readonly string Path;
        public PdfReader(string filename) { Path = filename; }
    }

    public class PdfDocument
    {
        internal readonly PdfWriter Writer;
        internal readonly Pig Source;
        internal PageSize Size = PageSize.A4;
        internal readonly List<(PdfDocument doc, int from, int to, bool close)> Merges = new List<(PdfDocument, int, int, bool)>();

        /// <summary>A new document, written to the writer's file when its Document is closed.</summary>
        public PdfDocument(PdfWriter writer) { Writer = writer; }
        /// <summary>An existing document to read pages from.</summary>
        public PdfDocument(PdfReader reader) { Source = Pig.Open(reader.Path); }

        public void SetDefaultPageSize(PageSize pageSize) { Size = pageSize; }
        /// <summary>
        /// A document made with a writer reports 0 pages in this stub, unlike iText, which counts
        /// the pages written so far.
        /// </summary>
        public int GetNumberOfPages() => Source?.NumberOfPages ?? 0;
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        readonly PdfPageBuilder page;
        internal PdfCanvas(PdfPageBuilder page) { this.page = page; }

        /// <summary>
        /// asInline is ignored in this stub, whereas iText uses it to choose between an inline
        /// image and an image XObject.
        /// </summary>
        public void AddImageAt(ImageData image, float x, float y, bool asInline) =>
            image.Draw(page, new PdfRectangle(x, y, x + image.W, y + image.H));
    }
}

namespace iText.Kernel.Utils
{
    public class PdfMerger
    {
        readonly PdfDocument dest;
        bool close;
        public PdfMerger(PdfDocument pdfDocument) { dest = pdfDocument; }
        public PdfMerger SetCloseSourceDocuments(bool closeSourceDocuments) { close = closeSourceDocuments; return this; }

        /// <summary>Queues pages fromPage..toPage of <paramref name="from"/>; they are copied after the laid-out pages on Close.</summary>
        public PdfMerger Merge(PdfDocument from, int fromPage, int toPage) { dest.Merges.Add((from, fromPage, toPage, close)); return this; }
    }
}

namespace iText.Layout.Borders
{
    public abstract class Border { public static readonly Border NO_BORDER = null; }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment { LEFT, CENTER, RIGHT, JUSTIFIED }
    public enum HorizontalAlignment { LEFT, CENTER, RIGHT }
    public enum VerticalAlignment { TOP, MIDDLE, BOTTOM }

    public class UnitValue
    {
        internal float Percent;
        public static UnitValue CreatePercentValue(float value) => new UnitValue { Percent = value };
    }
}

namespace iText.Layout.Element
{
    public interface IElement { }

    public abstract class BlockElement
    {
        internal PdfFont Font; internal float? Size, Height; internal TextAlignment? Align;
        internal VerticalAlignment VAlign; internal bool NoBorder; internal float[] Underline;

        internal Style Inherit(Style s)
        {
            if (Font != null) s.Font = Font;
            if (Size.HasValue) s.Size = Size.Value;
            if (Align.HasValue) s.Align = Align.Value;
            if (Underline != null) s.Underline = Underline;
            return s;
        }
    }

    public abstract class BlockElement<T> : BlockElement where T : BlockElement<T>
    {
        public T SetFont(PdfFont font) { Font = font; return (T)this; }
        public T SetFontSize(float fontSize) { Size = fontSize; return (T)this; }
        public T SetTextAlignment(TextAlignment alignment) { Align = alignment; return (T)this; }
        public T SetVerticalAlignment(VerticalAlignment alignment) { VAlign = alignment; return (T)this; }
        public T SetHorizontalAlignment(HorizontalAlignment alignment) => (T)this; // block position: left only
        public T SetBorder(Border border) { NoBorder = border == Border.NO_BORDER; return (T)this; }
        /// <summary>Minimum height in points.</summary>
        public T SetHeight(float height) { Height = height; return (T)this; }
        public T SetUnderline(float thickness, float yPosition) { Underline = new[] { thickness, yPosition }; return (T)this; }
    }

    public class Paragraph : BlockElement<Paragraph>, IElement
    {
        internal readonly string Text; internal float Indent;
        public Paragraph(string text) { Text = text ?? ""; }
        public Paragraph SetFirstLineIndent(float indent) { Indent = indent; return this; }
    }

    public class Cell : BlockElement<Cell>
    {
        internal readonly int Rowspan, Colspan; internal readonly List<IElement> Items = new List<IElement>();
        public Cell() : this(1, 1) { }
        /// <summary>A span of 0 counts as 1.</summary>
        public Cell(int rowspan, int colspan) { Rowspan = Math.Max(rowspan, 1); Colspan = Math.Max(colspan, 1); }
        public Cell Add(IElement element) { Items.Add(element); return this; }
    }

    public class Table : BlockElement<Table>, IElement
    {
        /// <summary>
        /// In iText these are preferred column widths in points. In this stub only their ratios
        /// matter, and the table always takes the whole available width.
        /// </summary>
        internal readonly float[] Widths; internal readonly List<Cell> Cells = new List<Cell>();
        /// <summary>Columns share the available width in proportion to these widths.</summary>
        public Table(float[] pointColumnWidths) { Widths = pointColumnWidths; }
        public Table AddCell(Cell cell) { Cells.Add(cell); return this; }
    }

    public class Image : IElement
    {
        internal readonly ImageData Data; internal float? Percent;
        public Image(ImageData img) { Data = img; }
        public Image SetWidth(UnitValue width) { Percent = width.Percent; return this; }
        public Image SetAutoScale(bool autoScale) => this; // images never exceed their cell anyway
    }
}

namespace iText.Layout.Renderer
{
    using iText.Kernel.Pdf.Canvas;

    public interface IRenderer { }

    public class CellRenderer : IRenderer
    {
        internal Rectangle Box = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// The box stays at zero size in this stub because Document lays out cells without
        /// renderers. In iText it gives the area the cell occupied.
        /// </summary>
        public Rectangle GetOccupiedAreaBBox() => Box;
    }

    public class DrawContext
    {
        readonly PdfCanvas canvas;
        internal DrawContext(PdfCanvas canvas) { this.canvas = canvas; }
        public PdfCanvas GetCanvas() => canvas;
    }

    /// <summary>Only the shape callers subclass; Document lays tables out itself.</summary>
    public class TableRenderer : IRenderer
    {
        protected IElement modelElement;
        protected IList<CellRenderer[]> rows = new List<CellRenderer[]>();
        public TableRenderer(Table modelElement) { this.modelElement = modelElement; }
        /// <summary>
        /// Nothing is drawn here, and Document never uses renderers, so an override of DrawChildren
        /// has no effect in this stub. iText calls it to draw a table's cells.
        /// </summary>
        public virtual void DrawChildren(DrawContext drawContext) { }
        public virtual IRenderer GetNextRenderer() => new TableRenderer((Table)modelElement);
    }
}

namespace iText.Layout
{
    /// <summary>Inherited text properties.</summary>
    internal struct Style { public PdfFont Font; public float Size; public TextAlignment Align; public float[] Underline; }

    /// <summary>A drawing op in points, y growing downwards. K: 0 text at baseline (X,Y); 1 line (X,Y)-(X2,Y2) of width S; 2 image box.</summary>
    internal class Op
    {
        public int K; public float X, Y, X2, Y2, S; public string T; public PdfFont F; public ImageData I;
        public Op Move(float dx, float dy) { X += dx; X2 += dx; Y += dy; Y2 += dy; return this; }
    }

    /// <summary>Rows of a table that rowspans tie together; kept on one page when they fit.</summary>
    internal class Group { public float H; public List<Op> Ops = new List<Op>(); }

    public class Document
    {
        const float Margin = 36, Pad = 2, Line = 0.5f;
        readonly PdfDocument pdf;
        readonly List<IElement> items = new List<IElement>();

        public Document(PdfDocument pdfDoc) { pdf = pdfDoc; }

        public Document Add(IElement element) { items.Add(element); return this; }

        /// <summary>Lays out the added elements, appends the merged pages and writes the file.</summary>
        public void Close()
        {
            float pw = pdf.Size.GetWidth(), ph = pdf.Size.GetHeight(), w = pw - 2 * Margin, h = ph - 2 * Margin, y = 0;
            // Text defaults to Times-Roman at 12 points in this stub, unlike iText, whose default
            // font is Helvetica.
            var st = new Style { Font = PdfFontFactory.CreateFont("Times-Roman"), Size = 12 };
            var pages = new List<List<Op>>();
            int pi = 0;
            Func<int, List<Op>> page = i => { while (pages.Count <= i) pages.Add(new List<Op>()); return pages[i]; };
            foreach (var e in items)
            {
                List<Group> groups;
                if (e is Table t) groups = LayTable(t, st, w);
                else { var g = new Group(); g.H = Block(e, st, w, g.Ops); groups = new List<Group> { g }; }
                foreach (var g in groups)
                {
                    if (y > 0 && y + g.H > h && g.H <= h) { pi++; y = 0; }
                    foreach (var o in g.Ops)
                        if (o.K == 1 && o.X == o.X2) // vertical line: cut at page ends
                            for (float a = y + Math.Min(o.Y, o.Y2), b = y + Math.Max(o.Y, o.Y2); a < b - 0.01f;)
                            {
                                int k = (int)Math.Floor(a / h + 1e-4);
                                float end = Math.Min(b, (k + 1) * h);
                                page(pi + k).Add(new Op { K = 1, X = o.X, X2 = o.X, Y = a - k * h, Y2 = end - k * h, S = o.S });
                                a = end;
                            }
                        else
                        {
                            int k = Math.Max(0, (int)Math.Floor((y + (o.K == 0 ? o.Y + o.S * 0.25f : Math.Max(o.Y, o.Y2)) - 0.01f) / h));
                            page(pi + k).Add(o.Move(0, y - k * h));
                        }
                    y += g.H;
                    int adv = (int)Math.Floor(y / h - 1e-4);
                    if (adv > 0) { pi += adv; y -= adv * h; }
                }
            }

            using (var b = new PdfDocumentBuilder())
            {
                var fonts = new Dictionary<Standard14Font, PdfDocumentBuilder.AddedFont>();
                Func<float, float, PdfPoint> pt = (x, yy) => new PdfPoint(Margin + x, ph - Margin - yy);
                foreach (var ops in pages)
                {
                    var p = b.AddPage(pw, ph);
                    foreach (var o in ops)
                        if (o.K == 0)
                        {
                            if (!fonts.TryGetValue(o.F.Std, out var key)) fonts[o.F.Std] = key = b.AddStandard14Font(o.F.Std);
                            p.AddText(o.T, o.S, pt(o.X, o.Y), key);
                        }
                        else if (o.K == 1) p.DrawLine(pt(o.X, o.Y), pt(o.X2, o.Y2), o.S);
                        else o.I.Draw(p, new PdfRectangle(pt(o.X, o.Y2), pt(o.X2, o.Y)));
                }
                foreach (var m in pdf.Merges)
                    for (int i = m.from; i <= m.to; i++) b.AddPage(m.doc.Source, i);
                File.WriteAllBytes(pdf.Writer.Path, b.Build());
            }
            foreach (var m in pdf.Merges) if (m.close) m.doc.Source.Dispose();
        }

        /// <summary>Lays an element out at (0,0) in width w, adds its ops and returns its height.</summary>
        static float Block(IElement e, Style st, float w, List<Op> ops)
        {
            if (e is Paragraph p) return Para(p, st, w, ops);
            if (e is Table t)
            {
                float y = 0;
                foreach (var g in LayTable(t, st, w)) { ops.AddRange(g.Ops.Select(o => o.Move(0, y))); y += g.H; }
                return y;
            }
            var im = (Image)e;
            float iw = Math.Min(w, im.Percent.HasValue ? w * im.Percent.Value / 100 : im.Data.W), ih = iw * im.Data.H / im.Data.W;
            ops.Add(new Op { K = 2, X2 = iw, Y2 = ih, I = im.Data });
            return ih;
        }

        static float Para(Paragraph p, Style st, float w, List<Op> ops)
        {
            st = p.Inherit(st);
            PdfFont f = st.Font; float s = st.Size, lh = s * 1.2f, sp = f.Width(" ", s), y = 0, lw = 0;
            bool first = true;
            var line = new List<string>();
            // Writes the collected words as one line; a line ended at a space keeps it so extracted text stays spaced.
            void Emit(bool atSpace)
            {
                float x0 = first ? p.Indent : 0, room = w - x0, x = x0 + (st.Align == TextAlignment.CENTER ? (room - lw) / 2 : st.Align == TextAlignment.RIGHT ? room - lw : 0);
                float bl = y + s * 0.95f;
                if (st.Align == TextAlignment.JUSTIFIED && atSpace && line.Count > 1)
                {
                    float gap = sp + (room - lw) / (line.Count - 1);
                    for (int i = 0; i < line.Count; i++)
                    {
                        ops.Add(new Op { K = 0, X = x, Y = bl, S = s, F = f, T = line[i] + " " });
                        x += f.Width(line[i], s) + gap;
                    }
                }
                else if (line.Count > 0)
                    ops.Add(new Op { K = 0, X = x, Y = bl, S = s, F = f, T = string.Join(" ", line) + (atSpace ? " " : "") });
                if (st.Underline != null && lw > 0)
                    ops.Add(new Op { K = 1, X = x0, X2 = x0 + lw, Y = bl - st.Underline[1], Y2 = bl - st.Underline[1], S = st.Underline[0] });
                y += lh; first = false; line.Clear(); lw = 0;
            }
            foreach (var raw in p.Text.Replace("\r\n", "\n").Split('\n', '\r'))
            {
                var words = PdfFont.Clean(raw).Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    float room = w - (first ? p.Indent : 0), ww = f.Width(words[i], s), nw = line.Count == 0 ? ww : lw + sp + ww;
                    if (nw <= room || ww == 0 && line.Count == 0) { line.Add(words[i]); lw = nw; continue; }
                    if (line.Count > 0) { Emit(true); i--; continue; }
                    int k = words[i].Length; // a word wider than the line: break it
                    while (k > 1 && f.Width(words[i].Substring(0, k), s) > room) k--;
                    line.Add(words[i].Substring(0, k)); lw = f.Width(line[0], s); Emit(false);
                    words[i] = words[i].Substring(k); i--;
                }
                Emit(false);
            }
            return y;
        }

        static List<Group> LayTable(Table t, Style st, float w)
        {
            st = t.Inherit(st);
            int n = t.Widths.Length;
            float total = t.Widths.Sum();
            var cx = new float[n + 1];
            for (int i = 0; i < n; i++) cx[i + 1] = cx[i] + w * t.Widths[i] / total;
            // place cells row by row, skipping slots taken by rowspans
            var taken = new List<bool[]>();
            Func<int, bool[]> row = r => { while (taken.Count <= r) taken.Add(new bool[n]); return taken[r]; };
            var placed = new List<(Cell c, int r, int col, int rs, int cs, float need, List<Op> ops)>();
            int cr = 0, cc = 0;
            foreach (var c in t.Cells)
            {
                int cs = Math.Min(c.Colspan, n);
                while (cc + cs > n || Enumerable.Range(cc, cs).Any(k => row(cr)[k]))
                    if (cc + cs > n) { cr++; cc = 0; } else cc++;
                for (int r = cr; r < cr + c.Rowspan; r++) for (int k = cc; k < cc + cs; k++) row(r)[k] = true;
                var cst = c.Inherit(st);
                var ops = new List<Op>();
                float ch = 0, cw = cx[cc + cs] - cx[cc] - 2 * Pad;
                foreach (var e in c.Items) { var eo = new List<Op>(); float eh = Block(e, cst, cw, eo); ops.AddRange(eo.Select(o => o.Move(0, ch))); ch += eh; }
                placed.Add((c, cr, cc, c.Rowspan, cs, ch, ops));
                cc += cs;
            }
            int rows = taken.Count;
            var rh = new float[rows];
            foreach (var p in placed.OrderBy(p => p.r + p.rs))
            {
                float need = Math.Max(p.need + 2 * Pad, p.c.Height ?? 0), have = 0;
                for (int r = p.r; r < p.r + p.rs; r++) have += rh[r];
                if (need > have) rh[p.r + p.rs - 1] += need - have;
            }
            var ry = new float[rows + 1];
            for (int r = 0; r < rows; r++) ry[r + 1] = ry[r] + rh[r];
            var groups = new List<Group>();
            for (int s = 0; s < rows;)
            {
                int e = s;
                for (int r = s; r <= e; r++) foreach (var p in placed) if (p.r == r) e = Math.Max(e, p.r + p.rs - 1);
                var g = new Group { H = ry[e + 1] - ry[s] };
                foreach (var p in placed.Where(p => p.r >= s && p.r <= e))
                {
                    float x = cx[p.col], y = ry[p.r] - ry[s], cw = cx[p.col + p.cs] - x, ch = ry[p.r + p.rs] - ry[p.r];
                    float free = ch - 2 * Pad - p.need, dy = p.c.VAlign == VerticalAlignment.MIDDLE ? free / 2 : p.c.VAlign == VerticalAlignment.BOTTOM ? free : 0;
                    g.Ops.AddRange(p.ops.Select(o => o.Move(x + Pad, y + Pad + dy)));
                    if (!p.c.NoBorder)
                        foreach (var (x1, y1, x2, y2) in new[] { (x, y, x + cw, y), (x, y + ch, x + cw, y + ch), (x, y, x, y + ch), (x + cw, y, x + cw, y + ch) })
                            g.Ops.Add(new Op { K = 1, X = x1, Y = y1, X2 = x2, Y2 = y2, S = Line });
                }
                groups.Add(g);
                s = e + 1;
            }
            return groups;
        }
    }
}
