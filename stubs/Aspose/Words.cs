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
    public enum HeaderFooterType { HeaderEven, HeaderPrimary, FooterEven, FooterPrimary, HeaderFirst, FooterFirst }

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

        internal NodeCollection(IEnumerable<Node> nodes) { this.nodes = nodes.ToList(); }

        public int Count { get { return nodes.Count; } }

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
            W.PageSize size = Body.Elements<W.SectionProperties>().LastOrDefault()?.GetFirstChild<W.PageSize>();
            return new Rendering.PageInfo(size?.Width != null ? size.Width.Value / 20f : 595.3f, size?.Height != null ? size.Height.Value / 20f : 841.9f);
        }

        /// <summary>Appends the source's body, starting on a new page when this document has text.</summary>
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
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

    public class HeaderFooterCollection
    {
        private readonly Section section;

        internal HeaderFooterCollection(Section section) { this.section = section; }

        /// <summary>The section's header or footer of that kind; null when it has none.</summary>
        public HeaderFooter this[HeaderFooterType headerFooterType]
        {
            get
            {
                MainDocumentPart main = section.Document.Package.MainDocumentPart;
                foreach (W.HeaderFooterReferenceType reference in section.Properties.Elements<W.HeaderFooterReferenceType>())
                {
                    if (HeaderFooter.IsHeader(headerFooterType) == reference is W.HeaderReference && reference.Type?.Value == HeaderFooter.Kind(headerFooterType))
                    {
                        OpenXmlPartRootElement root = HeaderFooter.IsHeader(headerFooterType)
                            ? (OpenXmlPartRootElement)((HeaderPart)main.GetPartById(reference.Id)).Header
                            : ((FooterPart)main.GetPartById(reference.Id)).Footer;
                        return new HeaderFooter(section.Document, headerFooterType, root);
                    }
                }
                return null;
            }
        }

        /// <summary>Gives the header or footer its own part and points the section at it.</summary>
        public void Add(HeaderFooter node)
        {
            MainDocumentPart main = section.Document.Package.MainDocumentPart;
            string id;
            W.HeaderFooterReferenceType reference;
            if (HeaderFooter.IsHeader(node.HeaderFooterType))
            {
                HeaderPart part = main.AddNewPart<HeaderPart>();
                part.Header = (W.Header)node.Element;
                id = main.GetIdOfPart(part);
                reference = new W.HeaderReference();
            }
            else
            {
                FooterPart part = main.AddNewPart<FooterPart>();
                part.Footer = (W.Footer)node.Element;
                id = main.GetIdOfPart(part);
                reference = new W.FooterReference();
            }
            reference.Id = id;
            reference.Type = HeaderFooter.Kind(node.HeaderFooterType);
            section.Properties.InsertAt(reference, 0);
        }
    }

    public class HeaderFooter : CompositeNode
    {
        public HeaderFooter(Document doc, HeaderFooterType headerFooterType)
            : this(doc, headerFooterType, IsHeader(headerFooterType) ? (OpenXmlElement)new W.Header() : new W.Footer()) { }

        internal HeaderFooter(Document doc, HeaderFooterType headerFooterType, OpenXmlElement root) : base(doc, root)
        {
            HeaderFooterType = headerFooterType;
        }

        public HeaderFooterType HeaderFooterType { get; }

        internal static bool IsHeader(HeaderFooterType type)
        {
            return type == HeaderFooterType.HeaderPrimary || type == HeaderFooterType.HeaderFirst || type == HeaderFooterType.HeaderEven;
        }

        internal static W.HeaderFooterValues Kind(HeaderFooterType type)
        {
            return type == HeaderFooterType.HeaderFirst || type == HeaderFooterType.FooterFirst ? W.HeaderFooterValues.First
                : type == HeaderFooterType.HeaderEven || type == HeaderFooterType.FooterEven ? W.HeaderFooterValues.Even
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
