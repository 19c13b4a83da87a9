/*
 * Shared helpers for the test classes, which import them with using static. Some start external
 * processes: the built converters under mono through Run and GetPage, and poppler's pdftoppm and
 * pdftotext to read PDFs back as pixels or text. Others build inputs inside the per-test folders
 * from NewFolder: text PDFs written byte by byte, password-locked copies made through PdfSharp,
 * and solid-colour PNGs. Render, Count, Rotations and Reddish then let the tests judge outputs by
 * pixel regions and page rotations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace Toolkit.Tests
{
    /// <summary>Runs the built programs as the README starts them, and looks at their output.</summary>
    public static class Suite
    {
        /// <summary>
        /// Worked out once, when the class is first used, by walking up from the test assembly's
        /// folder.
        /// </summary>
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin", "SDK", "asposeConverter");

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Stops at the first folder, going upwards, that holds PDFToolkit.slnx. Bin is then
            // built relative to it.
            while (!File.Exists(Path.Combine(dir, "PDFToolkit.slnx")))
            {
                // The trailing '/' is trimmed first because GetDirectoryName of "a/b/" returns
                // "a/b" instead of its parent.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        public static string NewFolder()
        {
            // A new GUID under the system temp folder gives each test its own folder, so tests
            // running in parallel don't share files.
            string dir = Path.Combine(Path.GetTempPath(), "toolkit-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>mono bin/SDK/asposeConverter/NAME.exe args, with MONO_IOMAP=all.</summary>
        public static (int Exit, string Output) Run(string exe, params string[] args)
        {
            // Every argument is wrapped in double quotes, so an empty string still reaches the
            // program as its own positional argument. GetPage relies on this for the password and
            // rotate slots.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Makes Mono match paths without regard to case and accept backslash separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                // Standard output and standard error come back as one string, output first.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>PDFGetPage.exe with no password and a tmp folder beside the input.</summary>
        public static (int Exit, string Output) GetPage(string pdf, string output, string range, string format, string rotate, string isOneFile, string ini)
        {
            // Arguments go in PDFGetPage's positional order: input, an empty password, output,
            // range, format, rotate, a tmp folder beside the input, the one-file flag and the ini
            // path.
            return Run("PDFGetPage.exe", pdf, "", output, range, format, rotate, Path.Combine(Path.GetDirectoryName(pdf), "tmp"), isOneFile, ini);
        }

        /// <summary>
        /// Writes an A4 PDF of pageCount pages, each with the line "Page N text" in Helvetica,
        /// page i turned by rotations[i] degrees where given.
        /// </summary>
        public static string MakePdf(string path, int pageCount, params int[] rotations)
        {
            // Object numbers are list positions plus one: 1 is the catalog, 2 the page tree and 3
            // the shared font. Page i (from 0) is object 4 + 2i and its content stream 5 + 2i, so
            // for 3 pages the Kids are 4, 6 and 8.
            List<string> objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pageCount).Select(i => (4 + 2 * i) + " 0 R")) + "] /Count " + pageCount + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            for (int i = 0; i < pageCount; i++)
            {
                string content = "BT /F1 36 Tf 72 700 Td (Page " + (i + 1) + " text) Tj ET";
                // Pages past the end of rotations get /Rotate 0. The media box is A4 in points,
                // 595 x 842.
                objects.Add("<< /Type /Page /Parent 2 0 R /Rotate " + (i < rotations.Length ? rotations[i] : 0) + " /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                // /Length counts characters, which equals bytes because the content is ASCII.
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Each object's offset is taken before it is written. With ASCII-only text, the
                // builder's length equals the byte position in the saved file.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // The table starts with the free entry for object 0. Each object then gets a 20-byte
            // line: a 10-digit offset, a space, a 5-digit generation, " n" and a space before the
            // newline.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            // startxref gives the byte offset of the xref keyword, and /Size counts object 0 as
            // well.
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        /// <summary>dir/locked.pdf: pageCount pages, user password "secret", owner password "owner".</summary>
        public static string MakeLockedPdf(string dir, int pageCount)
        {
            string locked = Path.Combine(dir, "locked.pdf");
            // The plain pages are written to in.pdf first and then saved encrypted as locked.pdf.
            // in.pdf stays in the folder.
            using (PdfSharp.Pdf.PdfDocument doc = PdfSharp.Pdf.IO.PdfReader.Open(MakePdf(Path.Combine(dir, "in.pdf"), pageCount), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                doc.SecuritySettings.UserPassword = "secret";
                doc.SecuritySettings.OwnerPassword = "owner";
                doc.Save(locked);
            }
            return locked;
        }

        public static string MakeImage(string path, int width, int height, Color color)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        /// <summary>Renders one page with poppler's pdftoppm at 36 dpi (half a pixel a point).</summary>
        public static Bitmap Render(string pdf, int page)
        {
            string prefix = Path.Combine(Path.GetDirectoryName(pdf), Guid.NewGuid().ToString("N"));
            // -singlefile makes pdftoppm write prefix.png with no page suffix, and -f and -l pick
            // the one page. If the render fails, loading the PNG below throws.
            using (Process process = Process.Start(new ProcessStartInfo("pdftoppm", "-r 36 -png -singlefile -f " + page + " -l " + page + " \"" + pdf + "\" \"" + prefix + "\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            using (Bitmap file = new Bitmap(prefix + ".png"))
            {
                // Copying into a new Bitmap lets the using block release the PNG file, which a
                // Bitmap loaded from a file keeps open.
                return new Bitmap(file);
            }
        }

        /// <summary>
        /// Counts the pixels that match within a part of the page given in fractions of its width
        /// and height from the top-left corner.
        /// </summary>
        public static int Count(Bitmap page, double left, double top, double right, double bottom, Func<Color, bool> match)
        {
            int n = 0;
            // Fractions become pixels by truncation, with right and bottom exclusive. On a bitmap
            // 300 wide, 0 to 0.5 covers columns 0 to 149, and 0 to 1 covers them all.
            for (int x = (int)(left * page.Width); x < (int)(right * page.Width); x++)
            {
                for (int y = (int)(top * page.Height); y < (int)(bottom * page.Height); y++)
                {
                    if (match(page.GetPixel(x, y)))
                    {
                        n++;
                    }
                }
            }
            return n;
        }

        /// <summary>The text of a PDF as poppler's pdftotext reads it, pages split by form feeds.</summary>
        public static string PdfText(string pdf)
        {
            // "-" as the output file sends the UTF-8 text to standard output.
            using (Process process = Process.Start(new ProcessStartInfo("pdftotext", "-enc UTF-8 \"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        public static int[] Rotations(string pdf)
        {
            // Import mode only reads. It throws on a file PdfSharp can't open without a password,
            // which the Decode test relies on.
            using (PdfSharp.Pdf.PdfDocument doc = PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                return doc.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => p.Rotate).ToArray();
            }
        }

        /// <summary>
        /// Matches red that stands more than 60 above both green and blue, with green below 200.
        /// Pure #FF0000 text passes, along with its darker antialiased edges on white such as (255,
        /// 128, 128); black and grey don't.
        /// </summary>
        public static bool Reddish(Color c) { return c.R > 150 && c.G < 200 && c.R - c.G > 60 && c.R - c.B > 60; }
    }
}
