// Stand-in for Aspose.Words (a paid library no registry here serves): only the members this suite
// calls, written from its callers, on DocumentFormat.OpenXml. Every document is written in the
// .docx form, also when .doc is asked for: no served package writes the binary .doc.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum SaveFormat { Doc, Docx }
    public enum ImportFormatMode { KeepSourceFormatting }
    public enum BreakType { PageBreak }
    public enum ParagraphAlignment { Left, Center, Right, Justify }
    public enum HeaderFooterType { HeaderEven, HeaderPrimary, HeaderFirst }

    /// <summary>A piece of the document, held as its Open XML element.</summary>
    public class Node
    {
        private OpenXmlElement element;

        internal Node(Document document, OpenXmlElement element)
        {
            OwnerDocument = document;
            this.element = element;
        }

        internal Document OwnerDocument { get; set; }

        internal virtual OpenXmlElement Element { get { return element; } }

        public Document Document { get { return OwnerDocument; } }

        public void Remove() { Element.Remove(); }

        /// <summary>
        /// The copy is always wrapped as a CompositeNode, whatever this node's type, while
        /// Aspose.Words returns a clone of the node's own type.
        /// </summary>
        public Node Clone(bool isCloneChildren)
        {
            return new CompositeNode(OwnerDocument, Element.CloneNode(isCloneChildren));
        }
    }

    public class CompositeNode : Node
    {
        internal CompositeNode(Document document, OpenXmlElement element) : base(document, element) { }

        public Node AppendChild(Node newChild)
        {
            Element.AppendChild(newChild.Element);
            return newChild;
        }
    }

    /// <summary>A snapshot, so that its nodes can be removed while it is walked.</summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        /// <summary>
        /// The list is copied once, and Document.ChildNodes fills it with plain Node objects.
        /// Aspose.Words instead gives a live collection whose nodes keep their own types, such as
        /// Paragraph or Table.
        /// </summary>
        internal NodeCollection(IEnumerable<Node> nodes) { this.nodes = nodes.ToList(); }

        public IEnumerator<Node> GetEnumerator() { return nodes.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Document : CompositeNode
    {
        private readonly MemoryStream data;

        internal WordprocessingDocument Package { get; }

        /// <summary>A blank A4 document with one empty paragraph.</summary>
        public Document() : this(Blank()) { }

        public Document(string fileName) : this(new MemoryStream(File.ReadAllBytes(fileName))) { }

        /// <summary>Reads the stream from its start, wherever its position stands.</summary>
        public Document(Stream stream) : base(null, null)
        {
            OwnerDocument = this;
            data = new MemoryStream();
            byte[] bytes = Aspose.Pdf.Document.ReadAll(stream);
            data.Write(bytes, 0, bytes.Length);
            Package = WordprocessingDocument.Open(data, true);
        }

        internal W.Body Body { get { return Package.MainDocumentPart.Document.Body; } }

        internal override OpenXmlElement Element { get { return Body; } }

        /// <summary>The body's top-level nodes.</summary>
        public NodeCollection ChildNodes { get { return new NodeCollection(Body.ChildElements.Select(e => new Node(this, e))); } }

        /// <summary>One section for each section break and the closing section of the body.</summary>
        public IEnumerable<Section> Sections
        {
            get
            {
                foreach (W.SectionProperties properties in Body.Descendants<W.SectionProperties>().ToList())
                {
                    yield return new Section(this, properties);
                }
            }
        }

        /// <summary>The page size of the last section (A4 when it gives none).</summary>
        public Rendering.PageInfo GetPageInfo(int pageIndex)
        {
            // pageIndex is ignored: every page gets the size of the body's closing section, while
            // Aspose.Words gives the size of the page the index names. Sizes are in twentieths of
            // a point, so 11906 gives 595.3.
            W.PageSize size = Body.Elements<W.SectionProperties>().LastOrDefault()?.GetFirstChild<W.PageSize>();
            return new Rendering.PageInfo(size?.Width != null ? size.Width.Value / 20f : 595.3f, size?.Height != null ? size.Height.Value / 20f : 841.9f);
        }

        /// <summary>Appends the source's body, starting on a new page when this document has text.</summary>
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            // The import mode is ignored and only body content is cloned. The source's sections
            // merge into this document's closing section, and its styles and related parts are not
            // copied, whereas Aspose.Words appends each source section with its own settings and
            // carries its formatting over.
            W.SectionProperties closing = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (Body.Descendants<W.Text>().Any())
            {
                Body.InsertBefore(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })), closing);
            }
            foreach (OpenXmlElement element in srcDoc.Body.ChildElements.Where(e => !(e is W.SectionProperties)))
            {
                Body.InsertBefore(element.CloneNode(true), closing);
            }
            if (closing == null && srcDoc.Body.Elements<W.SectionProperties>().Any())
            {
                Body.AppendChild(srcDoc.Body.Elements<W.SectionProperties>().Last().CloneNode(true));
            }
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            byte[] bytes = ToBytes();
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Save(string fileName) { File.WriteAllBytes(fileName, ToBytes()); }

        public void Save(string fileName, SaveFormat saveFormat) { Save(fileName); }

        private byte[] ToBytes()
        {
            using (MemoryStream copy = new MemoryStream())
            {
                Package.Clone(copy).Dispose();
                return copy.ToArray();
            }
        }

        private static MemoryStream Blank()
        {
            MemoryStream stream = new MemoryStream();
            using (WordprocessingDocument package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            {
                package.AddMainDocumentPart().Document = new W.Document(new W.Body(
                    new W.Paragraph(),
                    new W.SectionProperties(
                        new W.PageSize { Width = 11906U, Height = 16838U },
                        new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1800U, Right = 1800U, Header = 851U, Footer = 992U })));
            }
            return stream;
        }

        /// <summary>A document of the given pages, a paragraph a line, each page after a page break.</summary>
        internal static Document FromPages(IEnumerable<IEnumerable<string>> pages)
        {
            Document doc = new Document();
            DocumentBuilder builder = new DocumentBuilder(doc);
            bool first = true;
            foreach (IEnumerable<string> page in pages)
            {
                if (!first)
                {
                    builder.InsertBreak(BreakType.PageBreak);
                }
                first = false;
                foreach (string line in page)
                {
                    builder.Writeln(line);
                }
            }
            return doc;
        }
    }

    public class Section : CompositeNode
    {
        internal Section(Document document, W.SectionProperties properties) : base(document, properties) { }

        internal W.SectionProperties Properties { get { return (W.SectionProperties)Element; } }

        public HeaderFooterCollection HeadersFooters { get { return new HeaderFooterCollection(this); } }
    }

    /// <summary>A section's headers.</summary>
    public class HeaderFooterCollection
    {
        private readonly Section section;

        internal HeaderFooterCollection(Section section) { this.section = section; }

        /// <summary>The section's header of that kind; null when it has none.</summary>
        public HeaderFooter this[HeaderFooterType headerFooterType]
        {
            get
            {
                W.HeaderReference reference = section.Properties.Elements<W.HeaderReference>().FirstOrDefault(r => r.Type?.Value == HeaderFooter.Kind(headerFooterType));
                return reference == null ? null : new HeaderFooter(section.Document, headerFooterType, ((HeaderPart)section.Document.Package.MainDocumentPart.GetPartById(reference.Id)).Header);
            }
        }

        /// <summary>Gives the header its own part and points the section at it.</summary>
        public void Add(HeaderFooter node)
        {
            MainDocumentPart main = section.Document.Package.MainDocumentPart;
            HeaderPart part = main.AddNewPart<HeaderPart>();
            part.Header = (W.Header)node.Element;
            section.Properties.InsertAt(new W.HeaderReference { Id = main.GetIdOfPart(part), Type = HeaderFooter.Kind(node.HeaderFooterType) }, 0);
        }
    }

    public class HeaderFooter : CompositeNode
    {
        public HeaderFooter(Document doc, HeaderFooterType headerFooterType) : this(doc, headerFooterType, new W.Header()) { }

        internal HeaderFooter(Document doc, HeaderFooterType headerFooterType, W.Header root) : base(doc, root)
        {
            HeaderFooterType = headerFooterType;
        }

        public HeaderFooterType HeaderFooterType { get; }

        internal static W.HeaderFooterValues Kind(HeaderFooterType type)
        {
            return type == HeaderFooterType.HeaderFirst ? W.HeaderFooterValues.First
                : type == HeaderFooterType.HeaderEven ? W.HeaderFooterValues.Even
                : W.HeaderFooterValues.Default;
        }
    }

    public class Paragraph : CompositeNode
    {
        public Paragraph(Document doc) : base(doc, new W.Paragraph()) { }
    }

    public class ParagraphFormat
    {
        private readonly DocumentBuilder builder;

        internal ParagraphFormat(DocumentBuilder builder) { this.builder = builder; }

        /// <summary>Applies to the builder's current paragraph.</summary>
        public ParagraphAlignment Alignment
        {
            set
            {
                W.JustificationValues[] values = { W.JustificationValues.Left, W.JustificationValues.Center, W.JustificationValues.Right, W.JustificationValues.Both };
                builder.CurrentProperties().Justification = new W.Justification { Val = values[(int)value] };
            }
        }

        /// <summary>Line spacing in points, 12 being a single line; applies to the current paragraph.</summary>
        public double LineSpacing
        {
            set { builder.CurrentProperties().SpacingBetweenLines = new W.SpacingBetweenLines { Line = ((int)(value * 20)).ToString(), LineRule = W.LineSpacingRuleValues.Auto }; }
        }
    }

    /// <summary>Character formatting for the text the builder writes next.</summary>
    public class Font
    {
        public double Size { get; set; } = 10.5;
        public string NameFarEast { get; set; }
        public double Spacing { get; set; }

        internal W.RunProperties ToRunProperties()
        {
            W.RunProperties properties = new W.RunProperties();
            if (NameFarEast != null)
            {
                properties.RunFonts = new W.RunFonts { EastAsia = NameFarEast };
            }
            if (Spacing != 0)
            {
                properties.Spacing = new W.Spacing { Val = (int)(Spacing * 20) };
            }
            properties.FontSize = new W.FontSize { Val = ((int)(Size * 2)).ToString() };
            return properties;
        }
    }

    public class DocumentBuilder
    {
        private readonly Document document;
        private W.Paragraph current;

        /// <summary>The cursor starts in the first paragraph of the body.</summary>
        public DocumentBuilder(Document doc)
        {
            document = doc;
            current = doc.Body.Elements<W.Paragraph>().FirstOrDefault() ?? AppendParagraph();
            ParagraphFormat = new ParagraphFormat(this);
        }

        public ParagraphFormat ParagraphFormat { get; }

        public Font Font { get; } = new Font();

        public void MoveToDocumentEnd()
        {
            current = document.Body.Elements<W.Paragraph>().LastOrDefault() ?? AppendParagraph();
        }

        public void InsertBreak(BreakType breakType)
        {
            current.AppendChild(new W.Run(new W.Break { Type = W.BreakValues.Page }));
        }

        public void Write(string text)
        {
            current.AppendChild(new W.Run(Font.ToRunProperties(), new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>Writes the text and starts a new paragraph of the same format after it.</summary>
        public void Writeln(string text)
        {
            Write(text);
            W.Paragraph next = new W.Paragraph();
            if (current.ParagraphProperties != null)
            {
                next.ParagraphProperties = (W.ParagraphProperties)current.ParagraphProperties.CloneNode(true);
            }
            current.InsertAfterSelf(next);
            current = next;
        }

        internal W.ParagraphProperties CurrentProperties()
        {
            return current.ParagraphProperties ?? (current.ParagraphProperties = new W.ParagraphProperties());
        }

        private W.Paragraph AppendParagraph()
        {
            W.Paragraph paragraph = new W.Paragraph();
            document.Body.InsertBefore(paragraph, document.Body.Elements<W.SectionProperties>().LastOrDefault());
            return paragraph;
        }
    }
}

namespace Aspose.Words.Rendering
{
    public class PageInfo
    {
        internal PageInfo(float width, float height) { SizeInPoints = new System.Drawing.SizeF(width, height); }

        public System.Drawing.SizeF SizeInPoints { get; }
    }
}

namespace Aspose.Words.Drawing
{
    public enum ShapeType { TextPlainText = 136 }
    public enum RelativeHorizontalPosition { Margin, Page }
    public enum RelativeVerticalPosition { Margin, Page }
    public enum WrapType { None, Inline }
    public enum VerticalAlignment { None, Top, Center, Bottom }
    public enum HorizontalAlignment { None, Left, Center, Right }

    public class TextPath
    {
        public string Text { get; set; } = "";
        public string FontFamily { get; set; } = "Arial";
    }

    public class Fill
    {
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.White;
    }

    /// <summary>
    /// A text-path shape (WordArt), written as the VML shape that Word uses for a text watermark.
    /// Its element is made from the properties when it is added to a paragraph.
    /// </summary>
    public class Shape : CompositeNode
    {
        private static int count;

        /// <summary>
        /// The shape type is ignored: the element is always the text-path watermark shape, while
        /// Aspose.Words draws the type it is given.
        /// </summary>
        public Shape(Document doc, ShapeType shapeType) : base(doc, null) { }

        public TextPath TextPath { get; } = new TextPath();
        public Fill Fill { get; } = new Fill();
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public System.Drawing.Color StrokeColor { get; set; } = System.Drawing.Color.Black;
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public WrapType WrapType { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }

        internal override DocumentFormat.OpenXml.OpenXmlElement Element
        {
            get
            {
                System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
                string style = string.Format(invariant,
                    "position:absolute;margin-left:0;margin-top:0;width:{0:0.##}pt;height:{1:0.##}pt;rotation:{2:0.##};z-index:-251657216;mso-position-horizontal:{3};mso-position-horizontal-relative:{4};mso-position-vertical:{5};mso-position-vertical-relative:{6}",
                    Width, Height, ((Rotation % 360) + 360) % 360, HorizontalAlignment.ToString().ToLowerInvariant(), RelativeHorizontalPosition.ToString().ToLowerInvariant(),
                    VerticalAlignment.ToString().ToLowerInvariant(), RelativeVerticalPosition.ToString().ToLowerInvariant());
                string xml = "<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:v=\"urn:schemas-microsoft-com:vml\" xmlns:o=\"urn:schemas-microsoft-com:office:office\"><w:pict>"
                    + "<v:shapetype id=\"_x0000_t136\" coordsize=\"21600,21600\" o:spt=\"136\" adj=\"10800\" path=\"m@7,l@8,m@5,21600l@6,21600e\">"
                    + "<v:formulas><v:f eqn=\"sum #0 0 10800\"/><v:f eqn=\"prod #0 2 1\"/><v:f eqn=\"sum 21600 0 @1\"/><v:f eqn=\"sum 0 0 @2\"/><v:f eqn=\"sum 21600 0 @3\"/>"
                    + "<v:f eqn=\"if @0 @3 0\"/><v:f eqn=\"if @0 21600 @1\"/><v:f eqn=\"if @0 0 @2\"/><v:f eqn=\"if @0 @4 21600\"/><v:f eqn=\"mid @5 @6\"/><v:f eqn=\"mid @8 @5\"/>"
                    + "<v:f eqn=\"mid @7 @8\"/><v:f eqn=\"mid @6 @7\"/><v:f eqn=\"sum @6 0 @5\"/></v:formulas>"
                    + "<v:path textpathok=\"t\" o:connecttype=\"custom\" o:connectlocs=\"@9,0;@10,10800;@11,21600;@12,10800\" o:connectangles=\"270,180,90,0\"/>"
                    + "<v:textpath on=\"t\" fitshape=\"t\"/><o:lock v:ext=\"edit\" text=\"t\" shapetype=\"t\"/></v:shapetype>"
                    + "<v:shape id=\"WaterMark" + (++count) + "\" type=\"#_x0000_t136\" style=\"" + style + "\" fillcolor=\"" + Hex(Fill.Color) + "\" stroked=\"t\" strokecolor=\"" + Hex(StrokeColor) + "\">"
                    + "<v:textpath style=\"font-family:&quot;" + System.Security.SecurityElement.Escape(TextPath.FontFamily) + "&quot;\" string=\"" + System.Security.SecurityElement.Escape(TextPath.Text) + "\"/>"
                    + "</v:shape></w:pict></w:r>";
                return new W.Run(xml);
            }
        }

        private static string Hex(System.Drawing.Color color)
        {
            return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
    }
}
