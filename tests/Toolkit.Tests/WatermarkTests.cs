/*
 * Tests the PDFwatermark program and its PdfWatermark2, TextHandle2 and Program helpers. Most
 * tests run the executable with positional arguments: input, password, output, page range, mode
 * "1" for text or "2" for an image, then the mark's settings. They render the result at 36 dpi and
 * count pixels of the mark's colour in thirds of the page. Those thirds stand for placement cells
 * 1 to 9, from top left to bottom right. The other tests call the static helpers directly on
 * Aspose documents, and check return codes, bitmap sizes and how page ranges and colours are
 * parsed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Pdf;
using PDFwatermarkMethod;
using Xunit;
using static Toolkit.Tests.Suite;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace Toolkit.Tests
{
    public class WatermarkTests
    {
        /// <summary>
        /// Orange is (255, 136, 0). At 50 % opacity over white it becomes about (255, 195, 127),
        /// which is what IsFadedOrange matches.
        /// </summary>
        private static readonly Color Orange = Color.FromArgb(255, 136, 0);

        private static bool IsOrange(Color c) { return c.R > 240 && Math.Abs(c.G - 136) < 20 && c.B < 20; }

        private static bool IsFadedOrange(Color c) { return c.R > 240 && Math.Abs(c.G - 195) < 20 && Math.Abs(c.B - 127) < 20; }

        private static bool IsGrey(Color c) { return c.R > 100 && c.R < 200 && c.R == c.G && c.G == c.B; }

        /// <summary>
        /// Near-neutral grey or black darker than 200. This also counts the antialiased edges of
        /// text.
        /// </summary>
        private static bool IsDark(Color c) { return c.R < 200 && Math.Abs(c.R - c.G) < 10 && Math.Abs(c.R - c.B) < 10; }

        [Fact]
        public void TextWatermarkMarksOnlyThePagesInTheRangeInTheCentreCell()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 3);
            string output = Path.Combine(dir, "out.pdf");

            // Position 5 is the centre cell. The range "1,3" leaves page 2 out.
            var run = Run("PDFwatermark.exe", pdf, "", output, "1,3", "1", "HELLO", "DejaVu Sans", "40", "#FF0000", "5", "100", "0");

            Assert.Equal(0, run.Exit);
            using (Bitmap page1 = Render(output, 1))
            using (Bitmap page2 = Render(output, 2))
            using (Bitmap page3 = Render(output, 3))
            {
                // Red appears in the centre third both ways, and none in the top or bottom third.
                Assert.True(Count(page1, 1 / 3.0, 1 / 3.0, 2 / 3.0, 2 / 3.0, Reddish) > 20);
                Assert.Equal(0, Count(page1, 0, 0, 1, 1 / 3.0, Reddish) + Count(page1, 0, 2 / 3.0, 1, 1, Reddish));
                // Page 2 lies outside the range, so it has no red at all.
                Assert.Equal(0, Count(page2, 0, 0, 1, 1, Reddish));
                Assert.True(Count(page3, 1 / 3.0, 1 / 3.0, 2 / 3.0, 2 / 3.0, Reddish) > 20);
            }
        }

        [Fact]
        public void TextWatermarkPositionZeroTilesAndTenFillsTheOuterCells()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 1);
            string tiled = Path.Combine(dir, "tiled.pdf");
            string outer = Path.Combine(dir, "outer.pdf");

            // Position 0 repeats the mark, so every quarter of the page holds red.
            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", tiled, "", "1", "TILE", "DejaVu Sans", "30", "#FF0000", "0", "100", "45").Exit);
            // Position 10 uses the outer cells: the top-left and bottom-right thirds get red, and
            // the centre gets none.
            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", outer, "", "1", "OUTER", "DejaVu Sans", "30", "#FF0000", "10", "100", "0").Exit);

            using (Bitmap page = Render(tiled, 1))
            {
                Assert.True(Count(page, 0, 0, 0.5, 0.5, Reddish) > 20);
                Assert.True(Count(page, 0.5, 0, 1, 0.5, Reddish) > 20);
                Assert.True(Count(page, 0, 0.5, 0.5, 1, Reddish) > 20);
                Assert.True(Count(page, 0.5, 0.5, 1, 1, Reddish) > 20);
            }
            using (Bitmap page = Render(outer, 1))
            {
                Assert.True(Count(page, 0, 0, 1 / 3.0, 1 / 3.0, Reddish) > 20);
                Assert.True(Count(page, 2 / 3.0, 2 / 3.0, 1, 1, Reddish) > 20);
                Assert.Equal(0, Count(page, 1 / 3.0, 1 / 3.0, 2 / 3.0, 2 / 3.0, Reddish));
            }
        }

        [Fact]
        public void TextWatermarkCellsFollowThePageAsShownWhenItIsTurned()
        {
            string dir = NewFolder();
            // Page 1 is turned 90 degrees and page 2 is turned 270.
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2, 90, 270);
            string output = Path.Combine(dir, "out.pdf");

            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", output, "", "1", "CORNER", "DejaVu Sans", "30", "#FF0000", "1", "100", "0").Exit);

            for (int page = 1; page <= 2; page++)
            {
                using (Bitmap bmp = Render(output, page))
                {
                    // Rendered as shown: 842 wide, 595 high; cell 1 is the top left third.
                    Assert.True(bmp.Width > bmp.Height);
                    Assert.True(Count(bmp, 0, 0, 1 / 3.0, 1 / 3.0, Reddish) > 20);
                    // Red anywhere outside the top-left third fails, on both turned pages.
                    Assert.Equal(0, Count(bmp, 1 / 3.0, 0, 1, 1, Reddish) + Count(bmp, 0, 1 / 3.0, 1 / 3.0, 1, Reddish));
                    Rectangle box = Bounds(bmp, Reddish);
                    // The text runs along the shown width, so the box around the red is wider than
                    // it is tall.
                    Assert.True(box.Width > box.Height);
                }
            }
        }

        [Fact]
        public void ImageWatermarkScaledFadedInTheBottomRightCell()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 1);
            string image = MakeImage(Path.Combine(dir, "mark.png"), 200, 100, Orange);
            string output = Path.Combine(dir, "out.pdf");

            // Not filled: the image is scaled to 50 %, put in cell 9 at 50 % opacity.
            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", output, "", "2", image, "9", "50", "0", "50", "0").Exit);

            using (Bitmap page = Render(output, 1))
            {
                // Cell 9 is the bottom-right third. The 200 x 100 image scaled to 50 % is 100 x 50
                // points, or 50 x 25 = 1250 pixels, which lies inside the accepted range.
                int faded = Count(page, 2 / 3.0, 2 / 3.0, 1, 1, IsFadedOrange);
                // 100 x 50 points at half a pixel a point.
                Assert.InRange(faded, 900, 1500);
                // No full-strength orange shows anywhere, so the opacity reached the whole image.
                // No faded orange shows above the bottom third.
                Assert.Equal(0, Count(page, 0, 0, 1, 1, IsOrange));
                Assert.Equal(0, Count(page, 0, 0, 1, 2 / 3.0, IsFadedOrange));
            }
        }

        [Fact]
        public void ImageWatermarkFilledToThePageAndTurned()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 1);
            string image = MakeImage(Path.Combine(dir, "mark.png"), 200, 100, Orange);
            string output = Path.Combine(dir, "out.pdf");

            // Filled: 200 x 100 fitted to the 595 wide page, 80 % of that, turned 90 degrees.
            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", output, "", "2", image, "5", "100", "90", "80", "1").Exit);

            using (Bitmap page = Render(output, 1))
            {
                // Fitted to the 595-point width, the image is 595 x 297.5 points, and 80 % of that
                // is 476 x 238. Turned 90 degrees it becomes 238 x 476 points, or 119 x 238
                // pixels, which fits both ranges.
                Rectangle box = Bounds(page, IsOrange);
                Assert.InRange(box.Width, 110, 130);
                Assert.InRange(box.Height, 228, 248);
            }
        }

        [Fact]
        public void ImageWatermarkWithoutAnImageUsesTheDefaultOnTheSameFile()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2);

            // Only the mode is given, so the program takes its default image. Input and output are
            // the same path, so the file is rewritten in place.
            Assert.Equal(0, Run("PDFwatermark.exe", pdf, "", pdf, "", "2").Exit);

            using (Bitmap page = Render(pdf, 2))
            {
                // Page 2 shows more than 1000 neutral mid-grey pixels, so the mark is not limited
                // to page 1.
                Assert.True(Count(page, 0, 0, 1, 1, IsGrey) > 1000);
            }
        }

        [Fact]
        public void WrongInputsEndWithMinusOne()
        {
            string dir = NewFolder();
            string locked = MakeLockedPdf(dir, 1);

            var missing = Run("PDFwatermark.exe", Path.Combine(dir, "missing.pdf"), "", Path.Combine(dir, "a.pdf"), "", "1");
            var badPassword = Run("PDFwatermark.exe", locked, "wrong", Path.Combine(dir, "b.pdf"), "", "1");
            var goodPassword = Run("PDFwatermark.exe", locked, "secret", Path.Combine(dir, "c.pdf"), "", "1", "X", "DejaVu Sans", "20", "#FF0000", "5", "100", "0");
            var missingImage = Run("PDFwatermark.exe", Path.Combine(dir, "in.pdf"), "", Path.Combine(dir, "d.pdf"), "", "2", Path.Combine(dir, "none.png"));

            // The program ends with -1, which the 8-bit process exit status reports as 255.
            Assert.Equal(255, missing.Exit);
            Assert.Contains("saveeee", missing.Output);
            Assert.Contains("FileNotFoundException", missing.Output);
            Assert.Equal(255, badPassword.Exit);
            // With the right password the locked input is marked and the run ends with 0.
            Assert.Equal(0, goodPassword.Exit);
            Assert.Equal(255, missingImage.Exit);
            // The failed run for the missing input leaves no output file.
            Assert.False(File.Exists(Path.Combine(dir, "a.pdf")));
        }

        [Fact]
        public void WaterMarkPutsTextOrAStretchedImageOverEveryPage()
        {
            string dir = NewFolder();
            string image = MakeImage(Path.Combine(dir, "mark.png"), 200, 100, Orange);
            string textOut = Path.Combine(dir, "text.pdf");
            string imageOut = Path.Combine(dir, "image.pdf");

            // The second argument selects text (1) or an image path (2). The value 4 is refused
            // with -1.
            Assert.Equal(0, PdfWatermark2.WaterMark(new Document(MakePdf(Path.Combine(dir, "a.pdf"), 2)), 1, "SECRET", textOut, dir));
            Assert.Equal(0, PdfWatermark2.WaterMark(new Document(MakePdf(Path.Combine(dir, "b.pdf"), 2)), 2, image, imageOut, dir));
            Assert.Equal(-1, PdfWatermark2.WaterMark(new Document(MakePdf(Path.Combine(dir, "c.pdf"), 1)), 4, image, imageOut, dir));
            // Text watermarks made at the same time into one temp folder each keep their own picture.
            Assert.All(Enumerable.Range(0, 64).AsParallel().WithDegreeOfParallelism(8).Select(i => PdfWatermark2.WaterMark(new Document(MakePdf(Path.Combine(dir, i + ".pdf"), 1)), 1, "SECRET", Path.Combine(dir, i + ".pdf"), dir)), r => Assert.Equal(0, r));

            // After every run, including the 64 parallel text runs, the folder holds no PNG but
            // the mark image, so the pictures made for text marks don't stay behind.
            Assert.Equal(new[] { image }, Directory.GetFiles(dir, "*.png"));
            using (Bitmap page = Render(textOut, 2))
            {
                // The text mark shows in the lower-left quarter of page 2, away from the page's
                // own line at the top.
                Assert.True(Count(page, 0, 0.5, 0.5, 1, IsDark) > 100);
            }
            using (Bitmap page = Render(imageOut, 2))
            {
                // Full orange covers more than 90 % of the rendered page, so the image is
                // stretched over it.
                Assert.True(Count(page, 0, 0, 1, 1, IsOrange) > page.Width * page.Height * 9 / 10);
            }
        }

        [Fact]
        public void PdfAddWatermarkTurnsAndFadesTheImageOnEveryPage()
        {
            string dir = NewFolder();
            string image = MakeImage(Path.Combine(dir, "mark.png"), 200, 100, Orange);
            string output = Path.Combine(dir, "out.pdf");

            // Rotate code 1 is ROTATE_90, transparency 50.
            int result = PdfWatermark2.PdfAddWatermark(new Document(MakePdf(Path.Combine(dir, "in.pdf"), 2)), image, output, "5", "50", "1");

            // Turned 90 degrees, the 200 x 100 image renders at about 50 x 100 pixels. It keeps
            // its own 100 x 200 point size instead of being fitted to the page.
            Assert.Equal(0, result);
            using (Bitmap page = Render(output, 2))
            {
                Rectangle box = Bounds(page, IsFadedOrange);
                Assert.InRange(box.Width, 45, 55);
                Assert.InRange(box.Height, 95, 105);
            }
            // A missing image file returns -1.
            Assert.Equal(-1, PdfWatermark2.PdfAddWatermark(new Document(MakePdf(Path.Combine(dir, "b.pdf"), 1)), Path.Combine(dir, "none.png"), output, "5", "50", "1"));
        }

        [Fact]
        public void PdfPageAddWatermarkStampsTextOrImageOnOnePage()
        {
            string dir = NewFolder();
            Document doc = new Document(MakePdf(Path.Combine(dir, "in.pdf"), 2));
            string output = Path.Combine(dir, "out.pdf");

            using (Bitmap mark = new Bitmap(MakeImage(Path.Combine(dir, "mark.png"), 100, 50, Orange)))
            {
                // Page 1 gets the text "WORD" in mode "1" at cell "1", and page 2 gets the bitmap
                // in mode "2" at cell "9".
                Assert.Equal(0, PdfWatermark2.PdfPageAddWatermark(doc.Pages[1], "1", "WORD", null, "1", "100", "0", "0", "DejaVu Sans", "30", "0"));
                Assert.Equal(0, PdfWatermark2.PdfPageAddWatermark(doc.Pages[2], "2", "", mark, "9", "100", "0", "0", "", "0", "0"));
                // Mode "3" is refused with -1.
                Assert.Equal(-1, PdfWatermark2.PdfPageAddWatermark(doc.Pages[2], "3", "", mark, "9", "100", "0", "0", "", "0", "0"));
            }
            // Both stamps reach the file in this one save.
            doc.Save(output);

            using (Bitmap page1 = Render(output, 1))
            using (Bitmap page2 = Render(output, 2))
            {
                // The top-left cell holds more dark pixels than the rest of the top third, which
                // also contains part of the page's own line.
                Assert.True(Count(page1, 0, 0, 1 / 3.0, 1 / 3.0, IsDark) > Count(page1, 1 / 3.0, 0, 1, 1 / 3.0, IsDark));
                Assert.True(Count(page2, 2 / 3.0, 2 / 3.0, 1, 1, IsOrange) > 500);
            }
        }

        [Fact]
        public void TextDealDrawsTheTextAndTurnsItInPlace()
        {
            // The drawn text comes back through the out bitmap. A last argument of 1 turns it, so
            // width and height swap.
            Assert.Equal(0, TextHandle2.TextDeal("Hello", out Bitmap flat, 0, 0, "DejaVu Sans", 26, 100, 0));
            Assert.Equal(0, TextHandle2.TextDeal("Hello", out Bitmap turned, 0, 0, "DejaVu Sans", 26, 100, 1));
            // Text of only spaces returns -1 and a null bitmap.
            Assert.Equal(-1, TextHandle2.TextDeal("   ", out Bitmap none, 0, 0, "DejaVu Sans", 26, 100, 0));

            Assert.True(flat.Width > flat.Height);
            Assert.Equal(flat.Width, turned.Height);
            Assert.Equal(flat.Height, turned.Width);
            // The corner pixel is fully transparent, so the background around the glyphs is left
            // unpainted.
            Assert.Equal(Color.FromArgb(0, 0, 0, 0).ToArgb(), flat.GetPixel(0, 0).ToArgb());
            Assert.Null(none);
        }

        [Fact]
        public void PageRangesKeepOrderDropDuplicatesAndPagesOutOfRange()
        {
            // The reversed range 5-2 is read as 2 to 5. 7 and 0 fall outside 1 to 6 and are
            // dropped, and the repeated 3 keeps only its first place.
            Assert.Equal(new[] { 2, 3, 4, 5 }, PDFwatermarkMethod.Program.GetPage("5-2,7,3,0", 6));
            // With -1 as the page count no page is dropped, and the given order 4, 1, 2 is kept.
            Assert.Equal(new[] { 4, 1, 2 }, PDFwatermarkMethod.Program.GetPage("4,1-2", -1));
            // Text that doesn't parse, and an empty string, both give null instead of an empty
            // array.
            Assert.Null(PDFwatermarkMethod.Program.GetPage("x", 5));
            Assert.Null(PDFwatermarkMethod.Program.GetPage("", 5));
        }

        [Fact]
        public void ColoursAreReadAsHashRrGgBbAndFallBackToBlack()
        {
            // 0x2D is 45, 0x81 is 129 and 0xBB is 187.
            Assert.Equal(Color.FromArgb(45, 129, 187), PdfWatermark2.colorHx16toRGB("#2D81BB"));
            // The three-digit short form gives black, the same as text that isn't hex.
            Assert.Equal(Color.FromArgb(0, 0, 0), PdfWatermark2.colorHx16toRGB("#000"));
            Assert.Equal(Color.FromArgb(0, 0, 0), PdfWatermark2.colorHx16toRGB("#GGGGGG"));
        }

        /// <summary>
        /// Returns the smallest rectangle holding every matching pixel, with right and bottom
        /// exclusive. With no match, left is Width, top is Height and right is 0, which gives a
        /// negative width.
        /// </summary>
        private static Rectangle Bounds(Bitmap page, Func<Color, bool> match)
        {
            int left = page.Width, top = page.Height, right = -1, bottom = -1;
            for (int x = 0; x < page.Width; x++)
            {
                for (int y = 0; y < page.Height; y++)
                {
                    if (match(page.GetPixel(x, y)))
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x);
                        bottom = Math.Max(bottom, y);
                    }
                }
            }
            return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }
    }
}
