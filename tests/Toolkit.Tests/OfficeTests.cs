/*
 * Tests the Word, Excel and PowerPoint outputs of the PDFGetPage program, and the AsPoseFile
 * opener, against PDFs built on the fly. Each test makes its own folder and builds an input with
 * Suite.MakePdf, or with MakePdfWithImage when it needs a picture. It then runs GetPage twice:
 * once with isOneFile "1" into a single file, and once with "0" into numbered out_N files. The
 * results are read back with the Open XML SDK or ClosedXML. WordParagraphs and SlideCount validate
 * each package against the Open XML schema before reading it, so a malformed output fails even
 * when its text is right.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using PubMethod;
using Xunit;
using static Toolkit.Tests.Suite;

namespace Toolkit.Tests
{
    public class OfficeTests
    {
        /// <summary>
        /// A PDF of pageCount text pages with a width x height pixel picture on page 2, and the
        /// given text lines below page 2's first one.
        /// </summary>
        private static string MakePdfWithImage(string dir, int pageCount, int width, int height, params string[] morePage2Lines)
        {
            // The same path is rewritten twice after this. Aspose adds the picture stamp first,
            // then PdfSharp appends the extra lines, so each step reads the previous step's
            // output.
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), pageCount);
            Aspose.Pdf.Document doc = new Aspose.Pdf.Document(pdf);
            // Aspose's Pages collection starts at 1, so Pages[2] is the second page. The stamp box
            // is 300 x 100 points at 50,100 from the page's lower left, whatever the picture's
            // pixel size.
            doc.Pages[2].AddStamp(new Aspose.Pdf.ImageStamp(MakeImage(Path.Combine(dir, "picture.png"), width, height, Color.SteelBlue)) { XIndent = 50, YIndent = 100, Width = 300, Height = 100 });
            doc.Save(pdf);
            // PdfSharp's Pages collection starts at 0, so Pages[1] below is the same page 2 that
            // got the stamp.
            using (PdfSharp.Pdf.PdfDocument pages = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                // Each extra line moves the text cursor 50 points down from the one before. With
                // two lines they land at y 650 and 600.
                string lines = string.Concat(morePage2Lines.Select(line => " 0 -50 Td (" + line + ") Tj"));
                // The appended stream uses the /F1 Helvetica font that MakePdf put in every page's
                // resources, at 36 pt. It starts from the same 72,700 point as the page's own
                // line, so the first extra line sits 50 points below "Page 2 text".
                pages.Pages[1].Contents.AppendContent().CreateStream(System.Text.Encoding.ASCII.GetBytes("BT /F1 36 Tf 72 700 Td" + lines + " ET"));
                pages.Save(pdf);
            }
            return pdf;
        }

        /// <summary>
        /// Returns the non-empty paragraph texts in document order from the whole body, nested
        /// paragraphs included. Empty paragraphs, such as bare breaks, are dropped, so only text is
        /// compared.
        /// </summary>
        private static string[] WordParagraphs(string path)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
            {
                // Any schema error fails the test before the text is read.
                Assert.Empty(new OpenXmlValidator().Validate(doc));
                return doc.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText).Where(t => t.Length > 0).ToArray();
            }
        }

        private static int SlideCount(string path)
        {
            using (PresentationDocument doc = PresentationDocument.Open(path, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(doc));
                return doc.PresentationPart.SlideParts.Count();
            }
        }

        [Fact]
        public void WordOutputsHoldThePickedPagesTextInOrder()
        {
            string dir = NewFolder();
            string pdf = MakePdfWithImage(dir, 5, 40, 40);
            string docx = Path.Combine(dir, "out.docx");
            string ini = Path.Combine(dir, "doc.ini");

            // The range "4,2-3" puts page 4 first, and the expected paragraphs show that order is
            // kept. This run writes its ini to its own file so it doesn't mix with doc.ini, which
            // is checked below.
            Assert.Equal(0, GetPage(pdf, docx, "4,2-3", "docx", "", "1", Path.Combine(dir, "docx.ini")).Exit);
            // Range 2-3 with isOneFile "0" gives one file per page, named after out.doc. They are
            // numbered by position in the range, not by page: page 2 goes to out_1 and page 3 to
            // out_2.
            Assert.Equal(0, GetPage(pdf, Path.Combine(dir, "out.doc"), "2-3", "doc", "", "0", ini).Exit);

            Assert.Equal(new[] { "Page 4 text", "Page 2 text", "Page 3 text" }, WordParagraphs(docx));
            // The .doc outputs open with WordprocessingDocument, so they are OOXML packages
            // despite the extension.
            Assert.Equal(new[] { "Page 2 text" }, WordParagraphs(Path.Combine(dir, "out_1.doc")));
            Assert.Equal(new[] { "Page 3 text" }, WordParagraphs(Path.Combine(dir, "out_2.doc")));
            // The ini must be exactly an [outputfiles] section with one file_N key per output,
            // each line ending in CRLF. Any extra line fails the exact comparison.
            Assert.Equal("[outputfiles]\r\nfile_1=" + Path.Combine(dir, "out_1.doc") + "\r\nfile_2=" + Path.Combine(dir, "out_2.doc") + "\r\n", File.ReadAllText(ini));
        }

        [Fact]
        public void ExcelOneFileStacksThePagesOnOneSheetWithTheScaledPicture()
        {
            string dir = NewFolder();
            // 1200 x 300 is wider than 600 x 300 by more than 2:1, so it is scaled to 50 %.
            // Page 2's picture goes below its three text lines, outside the cells they use.
            string pdf = MakePdfWithImage(dir, 4, 1200, 300, "Second line", "Third line");
            string xlsx = Path.Combine(dir, "out.xlsx");

            Assert.Equal(0, GetPage(pdf, xlsx, "1-3", "xlsx", "", "1", Path.Combine(dir, "xlsx.ini")).Exit);
            Assert.Equal(0, GetPage(pdf, Path.Combine(dir, "out.xls"), "2-3", "xls", "", "0", Path.Combine(dir, "xls.ini")).Exit);

            using (XLWorkbook book = new XLWorkbook(xlsx))
            {
                IXLWorksheet sheet = Assert.Single(book.Worksheets);
                // CellsUsed skips the row that holds only the picture. Column A's text therefore
                // reads as five values, although page 3 sits in row 6.
                Assert.Equal(new[] { "Page 1 text", "Page 2 text", "Second line", "Third line", "Page 3 text" }, sheet.Column(1).CellsUsed().Select(c => c.GetString()).ToArray());
                var picture = Assert.Single(sheet.Pictures);
                Assert.Equal(new Size(600, 150), new Size(picture.Width, picture.Height));
                // Page 2's text takes rows 2 to 4, so the picture is anchored at row 5 and page 3
                // moves down to row 6.
                Assert.Equal(5, picture.TopLeftCell.Address.RowNumber);
                Assert.Equal("Page 3 text", sheet.Cell(6, 1).GetString());
            }
            // ClosedXML reads only OOXML workbooks, so loading out_1.xls here shows the .xls
            // output is in that format.
            using (XLWorkbook book = new XLWorkbook(new MemoryStream(File.ReadAllBytes(Path.Combine(dir, "out_1.xls")))))
            {
                // out_1.xls holds page 2 alone: its three lines in rows 1 to 3 and the picture in
                // row 4, right below them.
                Assert.Equal("Third line", book.Worksheet(1).Cell(3, 1).GetString());
                Assert.Equal(4, Assert.Single(book.Worksheet(1).Pictures).TopLeftCell.Address.RowNumber);
            }
            using (XLWorkbook book = new XLWorkbook(new MemoryStream(File.ReadAllBytes(Path.Combine(dir, "out_2.xls")))))
            {
                Assert.Equal("Page 3 text", book.Worksheet(1).Cell(1, 1).GetString());
                // Page 3 carries no picture, so its sheet has none.
                Assert.Empty(book.Worksheet(1).Pictures);
            }
            // Only the second entry is checked here, as a substring of the ini.
            Assert.Contains("file_2=" + Path.Combine(dir, "out_2.xls"), File.ReadAllText(Path.Combine(dir, "xls.ini")));
        }

        [Fact]
        public void PowerPointOutputsHoldASlideAPickedPage()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 4);
            string pptx = Path.Combine(dir, "out.pptx");
            string ini = Path.Combine(dir, "ppt.ini");

            // Range 2-4 is three pages, so the one-file deck should hold three slides.
            Assert.Equal(0, GetPage(pdf, pptx, "2-4", "pptx", "", "1", Path.Combine(dir, "pptx.ini")).Exit);
            // Range "1,4" makes two single-slide files: out_1 for page 1 and out_2 for page 4.
            Assert.Equal(0, GetPage(pdf, Path.Combine(dir, "out.ppt"), "1,4", "ppt", "", "0", ini).Exit);

            Assert.Equal(3, SlideCount(pptx));
            Assert.Equal(1, SlideCount(Path.Combine(dir, "out_1.ppt")));
            Assert.Equal(1, SlideCount(Path.Combine(dir, "out_2.ppt")));
            Assert.Equal("[outputfiles]\r\nfile_1=" + Path.Combine(dir, "out_1.ppt") + "\r\nfile_2=" + Path.Combine(dir, "out_2.ppt") + "\r\n", File.ReadAllText(ini));
        }

        [Fact]
        public void MoreThanFiftyPagesAreConvertedInBatchesAndKeepTheirOrder()
        {
            string dir = NewFolder();
            // 52 pages is more than fifty. An empty range ("") on the calls below means every
            // page.
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 52);
            string docx = Path.Combine(dir, "out.docx");
            string xlsx = Path.Combine(dir, "out.xlsx");

            Assert.Equal(0, GetPage(pdf, docx, "", "docx", "", "1", Path.Combine(dir, "docx.ini")).Exit);
            Assert.Equal(0, GetPage(pdf, xlsx, "", "xlsx", "", "1", Path.Combine(dir, "xlsx.ini")).Exit);

            // The expected texts run from "Page 1 text" to "Page 52 text". Any page dropped,
            // repeated or moved across a batch boundary fails both comparisons.
            string[] expected = Enumerable.Range(1, 52).Select(n => "Page " + n + " text").ToArray();
            Assert.Equal(expected, WordParagraphs(docx));
            using (XLWorkbook book = new XLWorkbook(xlsx))
            {
                Assert.Equal(expected, Assert.Single(book.Worksheets).Column(1).CellsUsed().Select(c => c.GetString()).ToArray());
            }
        }

        [Fact]
        public void AsPoseFileOpensPdfWithItsPasswordAndWordFiles()
        {
            string dir = NewFolder();
            // MakeLockedPdf sets the user password "secret" and the owner password "owner".
            string locked = MakeLockedPdf(dir, 3);
            string docx = Path.Combine(dir, "in.docx");
            new Aspose.Words.Document().Save(docx);

            // Each constructor reports through its out flag whether the file opened. The third
            // argument is the password.
            AsPoseFile pdfFile = new AsPoseFile(locked, "", "secret", out bool pdfOpen);
            AsPoseFile wrongPassword = new AsPoseFile(locked, "", "wrong", out bool wrongOpen);
            AsPoseFile wordFile = new AsPoseFile(docx, "", "", out bool wordOpen);
            AsPoseFile missing = new AsPoseFile(Path.Combine(dir, "none.pdf"), "job.ini", "", out bool missingOpen);

            Assert.True(pdfOpen);
            // A PDF input fills pdfFile and leaves wordFile null, and a Word input does the
            // reverse.
            Assert.Equal(3, pdfFile.pdfFile.Pages.Count);
            Assert.Null(pdfFile.wordFile);
            // A wrong password and a missing file both come back as false from the constructor
            // instead of throwing.
            Assert.False(wrongOpen);
            Assert.True(wordOpen);
            Assert.NotNull(wordFile.wordFile);
            Assert.Null(wordFile.pdfFile);
            Assert.False(missingOpen);
        }
    }
}
