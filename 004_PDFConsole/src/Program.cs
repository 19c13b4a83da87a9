/*
 * Opens a PDF, stamps an image watermark artifact onto at most its first three pages, and saves
 * the result to a new path, returning 0 on success and -1 on any exception. Main calls License
 * first, so licensing is attempted before any Document is created. Built-in defaults are replaced
 * only when four arguments are given, and the finally block releases the document whether or not
 * saving succeeded.
 */
using System;
using System.IO;

using Aspose.Pdf;

namespace PDFConsole
{
    public class Program
    {
        public static int Main(string[] args)
        {
            License();
            Document doc = null;
            try
            {
                String file = @"D:\download\ocpc接口使用说明（pc端）V1.1.1.pdf";
                String password = "";
                String imgpath = @"D:\project\pdf-help\pdf_helper\SDK\pic_shuiyin.png";
                String savepath = @"C:\Users\user\Desktop\ocpc接口使用说明（pc端）222.pdf";
                // Arguments are read only when at least four are given; with fewer, every default
                // stays, and a null element falls back to its own default.
                if (args.Length >= 4)
                {
                    file = args[0]!= null? args[0]: @"D:\download\ocpc接口使用说明（pc端）V1.1.1.pdf";
                    password = args[1] != null ? args[1] : "";
                    imgpath = args[2] != null ? args[2] : @"D:\project\pdf-help\master\pdf_helper\SDK\pic_shuiyin.png";
                    savepath = args[3] != null ? args[3] : @"C:\Users\user\Desktop\ocpc接口使用说明（pc端）222.pdf";
                }
                doc = new Document(file, password);
                WatermarkArtifact watermarkArtifact = new WatermarkArtifact();
                // This single artifact instance is added to every watermarked page, placed at
                // offset (-80, -70).
                watermarkArtifact.Position = new Aspose.Pdf.Point(-80, -70);
                // With an empty image path no page is watermarked, but the document is still saved
                // to savepath.
                if (!string.IsNullOrEmpty(imgpath))
                {
                    watermarkArtifact.SetImage(imgpath);
                    int docpagecount = doc.Pages.Count;
                    // The page count is capped at three, so a 10-page file gets pages 1–3 and a
                    // 2-page file gets both; the loop starts at 1 because pages are indexed from
                    // 1.
                    int pagecount = docpagecount > 3 ? 3 : docpagecount;
                    Console.WriteLine(docpagecount + "--pageCount---");
                    for (int i = 1; i <= pagecount; i++)
                    {
                        doc.Pages[i].Artifacts.Add(watermarkArtifact);
                    }
                }
                doc.Save(savepath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("saveeee" + ex + "-----");
                return -1;
            }
            finally
            {
                // doc is still null if the constructor threw, so cleanup runs only for a document
                // that was opened.
                if (doc != null)
                {
                    doc.FreeMemory();
                    doc.Dispose();
                }
            }
            return 0;
        }

        #region 授权
        /// <summary>
        /// 设置Aspose授权文件
        /// </summary>
        public static void License()
        {
            // The same file, resolved beside the executable, is passed to the PDF, Words, Cells
            // and Slides license objects in turn.
            String lic = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "libssh.dll");
            // An exception from any SetLicense call skips the remaining ones and is swallowed, so
            // Main continues either way.
            try
            {
                Aspose.Pdf.License asposeLicense = new Aspose.Pdf.License();
                asposeLicense.SetLicense(lic);

                Aspose.Words.License aspose_license = new Aspose.Words.License();
                aspose_license.SetLicense(@lic);

                Aspose.Cells.License aspose_license_cell = new Aspose.Cells.License();
                aspose_license_cell.SetLicense(@lic);

                Aspose.Slides.License aspose_license_slides = new Aspose.Slides.License();
                aspose_license_slides.SetLicense(@lic);
            }
            catch (Exception ex)
            {
                //nothing to do
            }
        }
        #endregion
    }
}
