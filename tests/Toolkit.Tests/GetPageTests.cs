/*
 * Tests the GetPage program, run through Suite's GetPage helper with an input, an output, a page
 * range, a format, turn codes, a one-file flag and an ini path. The results are read back with
 * Rotations, PdfText and Bitmap, and the [outputfiles] list written to the ini is checked. The
 * ToLongPic tests make their calls inside a SuiteDomain, whose ToLongPicCalls proxy forwards each
 * one to the static ToLongPic methods in a separate application domain.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Common.Method;
using Xunit;
using static Toolkit.Tests.Suite;

namespace Toolkit.Tests
{
    public class GetPageTests
    {
        [Fact]
        public void PdfOneFilePicksAndTurnsPagesAndListsTheOutput()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 5);
            string output = Path.Combine(dir, "out.pdf");
            string ini = Path.Combine(dir, "job.ini");

            // Range 2-4 keeps three pages, and "2:1;4:3" turns page 2 by code 1 (90) and page 4 by
            // code 3 (270), leaving page 3 at 0. The flag "1" gives a single output file.
            Assert.Equal(0, GetPage(pdf, output, "2-4", "pdf", "2:1;4:3", "1", ini).Exit);

            Assert.Equal(new[] { 90, 0, 270 }, Rotations(output));
            Assert.Equal(new[] { "Page 2 text", "Page 3 text", "Page 4 text" }, PdfText(output).Split(new[] { '\f', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            // A single-file run writes only file_0 and ends the section with a blank line.
            Assert.Equal("[outputfiles]\r\nfile_0=" + output + "\r\n\r\n", File.ReadAllText(ini));
            Assert.Equal(output, Run("ReadData.exe", "outfile", ini).Output);
        }

        [Fact]
        public void PdfPerPageWritesOneFileAPageInRangeOrder()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 5);
            string ini = Path.Combine(dir, "job.ini");

            // Flag 0 writes one file per page, numbered in the order the range lists the pages: 5
            // first, then 2 and 3.
            Assert.Equal(0, GetPage(pdf, Path.Combine(dir, "out.pdf"), "5,2-3", "pdf", "", "0", ini).Exit);

            string[] expected = { "Page 5 text", "Page 2 text", "Page 3 text" };
            for (int i = 1; i <= 3; i++)
            {
                string part = Path.Combine(dir, "out_" + i + ".pdf");
                Assert.Equal(expected[i - 1], PdfText(part).Trim());
                // Here each key number equals the part number (file_1 for out_1.pdf), while the
                // PNG run below numbers its keys from 0.
                Assert.Contains("file_" + i + "=" + part + "\r\n", File.ReadAllText(ini));
            }
            Assert.False(File.Exists(Path.Combine(dir, "out_4.pdf")));
        }

        [Fact]
        public void TurnsAddToThePagesOwnRotationAndWrap()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 4, 90, 270, 180, 90);
            string output = Path.Combine(dir, "out.pdf");

            // Codes: 1 = 90, 2 = 180, 3 = 270, others leave the page as it is.
            Assert.Equal(0, GetPage(pdf, output, "", "pdf", "1:3;2:2;3:1;4:7", "1", Path.Combine(dir, "job.ini")).Exit);

            // Each code adds to the page's own turn modulo 360: 90+270 gives 0, 270+180 gives 90,
            // 180+90 gives 270, and code 7 leaves 90 as it was.
            Assert.Equal(new[] { 0, 90, 270, 90 }, Rotations(output));
        }

        [Fact]
        public void ExistingIniKeepsOtherSectionsAndReplacesTheKey()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2);
            string output = Path.Combine(dir, "out.pdf");
            string ini = Path.Combine(dir, "job.ini");
            File.WriteAllText(ini, "[progress]\r\nprogress=10\r\n[outputfiles]\r\nfile_0=" + Path.Combine(dir, "old_name_that_is_long.pdf") + "\r\n");

            // The ini already holds a [progress] section and a file_0 naming a longer path, so the
            // run has to replace that value while keeping the rest.
            Assert.Equal(0, GetPage(pdf, output, "1", "pdf", "", "1", ini).Exit);

            string text = File.ReadAllText(ini);
            // The shorter new text leaves nothing of the old one behind.
            Assert.Equal("[progress]\r\nprogress=10\r\n[outputfiles]\r\nfile_0=" + output + "\r\n", text);
            // NUL characters are removed before the search, so any old text hidden among them
            // would still be found.
            Assert.DoesNotContain("old_name", text.Replace("\0", ""));
            // ReadData still reads the kept progress value after the rewrite.
            Assert.Equal("1|10", Run("ReadData.exe", "status", ini).Output);
        }

        [Fact]
        public void NoIniPathConvertsNothingAndNoRangeTakesEveryPage()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 3);

            // An empty ini path stops the run with 255 before any output is written, as does an
            // input that does not exist, while an empty range takes all three pages.
            var noIni = GetPage(pdf, Path.Combine(dir, "none.pdf"), "1", "pdf", "", "1", "");
            var missing = GetPage(Path.Combine(dir, "missing.pdf"), Path.Combine(dir, "x.pdf"), "1", "pdf", "", "1", Path.Combine(dir, "x.ini"));
            var all = GetPage(pdf, Path.Combine(dir, "all.pdf"), "", "pdf", "", "1", Path.Combine(dir, "all.ini"));

            Assert.Equal(255, noIni.Exit);
            Assert.False(File.Exists(Path.Combine(dir, "none.pdf")));
            Assert.Equal(255, missing.Exit);
            Assert.Equal(0, all.Exit);
            Assert.Equal(3, Rotations(Path.Combine(dir, "all.pdf")).Length);
        }

        [Fact]
        public void PngPerPageRendersEachPageAt300Dpi()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 3);
            string output = Path.Combine(dir, "page.png");
            string ini = Path.Combine(dir, "job.ini");

            // With flag 0 and png, pages 2 and 3 become separate pictures named by appending
            // _1.png and _2.png to the whole output path, extension included.
            Assert.Equal(0, GetPage(pdf, output, "2-3", "png", "2:1", "0", ini).Exit);

            using (Bitmap first = new Bitmap(output + "_1.png"))
            using (Bitmap second = new Bitmap(output + "_2.png"))
            {
                // Page 2 is turned 90 degrees: A4 at 300 dpi (pdftoppm rounds 3508.3 up) lies on its side.
                Assert.Equal(new Size(3509, 2480), first.Size);
                Assert.Equal(new Size(2480, 3509), second.Size);
            }
            // The PNG keys start at file_0, and the list has no blank line after it.
            Assert.Equal("[outputfiles]\r\nfile_0=" + output + "_1.png\r\nfile_1=" + output + "_2.png\r\n", File.ReadAllText(ini));
        }

        [Fact]
        public void JpgOneFileStacksThePagesIntoOneLongPicture()
        {
            string dir = NewFolder();
            // Five pages make a picture higher than 16K pixels, where Debian's ImageMagick policy stops.
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 5);
            string output = Path.Combine(dir, "long.jpg");
            string ini = Path.Combine(dir, "job.ini");

            Assert.Equal(0, GetPage(pdf, output, "1-5", "jpg", "", "1", ini).Exit);

            using (Bitmap picture = new Bitmap(output))
            {
                // The pages are stacked at one page's width: 2480 wide and 5 × 3509 = 17545 pixels
                // high.
                Assert.Equal(new Size(2480, 5 * 3509), picture.Size);
            }
            Assert.Equal(output, Run("ReadData.exe", "outfile", ini).Output);

            // Past 50000 pixels the last picture starts a second part, out_1.png, in the output's format.
            string first = MakeImage(Path.Combine(dir, "a.png"), 10, 30000, Color.Red);
            string second = MakeImage(Path.Combine(dir, "b.png"), 10, 30000, Color.Blue);
            string parts;
            using (SuiteDomain suite = new SuiteDomain())
            {
                parts = suite.Helpers.LongPic(new List<string> { first, second }, Path.Combine(dir, "out.png"));
            }
            // Two pictures of 30000 pixels make 60000, past the limit, so the helper returns two
            // comma-separated part paths.
            Assert.Equal(2, parts.Split(',').Length);
            foreach (string part in new[] { "out.png", "out_1.png" })
            {
                // The first four bytes must be the PNG signature, so each part must actually be
                // PNG data, whatever its name says.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Path.Combine(dir, part)).Take(4));
                using (Bitmap picture = new Bitmap(Path.Combine(dir, part)))
                {
                    Assert.Equal(new Size(10, 30000), picture.Size);
                }
            }
        }

        [Fact]
        public void ToLongPicHelpersRunTheirToolsFromTheSuiteFolder()
        {
            string dir = NewFolder();
            string frames = Path.Combine(dir, "frames");
            Directory.CreateDirectory(frames);
            MakeImage(Path.Combine(frames, "a.png"), 20, 20, Color.Red);
            MakeImage(Path.Combine(frames, "b.png"), 20, 20, Color.Blue);
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 2);
            string ini = Path.Combine(dir, "job.ini");
            File.WriteAllText(ini, "[outputfiles]\r\nfile_0=/a/1.png\r\nfile_1=/a/2.png\r\nfilecount=2\r\n");

            string marked;
            using (SuiteDomain suite = new SuiteDomain())
            {
                // ToGif writes anim_0.gif from the folder's two frames, and AddWater returns the
                // marked PDF's path. Cmd and Start each leave a file whose text shows the command
                // ran.
                suite.Helpers.ToGif(frames, Path.Combine(dir, "anim"));
                marked = suite.Helpers.AddWater(pdf);
                suite.Helpers.Cmd("echo done > '" + Path.Combine(dir, "cmd.txt") + "'");
                suite.Helpers.Start("/bin/sh", "-c", "echo started > '" + Path.Combine(dir, "start.txt") + "'");
            }

            using (Image gif = Image.FromFile(Path.Combine(dir, "anim_0.gif")))
            {
                Assert.Equal(2, gif.GetFrameCount(System.Drawing.Imaging.FrameDimension.Time));
            }
            using (Bitmap page = Render(marked, 2))
            {
                // Page 2 of the marked PDF must hold over 1000 grey pixels, with equal red, green
                // and blue between 100 and 200.
                Assert.True(Count(page, 0, 0, 1, 1, c => c.R == c.G && c.G == c.B && c.R > 100 && c.R < 200) > 1000);
            }
            Assert.Equal("done\n", File.ReadAllText(Path.Combine(dir, "cmd.txt")));
            Assert.Equal("started\n", File.ReadAllText(Path.Combine(dir, "start.txt")));
            // getIniFiles returns the file_ values in order and leaves out the filecount key.
            Assert.Equal(new[] { "/a/1.png", "/a/2.png" }, ToLongPic.getIniFiles(ini));
        }
    }

    /// <summary>
    /// An application domain based in the suite's output folder, where ToLongPic looks for its
    /// tools (magick at ../../STD, PDFwatermark.exe beside it, cmd.exe on the PATH).
    /// </summary>
    public sealed class SuiteDomain : IDisposable
    {
        /// <summary>
        /// Unloading this domain in Dispose also drops the ToLongPic code loaded into it, along
        /// with its static state.
        /// </summary>
        private readonly AppDomain domain;

        public SuiteDomain()
        {
            Directory.CreateDirectory(Path.Combine(Suite.Bin, "TEMP"));
            // These variables are set for the whole process, so processes started later by the
            // helpers inherit them, and Dispose does not restore them.
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
            // Prepending the stubs folder with the Unix ':' separator puts its programs ahead of
            // all others on the PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Suite.Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            domain = AppDomain.CreateDomain("suite", null, new AppDomainSetup { ApplicationBase = Suite.Bin + "/" });
            // The test assembly is loaded by path into the new domain. ToLongPicCalls derives from
            // MarshalByRefObject, so unwrapping gives a proxy, and each call through Helpers runs
            // in that domain.
            Helpers = (ToLongPicCalls)domain.CreateInstanceFromAndUnwrap(typeof(ToLongPicCalls).Assembly.Location, typeof(ToLongPicCalls).FullName);
        }

        public ToLongPicCalls Helpers { get; }

        public void Dispose() { AppDomain.Unload(domain); }
    }

    public class ToLongPicCalls : MarshalByRefObject
    {
        public void ToGif(string folder, string outPath) { ToLongPic.toGifWithFolder(folder, outPath); }

        public string LongPic(List<string> paths, string outPath) { return ToLongPic.toLongPicByPaths(paths, outPath); }

        public string AddWater(string pdf) { return ToLongPic.pdfAddWaterLocalImg(pdf, "", ""); }

        public void Cmd(string command) { ToLongPic.ExecuteCMDMath(command); }

        public void Start(string file, params string[] args) { ToLongPic.StartProcess(file, args); }
    }
}
