// Stand-in for Aspose.Pdf (a paid library no registry here serves): only the members this suite
// calls, written from its callers. PDF work is done by PDFsharp 6.2.4; pictures drawn on pages
// are prepared with System.Drawing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    /// <summary>Always refuses: no licence is made or looked for.</summary>
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("No Aspose licence is available: " + licenseName);
        }
    }

    public enum Rotation { None, on90, on180, on270 }

    public class Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury) { LLX = llx; LLY = lly; URX = urx; URY = ury; }
        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
        public double Width { get { return URX - LLX; } }
        public double Height { get { return URY - LLY; } }
    }

    public class Document : IDisposable
    {
        internal PdfDocument Pdf;
        internal string password = "";
        private Stream source;

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        public Document(string filename) : this(filename, "") { }

        public Document(string filename, string password) : this(new MemoryStream(File.ReadAllBytes(filename)), password) { }

        /// <summary>The stream is read whole here, so the caller may close it at once.</summary>
        public Document(Stream input, string password)
        {
            this.password = password ?? "";
            source = input;
            Pdf = Open(ReadAll(input), this.password);
            Pages = new PageCollection(this);
        }

        public PageCollection Pages { get; }

        public void Save(string outputFileName)
        {
            File.WriteAllBytes(outputFileName, ToBytes());
        }

        /// <summary>Writes the document back into the stream it was loaded from, in place of what it held.</summary>
        public void Save()
        {
            byte[] bytes = ToBytes();
            source.SetLength(0);
            source.Write(bytes, 0, bytes.Length);
            source.Flush();
        }

        /// <summary>
        /// Runs a poppler-utils tool on the document as it would be saved now, with its password;
        /// {0} in the arguments stands for the file. Returns what the tool prints.
        /// </summary>
        internal string RunPoppler(string tool, string arguments)
        {
            string pdf = Path.Combine(Path.GetTempPath(), "aspose-" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                File.WriteAllBytes(pdf, ToBytes());
                string passwords = password.Length > 0 ? string.Format("-opw \"{0}\" -upw \"{0}\" ", password) : "";
                ProcessStartInfo info = new ProcessStartInfo(tool, passwords + string.Format(arguments, "\"" + pdf + "\""))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = System.Text.Encoding.UTF8,
                };
                using (Process process = Process.Start(info))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new InvalidOperationException(tool + " failed: " + error);
                    }
                    return output;
                }
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        /// <summary>
        /// The document as it would be saved now. PDFsharp saves a document only once, so it is
        /// opened again from those bytes and stays usable.
        /// </summary>
        internal byte[] ToBytes()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Pdf.Save(ms, false);
                byte[] bytes = ms.ToArray();
                Pdf = Open(bytes, password);
                return bytes;
            }
        }

        public void Save(string outputFileName, SaveOptions options)
        {
            using (FileStream fs = new FileStream(outputFileName, FileMode.Create, FileAccess.Write))
            {
                Save(fs, options);
            }
        }

        /// <summary>
        /// Word: the pages' text, a paragraph a line, each page after a page break. Excel: one
        /// sheet, a row a text line of the layout, cells split where the line has a gap of two or
        /// more blanks. PowerPoint: a slide a page, showing the page rendered at 150 dpi.
        /// </summary>
        public void Save(Stream output, SaveOptions options)
        {
            if (options is DocSaveOptions)
            {
                Aspose.Words.Document.FromPages(PageLines(false)).Save(output, Aspose.Words.SaveFormat.Docx);
            }
            else if (options is ExcelSaveOptions)
            {
                using (ClosedXML.Excel.XLWorkbook book = new ClosedXML.Excel.XLWorkbook())
                {
                    ClosedXML.Excel.IXLWorksheet sheet = book.Worksheets.Add("Sheet1");
                    int row = 1;
                    foreach (string line in PageLines(true).SelectMany(page => page))
                    {
                        string[] cells = Regex.Split(line.Trim(), @"\s{2,}");
                        for (int column = 0; column < cells.Length; column++)
                        {
                            sheet.Cell(row, column + 1).Value = cells[column];
                        }
                        row++;
                    }
                    book.SaveAs(output);
                }
            }
            else
            {
                Devices.PngDevice device = new Devices.PngDevice(new Devices.Resolution(150));
                List<System.Drawing.Bitmap> pages = Enumerable.Range(1, Pages.Count).Select(n => device.Render(this, n)).ToList();
                Rectangle box = Pages[1].BleedBox;
                bool turned = Pages[1].Rotate == Rotation.on90 || Pages[1].Rotate == Rotation.on270;
                PptxWriter.Write(output, pages, turned ? box.Height : box.Width, turned ? box.Width : box.Height);
                pages.ForEach(p => p.Dispose());
            }
        }

        /// <summary>Each page's non-blank text lines, read by poppler-utils' pdftotext.</summary>
        private List<List<string>> PageLines(bool layout)
        {
            string text = RunPoppler("pdftotext", (layout ? "-layout " : "") + "-enc UTF-8 {0} -");
            return text.Split('\f').Take(Pages.Count)
                .Select(page => page.Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0).ToList()).ToList();
        }

        /// <summary>Saves without encryption from now on.</summary>
        public void Decrypt()
        {
            Pdf.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            password = "";
        }

        public void Encrypt(string userPassword, string ownerPassword, Permissions permissions, CryptoAlgorithm cryptoAlgorithm)
        {
            Pdf.SecuritySettings.UserPassword = userPassword;
            Pdf.SecuritySettings.OwnerPassword = ownerPassword;
            Pdf.SecuritySettings.PermitPrint = (permissions & Permissions.PrintDocument) != 0;
            Pdf.SecuritySettings.PermitModifyDocument = (permissions & Permissions.ModifyContent) != 0;
            Pdf.SecuritySettings.PermitExtractContent = (permissions & Permissions.ExtractContent) != 0;
            Pdf.SecurityHandler.SetEncryptionToV4UsingAES(true);
            password = ownerPassword;
        }

        public void FreeMemory() { }

        public void Dispose() { }

        /// <summary>
        /// Opens for changes. PDFsharp changes an encrypted file only with its owner password; with
        /// the user password the pages are copied into a new, unencrypted document instead.
        /// </summary>
        private static PdfDocument Open(byte[] bytes, string password)
        {
            try
            {
                return PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Modify);
            }
            catch (PdfReaderException) when (password.Length > 0)
            {
                PdfDocument source = PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Import);
                PdfDocument copy = new PdfDocument();
                foreach (PdfPage page in source.Pages)
                {
                    copy.AddPage(page);
                }
                return copy;
            }
        }

        internal static byte[] ReadAll(Stream input)
        {
            if (input.CanSeek)
            {
                input.Position = 0;
            }
            MemoryStream ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }
    }

    /// <summary>1-based, as the callers index it.</summary>
    public class PageCollection
    {
        private readonly Document owner;

        internal PageCollection(Document owner) { this.owner = owner; }

        public int Count { get { return owner.Pdf.PageCount; } }

        public Page this[int index] { get { return new Page(owner, index - 1); } }

        /// <summary>Adds a copy of a page of another document, with its rotation and content.</summary>
        public Page Add(Page page)
        {
            PdfDocument source = PdfReader.Open(new MemoryStream(page.Owner.ToBytes()), page.Owner.password, PdfDocumentOpenMode.Import);
            owner.Pdf.AddPage(source.Pages[page.Index]);
            return this[Count];
        }

        /// <summary>Adds a blank A4 page at the end.</summary>
        public Page Add()
        {
            owner.Pdf.AddPage().MediaBox = new PdfRectangle(new XPoint(0, 0), new XPoint(595, 842));
            return this[Count];
        }

        /// <summary>Removes every page.</summary>
        public void Delete()
        {
            while (owner.Pdf.PageCount > 0)
            {
                owner.Pdf.Pages.RemoveAt(0);
            }
        }
    }

    public class Page : IDisposable
    {
        internal Page(Document owner, int index)
        {
            Owner = owner;
            Index = index;
            Artifacts = new ArtifactCollection(this);
            Resources = new Resources(this);
        }

        internal Document Owner { get; }

        /// <summary>0-based place in the owner, which outlives the owner being saved and reopened.</summary>
        internal int Index { get; }

        internal PdfPage PdfPage { get { return Owner.Pdf.Pages[Index]; } }

        public Rectangle BleedBox
        {
            get
            {
                PdfRectangle box = PdfPage.MediaBox;
                return new Rectangle(box.X1, box.Y1, box.X2, box.Y2);
            }
        }

        public Rotation Rotate
        {
            get { return (Rotation)((((PdfPage.Rotate % 360) + 360) % 360) / 90); }
            set { PdfPage.Rotate = (int)value * 90; }
        }

        public ArtifactCollection Artifacts { get; }

        public Resources Resources { get; }

        public Annotations.AnnotationCollection Annotations { get { return new Annotations.AnnotationCollection(PdfPage); } }

        public void Accept(Text.TextFragmentAbsorber visitor)
        {
            visitor.Visit(this);
        }

        public void AddStamp(ImageStamp stamp)
        {
            DrawImage(stamp.ImageBytes, stamp.XIndent, stamp.YIndent, stamp.Width, stamp.Height, stamp.Opacity);
        }

        /// <summary>
        /// Draws a picture with its lower-left corner at x, y of the page as it is shown, turned
        /// by its rotation (y grows upward), upright, as width x height points (0 means the
        /// picture's pixel size), at the given opacity.
        /// </summary>
        internal void DrawImage(byte[] image, double x, double y, double width, double height, double opacity)
        {
            using (System.Drawing.Bitmap source = new System.Drawing.Bitmap(new MemoryStream(image)))
            {
                double w = width > 0 ? width : source.Width;
                double h = height > 0 ? height : source.Height;
                PdfRectangle box = PdfPage.MediaBox;
                double pageWidth = box.Width, pageHeight = box.Height;
                // The shown place in unturned page space, and the picture turned back against the page.
                double left = x, bottom = y, drawWidth = w, drawHeight = h;
                switch (Rotate)
                {
                    case Rotation.on90:
                        source.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                        left = pageWidth - y - h; bottom = x; drawWidth = h; drawHeight = w;
                        break;
                    case Rotation.on180:
                        source.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                        left = pageWidth - x - w; bottom = pageHeight - y - h;
                        break;
                    case Rotation.on270:
                        source.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                        left = y; bottom = pageHeight - x - w; drawWidth = h; drawHeight = w;
                        break;
                }
                using (System.Drawing.Bitmap faded = new System.Drawing.Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(faded))
                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        ColorMatrix matrix = new ColorMatrix();
                        matrix.Matrix33 = (float)Math.Max(0, Math.Min(1, opacity));
                        attributes.SetColorMatrix(matrix);
                        g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
                    }
                    MemoryStream png = new MemoryStream();
                    faded.Save(png, ImageFormat.Png);
                    png.Position = 0;
                    using (PdfSharp.Drawing.XImage ximage = PdfSharp.Drawing.XImage.FromStream(png))
                    using (XGraphics gfx = XGraphics.FromPdfPage(PdfPage, XGraphicsPdfPageOptions.Append))
                    {
                        // XGraphics counts y down from the top of the page.
                        gfx.DrawImage(ximage, left, pageHeight - bottom - drawHeight, drawWidth, drawHeight);
                    }
                }
            }
        }

        public void FreeMemory() { }

        public void Dispose() { }
    }

    public class ImageStamp
    {
        internal byte[] ImageBytes;

        public ImageStamp(string imageFile) { ImageBytes = File.ReadAllBytes(imageFile); }

        /// <summary>The stream is read from its start, wherever its position stands.</summary>
        public ImageStamp(Stream image) { ImageBytes = Document.ReadAll(image); }

        public bool Background { get; set; }
        public double XIndent { get; set; }
        public double YIndent { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Opacity { get; set; } = 1;

        public Stream Image { get { return new MemoryStream(ImageBytes); } }
    }

    public class WatermarkArtifact
    {
        internal byte[] ImageBytes;

        public Point Position { get; set; } = new Point(0, 0);

        public void SetImage(string imageFile) { ImageBytes = File.ReadAllBytes(imageFile); }

        public void SetImage(Stream image) { ImageBytes = Document.ReadAll(image); }
    }

    public class ArtifactCollection
    {
        private readonly Page page;

        internal ArtifactCollection(Page page) { this.page = page; }

        /// <summary>Draws the artifact's picture with its lower-left corner at Position, one point a pixel.</summary>
        public void Add(WatermarkArtifact artifact)
        {
            page.DrawImage(artifact.ImageBytes, artifact.Position.X, artifact.Position.Y, 0, 0, 1);
        }
    }

    public class Resources
    {
        private readonly Page page;

        internal Resources(Page page) { this.page = page; }

        public XImageCollection Images { get { return new XImageCollection(page); } }
    }

    /// <summary>The page's image XObjects, 1-based.</summary>
    public class XImageCollection
    {
        private readonly Page page;
        private readonly List<string> names;
        private readonly PdfDictionary xobjects;

        internal XImageCollection(Page page)
        {
            this.page = page;
            xobjects = page.PdfPage.Resources.Elements.GetDictionary("/XObject");
            names = ImageNames(xobjects);
        }

        /// <summary>The keys of the image XObjects in a resources' /XObject dictionary (none when null).</summary>
        internal static List<string> ImageNames(PdfDictionary xobjects)
        {
            return xobjects == null ? new List<string>() : xobjects.Elements.Keys
                .Where(key => xobjects.Elements.GetDictionary(key)?.Elements.GetName("/Subtype") == "/Image").ToList();
        }

        public int Count { get { return names.Count; } }

        public XImage this[int index]
        {
            get { return new XImage(names[index - 1].TrimStart('/'), xobjects.Elements.GetDictionary(names[index - 1])); }
        }

        /// <summary>Puts the given picture in the place of image number index.</summary>
        public void Replace(int index, Stream image)
        {
            using (PdfSharp.Drawing.XImage ximage = PdfSharp.Drawing.XImage.FromStream(new MemoryStream(Document.ReadAll(image))))
            {
                PdfImage replacement = new PdfImage(page.Owner.Pdf, ximage);
                page.Owner.Pdf.Internals.AddObject(replacement);
                xobjects.Elements.SetReference(names[index - 1], replacement);
            }
        }
    }

    public class XImage
    {
        internal readonly PdfDictionary Dictionary;

        internal XImage(string name, PdfDictionary dictionary)
        {
            Name = name;
            Dictionary = dictionary;
        }

        public string Name { get; }

        public int Width { get { return Dictionary.Elements.GetInteger("/Width"); } }

        public int Height { get { return Dictionary.Elements.GetInteger("/Height"); } }

        public void Save(Stream stream, ImageFormat format)
        {
            using (System.Drawing.Bitmap bmp = ToBitmap(Dictionary))
            {
                bmp.Save(stream, format);
            }
        }

        /// <summary>
        /// Decodes an image XObject: JPEG data as it is, other data unfiltered as 8-bit RGB, CMYK
        /// or grey samples.
        /// </summary>
        internal static System.Drawing.Bitmap ToBitmap(PdfDictionary image)
        {
            if (image.Elements["/Filter"]?.ToString().Contains("/DCTDecode") == true)
            {
                return new System.Drawing.Bitmap(new MemoryStream(image.Stream.Value));
            }
            int width = image.Elements.GetInteger("/Width");
            int height = image.Elements.GetInteger("/Height");
            byte[] data = image.Stream.UnfilteredValue;
            int components = data.Length / (width * height);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height, PixelFormat.Format24bppRgb);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * components;
                    System.Drawing.Color color = components >= 4
                        ? System.Drawing.Color.FromArgb(255 - Math.Min(255, data[i] + data[i + 3]), 255 - Math.Min(255, data[i + 1] + data[i + 3]), 255 - Math.Min(255, data[i + 2] + data[i + 3]))
                        : components == 3 ? System.Drawing.Color.FromArgb(data[i], data[i + 1], data[i + 2]) : System.Drawing.Color.FromArgb(data[i], data[i], data[i]);
                    bmp.SetPixel(x, y, color);
                }
            }
            return bmp;
        }
    }

    [Flags]
    public enum Permissions { PrintDocument = 4, ModifyContent = 8, ExtractContent = 16 }

    /// <summary>Every document is encrypted with 128-bit AES.</summary>
    public enum CryptoAlgorithm { AESx128 }

    public abstract class SaveOptions { }

    public class DocSaveOptions : SaveOptions
    {
        public enum DocFormat { Doc, DocX }

        public enum RecognitionMode { Textbox, Flow, EnhancedFlow }

        public DocFormat Format { get; set; }
        public bool RecognizeBullets { get; set; }
        public bool AddReturnToLineEnd { get; set; }
        public bool TryMergeAdjacentSameBackgroundImages { get; set; }
        public RecognitionMode Mode { get; set; }
        public int ImageResolutionX { get; set; }
        public int ImageResolutionY { get; set; }
    }

    public class PptxSaveOptions : SaveOptions { }

    public class ExcelSaveOptions : SaveOptions
    {
        public bool UniformWorksheets { get; set; }
        public bool MinimizeTheNumberOfWorksheets { get; set; }
    }
}

