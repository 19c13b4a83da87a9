/*
 * Tests the OperPdf and OperWord classes of the PubOperate library directly, plus the
 * PubOperate.exe program once through Suite.Run. PDF results are checked in two ways: by rendering
 * pages and counting dark or grey pixels in regions given as fractions of the page, and by page
 * counts read through Suite.Rotations. Word results are validated against the Open XML schema and
 * read back paragraph by paragraph. OperPdf methods return 0 or -1, while OperWord methods return
 * 1 for success and 0 for failure. The tests check both outcomes of most methods.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using PubOperate;
using Xunit;
using static Toolkit.Tests.Suite;
using Wp = DocumentFormat.OpenXml.Wordprocessing;

namespace Toolkit.Tests
{
    public class PubOperateTests
    {
        /// <summary>
        /// Below mid-grey in every channel. The test PDFs draw their text in the default black on
        /// white, so this matches text pixels.
        /// </summary>
        private static bool IsDark(Color c) { return c.R < 128 && c.G < 128 && c.B < 128; }

        private static string Lines(string path, int count)
        {
            // Each line reads "Line number N of the text file", with N running from 1 to count.
            File.WriteAllLines(path, Enumerable.Range(1, count).Select(n => "Line number " + n + " of the text file"));
            return path;
        }

        [Fact]
        public void StartStopsAtTheRefusedLicenceAndChangesNothing()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "a.pdf"), 1);
            byte[] before = File.ReadAllBytes(pdf);

            // Runs the program itself instead of calling OperPdf, so the call goes through the
            // program's start-up, which stops at the licence step.
            var run = Run("PubOperate.exe", "-newpageaddtxt", pdf, Lines(Path.Combine(dir, "b.txt"), 3));

            Assert.Equal(0, run.Exit);
            // The exit code is 0 even here. Only the licence message in the output and the
            // unchanged PDF bytes show that the program refused to run.
            Assert.Contains("加载证书时", run.Output);
            Assert.Equal(before, File.ReadAllBytes(pdf));
        }

        [Fact]
        public void NewPageAddTxtPutsTheLinesOnNewPagesAtTheEnd()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "a.pdf"), 1);
            string created = Path.Combine(dir, "new.pdf");
            string text = Lines(Path.Combine(dir, "long.txt"), 100);
            // At 58 lines a page, as the comment below states, 100 lines fill one new page and put
            // 42 on a second. The 1-page input therefore ends with 3 pages.
            OperPdf oper = new OperPdf();

            // 12 pt lines between 72 pt margins: 58 lines a page.
            Assert.Equal(0, oper.NewPageAddTxt(pdf, text, 0, 0));
            // The target file doesn't exist yet, so this call creates it, with a single page
            // holding the two lines.
            Assert.Equal(0, oper.NewPageAddTxt(created, Lines(Path.Combine(dir, "short.txt"), 2), 20, 30));
            // A missing text file gives -1. The page count below is still 3, so this call added no
            // pages.
            Assert.Equal(-1, oper.NewPageAddTxt(pdf, Path.Combine(dir, "none.txt"), 0, 0));

            Assert.Equal(3, Rotations(pdf).Length);
            Assert.Single(Rotations(created));
            using (Bitmap first = Render(pdf, 1))
            using (Bitmap full = Render(pdf, 2))
            using (Bitmap rest = Render(pdf, 3))
            using (Bitmap small = Render(created, 1))
            {
                // Page 1 keeps only its own line, at about 17 % of the height (y 700 of 842).
                // Nothing dark below 20 % means no appended text landed on it.
                Assert.Equal(0, Count(first, 0, 0.2, 1, 1, IsDark));
                // Page 2 is a full new page, so its text still reaches 85 to 90 % of the way down.
                Assert.True(Count(full, 0.1, 0.85, 0.5, 0.9, IsDark) > 10);
                // Page 3 holds the last 42 lines. 42 x 12 = 504 points below the 72 pt top margin
                // ends at 576 of 842 points, about 68 %. So the 60 to 65 % band has text and the
                // bottom fifth is blank.
                Assert.True(Count(rest, 0.1, 0.6, 0.5, 0.65, IsDark) > 10);
                Assert.Equal(0, Count(rest, 0, 0.8, 1, 1, IsDark));
                // On the created file the two lines sit between 10 and 20 % of the height, and
                // nothing lies below that band.
                Assert.True(Count(small, 0.1, 0.1, 0.5, 0.2, IsDark) > 10);
                Assert.Equal(0, Count(small, 0, 0.2, 1, 1, IsDark));
            }
        }

        [Fact]
        public void ReplaceTxtCoversEveryPlaceOrTheFirstOnly()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2);
            string all = Path.Combine(dir, "all.pdf");
            string first = Path.Combine(dir, "first.pdf");
            OperPdf oper = new OperPdf();

            // With "0" and true the word changes on both pages. With "1" and false, even though
            // the search string is written "te xt", only page 1 changes. The pixel counts below
            // show both results.
            Assert.Equal(0, oper.replaceTxt(pdf, all, "/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf", "NEW", "text", "0", true));
            Assert.Equal(0, oper.replaceTxt(pdf, first, "", "XX", "te xt", "1", false));
            // The same spaced search with "0" and true returns -1 and writes no a.pdf. An empty
            // search string also returns -1.
            Assert.Equal(-1, oper.replaceTxt(pdf, Path.Combine(dir, "a.pdf"), "", "XX", "te xt", "0", true));
            Assert.Equal(-1, oper.replaceTxt(pdf, Path.Combine(dir, "b.pdf"), "", "XX", "", "0", true));
            Assert.False(File.Exists(Path.Combine(dir, "a.pdf")));

            // "text" stands at x 196-254, y 116-149 points from the top (36 dpi: half a pixel a point).
            Func<string, int, int> word = (file, page) => { using (Bitmap bmp = Render(file, page)) return Count(bmp, 196.0 / 595, 116.0 / 842, 254.0 / 595, 149.0 / 842, IsDark); };
            // Page 1 of the input gives the baseline count of dark pixels inside the word's box.
            int original = word(pdf, 1);
            Assert.NotEqual(original, word(all, 1));
            Assert.NotEqual(original, word(all, 2));
            Assert.NotEqual(original, word(first, 1));
            // Page 2 of first.pdf still matches the baseline, so the single replacement stopped
            // after page 1.
            Assert.Equal(original, word(first, 2));
            // Both pages of all.pdf get the same replacement, so their counts inside the box
            // match.
            Assert.Equal(word(all, 1), word(all, 2));
        }

        [Fact]
        public void DecodeRemovesThePasswordOrSetsTheNewOne()
        {
            string dir = NewFolder();
            string locked = MakeLockedPdf(dir, 2);
            OperPdf oper = new OperPdf();

            // The owner password with an empty new password gives an output that PdfSharp opens
            // with no password at all.
            Assert.Equal(0, oper.Decode(locked, Path.Combine(dir, "open.pdf"), "owner", ""));
            Assert.Equal(0, oper.Decode(locked, Path.Combine(dir, "user.pdf"), "secret", ""));
            // A non-empty fourth argument locks the output with that password. PdfSharp then can't
            // open it, and Aspose opens it with "fresh".
            Assert.Equal(0, oper.Decode(locked, Path.Combine(dir, "renewed.pdf"), "secret", "fresh"));
            // A wrong password or a missing input returns -1.
            Assert.Equal(-1, oper.Decode(locked, Path.Combine(dir, "bad.pdf"), "wrong", ""));
            Assert.Equal(-1, oper.Decode(Path.Combine(dir, "none.pdf"), Path.Combine(dir, "bad.pdf"), "", ""));

            Assert.Equal(2, Rotations(Path.Combine(dir, "open.pdf")).Length);
            Assert.Equal(2, Rotations(Path.Combine(dir, "user.pdf")).Length);
            Assert.ThrowsAny<Exception>(() => Rotations(Path.Combine(dir, "renewed.pdf")));
            Assert.Equal(2, new Aspose.Pdf.Document(Path.Combine(dir, "renewed.pdf"), "fresh").Pages.Count);
        }

        [Fact]
        public void AddWaterMarksEveryPageAndEmptyTextWritesNothing()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2);
            string output = Path.Combine(dir, "out.pdf");
            OperPdf oper = new OperPdf();

            // Empty watermark text returns 0 but writes no output file, as the File.Exists check
            // below confirms.
            Assert.Equal(0, oper.AddWater(pdf, Path.Combine(dir, "none.pdf"), ""));
            Assert.Equal(0, oper.AddWater(pdf, output, "CONFIDENTIAL"));
            Assert.Equal(-1, oper.AddWater(Path.Combine(dir, "missing.pdf"), output, "X"));

            Assert.False(File.Exists(Path.Combine(dir, "none.pdf")));
            for (int page = 1; page <= 2; page++)
            {
                using (Bitmap bmp = Render(output, page))
                {
                    // The page's own line sits near the top. Neutral pixels darker than 220 in the
                    // lower-left quarter therefore come from the mark, and each page needs more
                    // than 100 of them.
                    Assert.True(Count(bmp, 0, 0.5, 0.5, 1, c => c.R == c.G && c.G == c.B && c.R < 220) > 100);
                }
            }
        }

        /// <summary>
        /// Validates the whole package on every call before handing back the body, so each use of
        /// Body re-runs validation.
        /// </summary>
        private static Wp.Body Body(WordprocessingDocument doc)
        {
            Assert.Empty(new OpenXmlValidator().Validate(doc));
            return doc.MainDocumentPart.Document.Body;
        }

        [Fact]
        public void OperWordAppendsCreatesAndConvertsWordFiles()
        {
            string dir = NewFolder();
            string appended = Path.Combine(dir, "appended.docx");
            string paged = Path.Combine(dir, "paged.docx");
            string fromText = Path.Combine(dir, "text.docx");
            string empty = Path.Combine(dir, "empty.docx");
            OperWord oper = new OperWord();

            // CreateWord with text starts the body with that paragraph, and AddTxt then adds
            // "added" as a second paragraph.
            Assert.Equal(1, oper.CreateWord(appended, "first line"));
            Assert.Equal(1, oper.AddTxt(appended, "added"));
            // The first call creates paged.docx. The second puts "two" after a break inside the
            // same paragraph, not in a new paragraph, as checked below.
            Assert.Equal(1, oper.newPageAddTxt(paged, "one"));
            Assert.Equal(1, oper.newPageAddTxt(paged, "two"));
            // AddTxt on a file that doesn't exist also returns 1.
            Assert.Equal(1, oper.AddTxt(Path.Combine(dir, "made.docx"), "made"));
            Assert.Equal(1, oper.textFileToWord(Lines(Path.Combine(dir, "in.txt"), 3), fromText));
            // A missing text file returns 0, and fromText still holds the three lines written just
            // before, as read back below.
            Assert.Equal(0, oper.textFileToWord(Path.Combine(dir, "none.txt"), fromText));
            // CreateWord with no text gives a body with no text at all.
            Assert.Equal(1, oper.CreateWord(empty));

            using (WordprocessingDocument doc = WordprocessingDocument.Open(appended, false))
            {
                Assert.Equal(new[] { "first line", "added" }, Body(doc).Elements<Wp.Paragraph>().Select(p => p.InnerText).Where(t => t.Length > 0).ToArray());
                // Open XML counts font sizes in half-points, so "24" on the last run is 12 pt.
                Assert.Equal("24", Body(doc).Descendants<Wp.FontSize>().Last().Val.Value);
            }
            using (WordprocessingDocument doc = WordprocessingDocument.Open(paged, false))
            {
                Wp.Paragraph paragraph = Assert.Single(Body(doc).Elements<Wp.Paragraph>());
                Assert.Equal("onetwo", paragraph.InnerText);
                // Run 0 holds "one", and run 1 starts with the break that precedes "two".
                Assert.IsType<Wp.Break>(paragraph.Elements<Wp.Run>().ElementAt(1).FirstChild);
            }
            using (WordprocessingDocument doc = WordprocessingDocument.Open(fromText, false))
            {
                Assert.Equal(new[] { "Line number 1 of the text file", "Line number 2 of the text file", "Line number 3 of the text file" }, Body(doc).Elements<Wp.Paragraph>().Select(p => p.InnerText).Where(t => t.Length > 0).ToArray());
            }
            using (WordprocessingDocument doc = WordprocessingDocument.Open(empty, false))
            {
                Assert.Equal("", Body(doc).InnerText);
            }
        }

        [Fact]
        public void OperWordAddWaterPutsTheMarkInEveryHeaderKind()
        {
            string dir = NewFolder();
            string docx = Path.Combine(dir, "a.docx");
            OperWord oper = new OperWord();
            Assert.Equal(1, oper.CreateWord(docx, "body"));

            // AddWater runs a second time with empty text, and the headers still hold "DRAFT"
            // afterwards. So empty text leaves the existing mark in place.
            Assert.Equal(1, oper.AddWater(docx, "DRAFT"));
            Assert.Equal(1, oper.AddWater(docx, ""));
            // A document that doesn't exist returns 0.
            Assert.Equal(0, oper.AddWater(Path.Combine(dir, "none.docx"), "DRAFT"));

            using (WordprocessingDocument doc = WordprocessingDocument.Open(docx, false))
            {
                Wp.SectionProperties section = Body(doc).Elements<Wp.SectionProperties>().Single();
                // There must be exactly three header references, one of each type. Sorting makes
                // the check independent of their order.
                Assert.Equal(new[] { "default", "even", "first" }, section.Elements<Wp.HeaderReference>().Select(r => r.Type.InnerText).OrderBy(t => t).ToArray());
                foreach (Wp.HeaderReference reference in section.Elements<Wp.HeaderReference>())
                {
                    // Each reference Id names a header part of the main document part. Every one
                    // of those headers must carry the mark text and the same shape size and 320
                    // degree rotation.
                    string xml = ((HeaderPart)doc.MainDocumentPart.GetPartById(reference.Id)).Header.OuterXml;
                    Assert.Contains("string=\"DRAFT\"", xml);
                    Assert.Contains("width:595.3pt;height:297.65pt;rotation:320", xml);
                }
            }
        }
    }
}
