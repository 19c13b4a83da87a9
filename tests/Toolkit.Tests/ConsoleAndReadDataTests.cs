/*
 * Runs the PDFConsole and ReadData programs through Suite's Run helper and checks the exit code
 * and printed text it returns. For PDFConsole it also renders each output page and counts the
 * mark's pixels on it.
 */
using System.Drawing;
using System.IO;
using Xunit;
using static Toolkit.Tests.Suite;

namespace Toolkit.Tests
{
    public class ConsoleAndReadDataTests
    {
        /// <summary>
        /// Accepts the mark's fill of 255,136,0 with some margin: red above 240, green within 20 of
        /// 136, and blue below 20.
        /// </summary>
        private static bool IsOrange(Color c) { return c.R > 240 && c.G > 116 && c.G < 156 && c.B < 20; }

        [Fact]
        public void PdfConsoleMarksTheFirstThreePagesOnly()
        {
            string dir = NewFolder();
            string pdf = MakePdf(Path.Combine(dir, "in.pdf"), 5);
            string image = MakeImage(Path.Combine(dir, "mark.png"), 200, 100, Color.FromArgb(255, 136, 0));
            string output = Path.Combine(dir, "out.pdf");

            var run = Run("PDFConsole.exe", pdf, "", image, output);

            Assert.Equal(0, run.Exit);
            Assert.Contains("5--pageCount---", run.Output);
            for (int page = 1; page <= 5; page++)
            {
                using (Bitmap bmp = Render(output, page))
                {
                    // Placed at -80, -70: the top right 120 x 30 points show in the bottom left corner.
                    int orange = Count(bmp, 0, 0, 1, 1, IsOrange);
                    // With a five-page input only pages 1 to 3 carry the mark, and the range of
                    // 700 to 1000 allows some spread in the rendered count.
                    if (page <= 3)
                        Assert.InRange(orange, 700, 1000);
                    else
                        Assert.Equal(0, orange);
                }
            }
            // An input file that does not exist gives exit code 255.
            Assert.Equal(255, Run("PDFConsole.exe", Path.Combine(dir, "none.pdf"), "", image, output).Exit);
        }

        [Fact]
        public void ReadDataReportsStatusAndFirstOutputFile()
        {
            string dir = NewFolder();
            string progress = Path.Combine(dir, "progress.ini");
            string error = Path.Combine(dir, "error.ini");
            string empty = Path.Combine(dir, "empty.ini");
            File.WriteAllText(progress, "[outputfiles]\r\nfile_0=/tmp/out_1.pdf\r\nfile_1=/tmp/out_2.pdf\r\n[progress]\r\nprogress=40\r\n");
            File.WriteAllText(error, "[progress]\r\nprogress=10\r\n[error]\r\nmessage=bad password\r\n");
            File.WriteAllText(empty, "[outputfiles]\r\nfilecount=0\r\n");

            // status prints a flag and a value split by a bar. An [error] section gives 0 with its
            // message, otherwise the flag is 1 with the progress value, and a missing file gives 1
            // with nothing after the bar.
            Assert.Equal("1|40", Run("ReadData.exe", "status", progress).Output);
            Assert.Equal("0|bad password", Run("ReadData.exe", "status", error).Output);
            // outfile prints the file_0 entry, or empty when there is none, as here where only
            // filecount is set.
            Assert.Equal("/tmp/out_1.pdf", Run("ReadData.exe", "outfile", progress).Output);
            Assert.Equal("empty", Run("ReadData.exe", "outfile", empty).Output);
            Assert.Equal("1|", Run("ReadData.exe", "status", Path.Combine(dir, "missing.ini")).Output);
        }
    }
}