namespace Aspose.Pdf.Annotations
{
    public class Annotation
    {
        internal Annotation(PdfAnnotation annotation) { PdfAnnotation = annotation; }

        internal PdfAnnotation PdfAnnotation { get; }
    }

    public class StampAnnotation : Annotation
    {
        internal StampAnnotation(PdfAnnotation annotation) : base(annotation) { }

        /// <summary>The first picture of the stamp's appearance, as PNG; null when it shows none.</summary>
        public Stream Image
        {
            get
            {
                PdfDictionary appearance = PdfAnnotation.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N");
                PdfDictionary xobjects = appearance?.Elements.GetDictionary("/Resources")?.Elements.GetDictionary("/XObject");
                string first = XImageCollection.ImageNames(xobjects).FirstOrDefault();
                if (first == null)
                {
                    return null;
                }
                MemoryStream png = new MemoryStream();
                using (System.Drawing.Bitmap bmp = XImage.ToBitmap(xobjects.Elements.GetDictionary(first)))
                {
                    bmp.Save(png, ImageFormat.Png);
                }
                png.Position = 0;
                return png;
            }
        }
    }

    /// <summary>The page's annotations, 1-based.</summary>
    public class AnnotationCollection
    {
        private readonly PdfPage page;

        internal AnnotationCollection(PdfPage page) { this.page = page; }

        public int Count { get { return page.Annotations.Count; } }

        public Annotation this[int index]
        {
            get
            {
                PdfAnnotation annotation = page.Annotations[index - 1];
                return annotation.Elements.GetName("/Subtype") == "/Stamp" ? new StampAnnotation(annotation) : new Annotation(annotation);
            }
        }
    }
}
