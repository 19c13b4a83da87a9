/*
 * Stamps a text or image watermark onto chosen pages of a PDF using Aspose.Pdf, and returns 0 on
 * success or -1 on failure as the process exit code. Main sets the license and reads positional
 * arguments. It then loads the document, through one shared read-write stream when the input and
 * output paths are equal, and hands it to addPdfWaterText or addPdfWaterImage. Both helpers turn
 * the page-range text into 1-based page numbers with GetPage, fall back to every page when that
 * yields nothing, and pass each page to PdfWatermark2. Failure is reported through the static
 * intResult, which both Main and the helpers set to -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aspose.Pdf;
using System.Drawing;
using Common.Define;

namespace PDFwatermarkMethod
{
    public class Program
    {
        /// <summary>
        /// Holds the exit code shared by Main and the helpers. It starts at 0, and each failure
        /// path sets it to -1; nothing sets it back, so a single failure decides the result.
        /// </summary>
        public static int intResult = 0;
        public static int Main(string[] args)
        {
            Document pdfFile = null;
            // Opened only when the input and output paths are the same string, so the load and the
            // later save go through a single handle on that file. The check is an exact string
            // comparison, so two spellings of one file (different case or slashes) take the
            // separate-path route.
            FileStream sharedStream = null;
            try
            {
                License();
                /**
                 *
                 * 0：待加水印PDF路径
                 * 1：加水印的密码
                 * 2：已加水印输出PDF路径
                 * 3：水印页码范围（例如：1,3 或 2-5，空为全部页）
                 * 4：水印类型(或文字水印和图片水印)  1：PDF文字水印  2：PDF图片水印
                 * 
                 * */
                string pdfPath = args.Length >= 1 ? args[0] : @"D:\download\download.pdf";
                string pdfPass = args.Length >= 2 ? args[1] : "";
                string PdfResultPath = args.Length >= 3 ? args[2] : @"C:\Users\demo\Desktop\download.pdf";
                string pageRange = args.Length >= 4 ? args[3] : "";
                string waterType = args.Length >= 5 ? args[4] : "1";

                if (pdfPath == PdfResultPath)
                {
                    // OpenOrCreate creates an empty file when the path does not exist, rather than
                    // failing at this point.
                    sharedStream = new FileStream(pdfPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                // A watermark type other than "1" or "2" skips both branches, saves nothing and
                // exits with -1.
                if (waterType == "1")
                {
                    /*
                     *6：水印文本
                     *7：文字水印字体
                     *8：文字水印字体大小（例如：28）
                     *9：水印文字颜色（例如：#2D81BB）
                     *10：水印位置（‘左上’=1, ‘中上’=2, ‘右上’=3, ‘左中’=4, ‘中间’=5, ‘右中’=6, ‘左下’=7, ‘中下’=8, ‘右下’=9）
                     *11：水印透明度（例如：50）
                     *12：水印旋转角度（例如：10）
                     * */
                    string hidDocWatermarkText = args.Length >= 6 ? args[5] : "全能PDF";
                    string hidDocWatermarkFontFamily = args.Length >= 7 ? args[6] : "宋体";
                    string hidDocWatermarkFontSize = args.Length >= 8 ? args[7] : "200";
                    string hidDocWatermarkColor = args.Length >= 9 ? args[8] : "#000000";
                    string hidDocWatermarkPos = args.Length >= 10 ? args[9] : "10";
                    string hidDocWatermarkAlpha = args.Length >= 11 ? args[10] : "50";
                    string hidDocWatermarkRotate = args.Length >= 12 ? args[11] : "45";

                    if (sharedStream != null)
                    {
                        pdfFile = new Document(sharedStream, pdfPass);
                    }
                    else
                    {
                        pdfFile = new Document(pdfPath, pdfPass);
                    }
                    // The fourth argument is the page range, read as a list like "1,3" or "2-5";
                    // empty means every page.
                    addPdfWaterText(pdfFile, pageRange, hidDocWatermarkText, hidDocWatermarkFontFamily, hidDocWatermarkFontSize, hidDocWatermarkColor, hidDocWatermarkPos, hidDocWatermarkAlpha, hidDocWatermarkRotate);
                    // A document loaded from the shared stream is saved back into that stream
                    // before it is closed; any other is saved to the output path.
                    if (sharedStream != null)
                    {
                        pdfFile.Save();
                        // Closing here and again in finally does no harm, because FileStream.Close
                        // and Dispose may be called more than once.
                        sharedStream.Close();
                        sharedStream.Dispose();
                    }
                    else
                        pdfFile.Save(PdfResultPath);
                }
                else if (waterType == "2")
                {
                    /*
                     *6：水印图片片路径，若未指定则使用默认图片
                     *7：水印位置（‘左上’=1, ‘中上’=2, ‘右上’=3, ‘左中’=4, ‘中间’=5, ‘右中’=6, ‘左下’=7, ‘中下’=8, ‘右下’=9）
                     *8：水印不透明度 0~100(0：透明  100：不透明)
                     *9：水印旋转角度  0~360
                     *10：水印比例缩放 1~100(1：最小   100：最大)
                     *11：图片是否铺满 1：铺满
                    */
                    string hidDocWatermarkFilePath = args.Length >= 6 ? args[5] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDF水印.png");
                    // Image arguments sit one place earlier than the text ones: position is the
                    // seventh argument here but the tenth for text.
                    string hidDocWatermarkPos = args.Length >= 7 ? args[6] : "5";
                    string hidDocWatermarkAlpha = args.Length >= 8 ? args[7] : "80";
                    string hidDocWatermarkRotate = args.Length >= 9 ? args[8] : "0";
                    string hidDocWatermarkScale = args.Length >= 10 ? args[9] : "80";
                    // Only the exact string "1" selects fill mode. Any other value, including an
                    // empty string, scales the image by the scale argument instead.
                    string isHiddenDocWatermarkFix = args.Length >= 11 ? args[10] : "1";
                    if (sharedStream != null)
                    {
                        pdfFile = new Document(sharedStream, pdfPass);
                    }
                    else
                    {
                        pdfFile = new Document(pdfPath, pdfPass);
                    }
                    addPdfWaterImage(pdfFile, pageRange, hidDocWatermarkFilePath, hidDocWatermarkPos, hidDocWatermarkAlpha, hidDocWatermarkRotate, hidDocWatermarkScale, isHiddenDocWatermarkFix);
                    if (sharedStream != null)
                    {
                        pdfFile.Save();
                        sharedStream.Close();
                        sharedStream.Dispose();
                    }
                    else
                        pdfFile.Save(PdfResultPath);
                }
                else
                {
                    Program.intResult = -1;
                }

            }
            catch (Exception err)
            {
                if(sharedStream != null)
                {
                    sharedStream.Close();
                    sharedStream.Dispose();
                }
                // Any exception from loading, marking or saving ends here, such as a wrong
                // password or a non-numeric scale reaching int.Parse. The exception text goes to
                // standard output and the exit code becomes -1.
                Console.WriteLine("saveeee" + err + "-----");
                Program.intResult = -1;
            }
            finally
            {
                // FreeMemory and then Dispose release the document whether or not an error
                // occurred. pdfFile is still null if the failure came before loading.
                if (pdfFile != null)
                {
                    pdfFile.FreeMemory();
                    pdfFile.Dispose();
                }
                if (sharedStream != null)
                {
                    sharedStream.Close();
                    sharedStream.Dispose();
                }
            }

            return Program.intResult;
        }

        /**
         * method:图片水印
         * @param Document pdfFile:pdf文档
         * @param string pageRange:水印页数   1,3,5,7:指定页数   1-2:1到2页
         * @param int pos:水印位置 ‘左上’=1, ‘中上’=2, ‘右上’=3, ‘左中’=4, ‘中间’=5, ‘右中’=6, ‘左下’=7, ‘中下’=8, ‘右下’=9
         * @param int alpha:水印不透明度 0~100(0：透明  100：不透明)
         * @param int rotate:水印旋转角度  0~360
         * @param int scale:水印比例缩放 1~100(1：最小   100：最大)
         * @param int isFix:图片是否铺满 1：是
         * */
        public static void addPdfWaterImage(Document pdfFile, string pageRange, string imgPath, string position, string opacity, string rotate, string scale, string isFix)
        {
            // A document with no pages sets the -1 result and returns without marking anything;
            // Main still goes on to save it.
            int nWaterMarkPageCount = pdfFile.Pages.Count;
            if (nWaterMarkPageCount == 0)
            {
                Program.intResult = -1;
                return;
            }

            // 指定添加水印的具体页码
            if (string.IsNullOrEmpty(pageRange))
            {
                // An empty range becomes "1-N", for example "1-12" for a 12-page file, so GetPage
                // selects every page.
                pageRange = "1-" + nWaterMarkPageCount;
            }
            // Semicolons are accepted as separators by rewriting them to commas, so "1;3" and
            // "1,3" select the same pages.
            List<int> lstMarkPage = Program.GetPage(pageRange.Replace(";", ","), nWaterMarkPageCount);
            // GetPage returns null for text it cannot split. It returns an empty list when every
            // number is out of range, for example "20" on a 5-page file. Both cases fall back to
            // marking all pages.
            if (lstMarkPage == null || lstMarkPage.Count < 1)
            {
                lstMarkPage = new List<int>();
                for (int i = 1; i <= nWaterMarkPageCount; i++)
                {
                    lstMarkPage.Add(i);//默认所有页面都加水印
                }
            }

            Bitmap bitmap = null;
            // The source image stays open for the whole method because both modes redraw from it.
            // GDI+ keeps the file locked until nativeBmp is disposed at the end.
            Bitmap nativeBmp = new Bitmap(imgPath);
            int nativeWidth = nativeBmp.Width;
            int nativeHeight = nativeBmp.Height;

            // 非铺满时
            if (isFix != "1")
            {
                // This second load serves only for its width and height, which match nativeBmp;
                // the pixels drawn below come from nativeBmp.
                bitmap = new Bitmap(imgPath);

                // Scale is a percentage of the image's own size: scale 80 on a 400x200 image gives
                // a 320x160 bitmap. A non-numeric scale throws here. A value that truncates a side
                // to 0, such as scale 0, makes the Bitmap constructor throw. Both end in Main's
                // catch.
                float scaleFactor = int.Parse(scale) / 100f;

                // 创建一个新图像，调整大小
                Bitmap resizedImg = new Bitmap((int)(bitmap.Width * scaleFactor), (int)(bitmap.Height * scaleFactor));
                using (Graphics graphics = Graphics.FromImage(resizedImg))
                {
                    // 将原始水印图片绘制到新的 Bitmap 上
                    graphics.DrawImage(nativeBmp, 0, 0, resizedImg.Width, resizedImg.Height);
                }

                bitmap.Dispose();
                // This one resized bitmap is passed to every page in the loop below.
                bitmap = resizedImg;
            }
            for (int i = 0; i < lstMarkPage.Count; i++)
            {
                int page = lstMarkPage[i];
                Aspose.Pdf.Page pdfPage = pdfFile.Pages[page];
                // 铺满
                if (isFix == "1")
                {
                    // 获取 PDF 页面的尺寸
                    double pageWidth = pdfPage.BleedBox.Width > 0 ? pdfPage.BleedBox.Width : nativeWidth;
                    double pageHeight = pdfPage.BleedBox.Height > 0 ? pdfPage.BleedBox.Height : nativeHeight;

                    // 计算水印的缩放因子，使其能够塞满 PDF 页面
                    double scaleFactor = 1;
                    if (nativeWidth > pageWidth)
                    {
                        scaleFactor = pageWidth / nativeWidth;
                    }
                    else if (nativeHeight > pageHeight)
                    {
                        scaleFactor = pageHeight / nativeHeight;
                    }
                    else
                    {
                        scaleFactor = pageWidth / nativeWidth;
                    }

                    // 计算缩放后的宽度和高度
                    int scaledWidth = (int)Math.Ceiling(nativeWidth * scaleFactor * (int.Parse(scale) / 100f));
                    int scaledHeight = (int)Math.Ceiling(nativeHeight * scaleFactor * (int.Parse(scale) / 100f));

                    // 创建一个新图像，调整大小
                    Bitmap resizedImg = new Bitmap(scaledWidth, scaledHeight);
                    using (Graphics graphics = Graphics.FromImage(resizedImg))
                    {
                        // 将原始水印图片绘制到新的 Bitmap 上
                        graphics.DrawImage(nativeBmp, 0, 0, scaledWidth, scaledHeight);
                    }

                    bitmap = resizedImg;
                    PdfWatermark2.PdfPageAddWatermarkByImg(pdfPage, bitmap, position, opacity, rotate, scale, isFix);
                    bitmap?.Dispose();
                }
                // 不铺满
                else
                {
                    // Non-fill mode passes the single bitmap sized before the loop to every page.
                    PdfWatermark2.PdfPageAddWatermarkByImg(pdfPage, bitmap, position, opacity, rotate, scale, isFix);
                }
            }
            // The resized bitmap of the non-filled case and the source image, which holds the
            // file, are released once every page is marked.
            bitmap?.Dispose();
            nativeBmp.Dispose();

        }

        /**
         * method:文字水印
         * @param Document pdfFile:pdf文档
         * @param string pageRange:水印页数   1,3,5,7:指定页数   1-2:1到2页
         * @param string text:水印文本
         * @param string fontFamily:文字水印字体
         * @param string fontSize:文字水印字体大小
         * @param string fontColor:文字水印字体颜色
         * @param int pos:水印位置 ‘左上’=1, ‘中上’=2, ‘右上’=3, ‘左中’=4, ‘中间’=5, ‘右中’=6, ‘左下’=7, ‘中下’=8, ‘右下’=9
         * @param int alpha:水印不透明度 0~100(0：透明  100：不透明)
         * @param int rotate:水印旋转角度  0~360
         * */
        public static void addPdfWaterText(Document pdfFile, string pageRange, string text, string fontFamily, string fontSize, string fontColor, string position, string opacity, string rotate)
        {
            // Page selection follows the same rules as addPdfWaterImage: zero pages sets -1 and
            // returns, and an empty or unusable range means all pages.
            int nWaterMarkPageCount = pdfFile.Pages.Count;
            if (nWaterMarkPageCount == 0)
            {
                Program.intResult = -1;
                return;
            }

            // 指定添加水印的具体页码
            if (string.IsNullOrEmpty(pageRange))
            {
                pageRange = "1-" + nWaterMarkPageCount;
            }
            List<int> lstMarkPage = Program.GetPage(pageRange.Replace(";", ","), nWaterMarkPageCount);
            if (lstMarkPage == null || lstMarkPage.Count < 1)
            {
                lstMarkPage = new List<int>();
                for (int i = 1; i <= nWaterMarkPageCount; i++)
                {
                    lstMarkPage.Add(i);//默认所有页面都加水印
                }
            }

            for (int i = 0; i < lstMarkPage.Count; i++)
            {
                int page = lstMarkPage[i];
                // Pages is indexed with the 1-based numbers from GetPage. The fixed "0" fills the
                // argument between rotation and font family. Font size and colour stay as strings
                // for PdfWatermark2 to read.
                PdfWatermark2.PdfPageAddWatermarkByText(pdfFile.Pages[page], text, position, opacity, rotate, "0", fontFamily, fontSize, fontColor);

            }

        }

        /**
         * method:获取页面范围
         * @param string pageSet 页面范围字符串
         * @param int count pdf总页数
         * */
        public static List<int> GetPage(string pageSet, int count)
        {
            // Turns text such as "1,3,5-7" into distinct page numbers in input order, keeping only
            // numbers from 1 to count; a count of -1 removes the upper limit. Null or empty input
            // returns null.
            if (string.IsNullOrEmpty(pageSet))
            {
                return null;
            }

            List<int> result = new List<int>();

            try
            {
                // Only commas separate tokens here; the callers convert semicolons beforehand.
                string[] arrSet = pageSet.Split(',');

                for (int index = 0; index < arrSet.Length; index++)
                {
                    int num = 0;
                    // A token without a dash that parses as an integer is a single page, with
                    // surrounding spaces trimmed. Numbers below 1, above count or already present
                    // are dropped, so "3,3,9" on a 5-page file yields [3].
                    if (!arrSet[index].Contains("-") && int.TryParse(arrSet[index].Trim(), out num))
                    {
                        if (num > 0 && (count == -1 || num <= count) && !result.Contains(num))
                        {
                            result.Add(num);
                        }
                    }
                    else
                    {
                        int begin = 0;
                        int end = 0;
                        // 1、1-3；1、1--3；1、-1--3；1、-1-3；
                        string[] temp = arrSet[index].Split('-');
                        // A side that does not parse stays 0, so "-3" spans 0 to 3 and adds 1, 2
                        // and 3. Pieces after a second dash are ignored, so "1-2-3" adds 1 and 2.
                        int.TryParse(temp[0], out begin);
                        int.TryParse(temp[1], out end);
                        // Reversed ranges are swapped, so "5-2" adds 2, 3, 4 and 5.
                        if (begin >= end)
                        {
                            var cache = begin;
                            begin = end;
                            end = cache;
                        }
                        for (int j = begin; j <= end; j++)
                        {
                            // Values below 1 are skipped, including the 0 from an empty side.
                            // Values above count are skipped too, unless count is -1.
                            if (j > 0)
                            {
                                if (j <= count || count == -1)
                                {
                                    if (!result.Contains(j))
                                    {
                                        result.Add(j);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            // The list keeps input order rather than being sorted: "5,1-2" gives [5, 1, 2].
            return result;
        }


        public static void License()
        {
            // The license is read from a file named libssh.dll in the application's base
            // directory.
            string licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libssh.dll");

            // 设置许可
            try
            {
                // Any exception from creating or setting the license is swallowed, so watermarking
                // still runs when the license cannot be set.
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                license.SetLicense(licensePath);
            }
            catch (Exception)
            {
            }
        }
    }
}
