using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using PDFwatermarkMethod;

namespace PubOperate
{
    /// <summary>
    /// 功能：PDF操作相关。Methods return 0 on success and -1 on failure; text is drawn with
    /// System.Drawing into a transparent bitmap and stamped onto the page, as PdfWatermark2 does.
    /// </summary>
    public class OperPdf
    {
        /// <summary>Drawing scale: pixels a point.</summary>
        private const int Scale = 4;
        private const double PageWidth = 595, PageHeight = 842, Margin = 72;

        public OperPdf()
        {
        }

        /// <summary>
        /// 在PDF末尾新页追加文本文件内容：the text file's lines go onto new A4 pages at the end of
        /// the PDF, a further page when one is full; a missing PDF is created. fontSize and
        /// lineSpacing (points from one line to the next) 0 mean 12.
        /// </summary>
        public int NewPageAddTxt(string pdfFile, string txtFile, int fontSize, int lineSpacing)
        {
            if (!File.Exists(txtFile))
            {
                Console.WriteLine("未发现文件：" + txtFile);
                return -1;
            }
            try
            {
                fontSize = fontSize == 0 ? 12 : fontSize;
                lineSpacing = lineSpacing == 0 ? 12 : lineSpacing;
                Document doc = File.Exists(pdfFile) ? new Document(pdfFile) : new Document();
                Font font = PixelFont(TextHandle2.CreateTextFont("", fontSize).FontFamily, fontSize);
                List<string> lines = new List<string>();
                using (StreamReader sr = new StreamReader(txtFile, System.Text.Encoding.Default))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        lines.AddRange(Wrap(line, font, PageWidth - 2 * Margin));
                    }
                }
                int linesPerPage = (int)((PageHeight - 2 * Margin) / lineSpacing);
                int pageCount = Math.Max(1, (lines.Count + linesPerPage - 1) / linesPerPage);
                for (int i = 0; i < pageCount; i++)
                {
                    using (Bitmap bmp = NewBitmap(PageWidth, PageHeight))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.TextRenderingHint = TextRenderingHint.AntiAlias;
                            int row = 0;
                            foreach (string line in lines.Skip(i * linesPerPage).Take(linesPerPage))
                            {
                                g.DrawString(line, font, Brushes.Black, (float)(Margin * Scale), (float)((Margin + row * lineSpacing) * Scale), StringFormat.GenericTypographic);
                                row++;
                            }
                        }
                        Stamp(doc.Pages.Add(), bmp, 0, 0, PageWidth, PageHeight);
                    }
                    Progress.WriteProgress(i + 1, pageCount);
                }
                doc.Save(pdfFile);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// 替换PDF文字：covers each place where source stands with replaceContent on white, in the
        /// font of fontFile (the default font when empty). replaceAnyBlank "1" ignores blanks when
        /// matching; all false replaces the first place only. -1 when source is empty or found
        /// nowhere.
        /// </summary>
        public int replaceTxt(string sourceFile, string outputFile, string fontFile, string replaceContent, string source, string replaceAnyBlank, bool all)
        {
            if (string.IsNullOrEmpty(source))
            {
                return -1;
            }
            try
            {
                Document doc = new Document(sourceFile);
                PrivateFontCollection privateFonts = new PrivateFontCollection();
                if (!string.IsNullOrEmpty(fontFile))
                {
                    privateFonts.AddFontFile(fontFile);
                }
                string pattern = replaceAnyBlank == "1"
                    ? string.Join(@"\s*", source.Where(c => !char.IsWhiteSpace(c)).Select(c => Regex.Escape(c.ToString())))
                    : Regex.Escape(source);
                int found = 0;
                int pageCount = doc.Pages.Count;
                for (int index = 1; index <= pageCount && (all || found == 0); index++)
                {
                    TextFragmentAbsorber absorber = new TextFragmentAbsorber(pattern, new TextSearchOptions(true));
                    doc.Pages[index].Accept(absorber);
                    foreach (TextFragment fragment in absorber.TextFragments)
                    {
                        Aspose.Pdf.Rectangle rect = fragment.Rectangle;
                        float size = (float)(rect.Height * 0.8);
                        // libgdiplus draws a private font's glyphs as boxes, so the file's family is
                        // taken by its name from the installed fonts (Arial when it is not there).
                        Font font = PixelFont(TextHandle2.CreateTextFont(privateFonts.Families.Length > 0 ? privateFonts.Families[0].Name : "", 12).FontFamily, size);
                        double width = Math.Max(rect.Width, TextHandle2.MeasureText(replaceContent, font, PointF.Empty, StringFormat.GenericTypographic).Width / Scale);
                        using (Bitmap bmp = NewBitmap(width, rect.Height))
                        {
                            using (Graphics g = Graphics.FromImage(bmp))
                            {
                                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                                g.Clear(Color.White);
                                g.DrawString(replaceContent, font, Brushes.Black, 0, 0, StringFormat.GenericTypographic);
                            }
                            Stamp(doc.Pages[index], bmp, rect.LLX, rect.LLY, width, rect.Height);
                        }
                        found++;
                        if (!all)
                        {
                            break;
                        }
                    }
                    Progress.WriteProgress(index, pageCount);
                }
                if (found == 0)
                {
                    return -1;
                }
                doc.Save(outputFile);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// PDF解密：opens the PDF with its password and saves it without encryption, or encrypted
        /// with newPassword when that is given.
        /// </summary>
        public int Decode(string sourceFile, string outputFile, string password, string newPassword)
        {
            try
            {
                Document doc = new Document(sourceFile, password);
                doc.Decrypt();
                if (!string.IsNullOrEmpty(newPassword))
                {
                    doc.Encrypt(newPassword, newPassword, Permissions.PrintDocument | Permissions.ModifyContent | Permissions.ExtractContent, CryptoAlgorithm.AESx128);
                }
                doc.Save(outputFile);
                Progress.WriteProgress(1, 1);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// PDF添加文字水印：PdfWatermark2's text watermark over every page. An empty text is success
        /// and writes nothing.
        /// </summary>
        public int AddWater(string sourceFile, string outputFile, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            try
            {
                Document doc = new Document(sourceFile);
                int nRet = PdfWatermark2.WaterMark(doc, 1, text, outputFile, Path.GetTempPath());
                Progress.WriteProgress(1, 1);
                return nRet;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
        }

        /// <summary>Splits a line into pieces that fit the width in points.</summary>
        private static IEnumerable<string> Wrap(string line, Font font, double width)
        {
            do
            {
                int n = line.Length;
                while (n > 1 && TextHandle2.MeasureText(line.Substring(0, n), font, PointF.Empty, StringFormat.GenericTypographic).Width / Scale > width)
                {
                    n--;
                }
                yield return line.Substring(0, n);
                line = line.Substring(n);
            }
            while (line.Length > 0);
        }

        /// <summary>A transparent bitmap for width x height points, Scale pixels a point.</summary>
        private static Bitmap NewBitmap(double width, double height)
        {
            return new Bitmap((int)Math.Ceiling(width * Scale), (int)Math.Ceiling(height * Scale));
        }

        /// <summary>The font at a size in points, counted in the bitmaps' pixels.</summary>
        private static Font PixelFont(FontFamily family, double points)
        {
            return new Font(family, (float)(points * Scale), GraphicsUnit.Pixel);
        }

        private static void Stamp(Page page, Bitmap bmp, double x, double y, double width, double height)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bmp.Save(stream, ImageFormat.Png);
                ImageStamp stamp = new ImageStamp(stream);
                stamp.Background = false;
                stamp.XIndent = x;
                stamp.YIndent = y;
                stamp.Width = width;
                stamp.Height = height;
                page.AddStamp(stamp);
            }
        }
    }
}
