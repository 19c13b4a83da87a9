/*
 * Turns a Word, PowerPoint or PDF file into long images by first writing a temporary PDF under the
 * TEMP folder beside the application, then handing it to external executables. The same class
 * stacks image files into long-image segments and batches a folder's images into GIFs through
 * ImageMagick. Every external tool runs through StartProcess or RunProcess, which quote the
 * arguments and block until the tool exits. A tool that cannot start raises
 * InvalidOperationException, and toLongPic turns that into -1.
 */
using Aspose.Cells;
using Aspose.Pdf;
using Aspose.Slides;
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Lists;
using PubMethod;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace PubOperate
{
    public class ToLongPic
    {
        /// <summary>
        /// Returns 0 when the conversion path completes and -1 when AsPoseFile leaves the ref flag
        /// false or any step throws. For each input type the flow is the same: build a temporary
        /// PDF, optionally watermark it in place, call pdfToLongPicture.exe, then delete the
        /// temporaries.
        /// </summary>
        public static int toLongPic(string inPath, string password, string savePath, string pageRange, string outFormat, string quality, string watermarker, string markerPath)
        {
            int result = 0;
            try
            {
                bool sourcePasswordWrong = false;
                // The constructor sets sourcePasswordWrong through ref, and the branches below run
                // only when it comes back true.
                AsPoseFile apf = new AsPoseFile(inPath, "", password, ref sourcePasswordWrong);
                if (sourcePasswordWrong)
                {
                    if (apf.wordFile != null)
                    {
                        string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                        string tempPdf = Path.Combine(tempDir, Guid.NewGuid() + ".pdf");
                        string saveIni = Path.Combine(tempDir, "nouseIni");
                        // The Word conversion receives pageRange. The PDF branch instead picks its
                        // pages itself further down.
                        new ToPdf().WORDtoPDF("file2pdf", apf.wordFile, tempPdf, saveIni, pageRange, tempDir, "pdf", password, 0, 100, 0, null, "0");
                        //读取路径
                        string runFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfToLongPicture.exe");
                        if (watermarker == "1")
                        {
                            string watermarkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFwatermark.exe");
                            // Input and output are both tempPdf, so the watermark is written over
                            // the same file before the long-picture tool reads it.
                            string[] watermarkArgs = { tempPdf, "", tempPdf, "", "2" };
                            StartProcess(watermarkPath, watermarkArgs);
                        }
                        // The empty strings keep their positional slots because QuoteArg turns
                        // them into "" rather than dropping them.
                        string[] args = { tempPdf, "", savePath, "", outFormat, quality };
                        StartProcess(runFilePath, args);
                        // This runs only after both tools have exited, because RunProcess waits.
                        // If an earlier step throws, the temporary PDF stays on disk.
                        File.Delete(tempPdf);
                        File.Delete(saveIni);
                    }
                    else if (apf.pptFile != null)
                    {
                        string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                        string tempPdf = Path.Combine(tempDir, Guid.NewGuid() + ".pdf");
                        string saveIni = Path.Combine(tempDir, "nouseIni");
                        new ToPdf().PPTtoPDF("file2pdf", apf.pptFile, tempPdf, saveIni, pageRange, tempDir, "pdf", password, 0, 100, 0, null, "0");
                        //读取路径
                        string runFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfToLongPicture.exe");
                        if (watermarker == "1")
                        {
                            string watermarkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFwatermark.exe");
                            string[] watermarkArgs = { tempPdf, "", tempPdf, "", "2" };
                            StartProcess(watermarkPath, watermarkArgs);
                        }
                        string[] args = { tempPdf, "", savePath, "", outFormat, quality };
                        StartProcess(runFilePath, args);
                        File.Delete(tempPdf);
                        File.Delete(saveIni);
                    }
                    else if (apf.pdfFile != null)
                    {
                        string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                        string tempPdf = Path.Combine(tempDir, Guid.NewGuid() + ".pdf");
                        string saveIni = Path.Combine(tempDir, "nouseIni");
                        //按照页码选取
                        List<int> pages = new List<int>();
                        // An empty pageRange takes every page.
                        if (string.IsNullOrEmpty(pageRange))
                        {
                            pageRange = "1-" + apf.pdfFile.Pages.Count;
                        }
                        if (!string.IsNullOrEmpty(pageRange))
                        {
                            // For a 5-page PDF with no range, pageRange becomes "1-5", and GetPage
                            // is given both the range and the page count.
                            pages = Fpagenum.GetPage(pageRange, apf.pdfFile.Pages.Count);
                        }
                        Aspose.Pdf.Document newDoc = new Aspose.Pdf.Document();
                        for (int k = 0; k < pages.Count; k++)
                        {
                            try
                            {
                                // Aspose.Pdf page collections are indexed from 1. A number that
                                // throws is swallowed by the catch, so that page is skipped and
                                // the rest are still copied.
                                Aspose.Pdf.Page page = apf.pdfFile.Pages[pages[k]];
                                if (page == null) continue;
                                newDoc.Pages.Add(page);
                            }
                            catch { }
                        }
                        // The page subset is saved before the source is disposed, since the new
                        // document refers to pages taken from it.
                        newDoc.Save(tempPdf);
                        if (apf.pdfFile != null) apf.pdfFile.Dispose();
                        if (newDoc != null) newDoc.Dispose();
                        //读取路径
                        string runFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pdfToLongPicture.exe");
                        if (watermarker == "1")
                        {
                            string watermarkPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFwatermark.exe");
                            string[] watermarkArgs = { tempPdf, "", tempPdf, "", "2" };
                            StartProcess(watermarkPath, watermarkArgs);
                        }
                        string[] args = { tempPdf, "", savePath, "", outFormat, quality };
                        StartProcess(runFilePath, args);
                        File.Delete(tempPdf);
                        File.Delete(saveIni);
                    }
                }
                else
                {
                    result = -1;
                }
            }
            catch
            {
                // Exceptions from any branch end here, including InvalidOperationException from a
                // tool that cannot start.
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Each argument is quoted on its own and joined with single spaces. For example, ("a b",
        /// "") gives "a b" "".
        /// </summary>
        public static void StartProcess(string runFilePath, params string[] args)
        {
            string argLine = "";
            foreach (var arg in args)
            {
                argLine += QuoteArg(arg) + " ";
            }
            argLine = argLine.Trim();
            RunProcess(runFilePath, argLine);
        }
        private static string QuoteArg(string value)
        {
            // Double quotes are removed because they cannot be kept inside a quoted argument. A
            // null value becomes an empty quoted argument.
            string v = (value ?? "").Replace("\"", "");
            // Trailing backslashes are doubled so that they do not escape the closing quote.
            // C:\dir\ becomes "C:\dir\\", which the Windows argument parser reads back as C:\dir\.
            int trailing = v.Length - v.TrimEnd('\\').Length;
            return "\"" + v + new string('\\', trailing) + "\"";
        }
        private static void RunProcess(string fileName, string arguments)
        {
            try
            {
                // Only a failure to start raises an exception. A tool that starts and then fails
                // returns here normally.
                using (Process p = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden }))
                {
                    if (p != null) p.WaitForExit();
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // A tool that cannot start fails the caller instead of passing for success.
                throw new InvalidOperationException("Cannot start " + fileName, e);
            }
        }
        private static void CopyResult(string source, string dest)
        {
            // A missing source, such as a merge that produced nothing, is silently skipped. An
            // existing destination is overwritten.
            if (!File.Exists(source)) return;
            string dir = Path.GetDirectoryName(dest);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.Copy(source, dest, true);
        }
        public static void ExecuteCMDMath(string command, string folder = "")
        {
            // Starting and then joining the thread means the caller still blocks until cmd.exe
            // exits.
            Thread t = new Thread(new ThreadStart(() =>
            {
                using (Process p = Process.Start(new ProcessStartInfo("cmd.exe", "/S /C " + command) { CreateNoWindow = true, UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden }))
                {
                    p.WaitForExit();
                }
            }));
            t.Start();
            t.Join();
        }
        /// <summary>
        /// The tool writes to a fresh GUID-named PDF in TEMP. The path is returned without checking
        /// that the file exists, and nothing here deletes it.
        /// </summary>
        public static string pdfAddWaterLocalImg(string filePath, string password, string pageRange)
        {
            string temppdf = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP"), Guid.NewGuid() + ".pdf");
            string runFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFwatermark.exe");
            string[] args = { filePath, password, temppdf, pageRange, "2" };
            StartProcess(runFilePath, args);
            return temppdf;
        }
        public static List<string> getIniFiles(string iniPath)
        {
            List<string> result = new List<string>();
            // Only CRLF separates lines. A line whose key contains file_ but has no '=' throws
            // IndexOutOfRangeException.
            string[] lines = File.ReadAllText(iniPath).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                string[] pair = line.Split('=');
                if (pair[0].IndexOf("file_") > -1)
                {
                    // The value is cut at its first '=': file_1=C:\a.png adds C:\a.png.
                    result.Add(pair[1]);
                }
            }
            return result;
        }
        public static void toGifWithFolder(string folder, string outPath, bool delFolder = true)
        {
            string magickPath = getMagickPath();
            //遍历
            DirectoryInfo folderInfo = new DirectoryInfo(folder);
            long len = 0;
            // Each GIF batch is kept under 10 MB of source file size. A single file of that size
            // or larger still closes the current batch and starts a new one on its own; as the
            // first file it starts the first batch.
            int maxCount = 1024 * 1024 * 10;
            int pageNum = 0;
            string convertAll = "";
            // GetFiles gives no guaranteed order, so the frame order follows whatever the file
            // system returns.
            foreach (var file in folderInfo.GetFiles())
            {
                if (len + file.Length < maxCount || convertAll.Length == 0)
                {
                    convertAll += " " + QuoteArg(file.FullName);
                    len += file.Length;
                }
                else
                {
                    convertAll = convertAll.Substring(1);
                    // The -delay of 20 is counted in hundredths of a second, and -loop 0 repeats
                    // forever. With files of 6, 5 and 3 MB, 6+5 reaches the limit, so _0.gif holds
                    // the first file and _1.gif the other two.
                    RunProcess(magickPath, string.Format("convert -delay 20 {0} -loop 0 {1}", convertAll, QuoteArg(outPath + "_" + pageNum + ".gif")));
                    convertAll = " " + QuoteArg(file.FullName);
                    len = file.Length;
                    pageNum++;
                }
            }
            // An empty folder makes no GIF.
            if (convertAll.Length == 0)
            {
                // This returns before the delete below, so an empty folder stays in place even
                // when delFolder is true.
                return;
            }
            // Strips the leading space.
            convertAll = convertAll.Substring(1);
            RunProcess(magickPath, string.Format("convert -delay 20 {0} -loop 0 {1}", convertAll, QuoteArg(outPath + "_" + pageNum + ".gif")));
            if (delFolder)
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// 合并长图分割
        /// </summary>
        public static string toLongPicByPaths(List<string> imgPaths, string outPath)
        {
            // This is the pixel height at or above which the current segment is closed before the
            // next image is added.
            int height = 50000;
            int hSum = 0;
            string sPath = "";
            string result = "";
            int pageNum = 0;
            int itemCount = 0;
            //临时目录
            string tempDir = Path.Combine(pubMethod.getTempDir(), pubMethod.GetTimeStamp());
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            foreach (string pth in imgPaths)
            {
                Bitmap img = new Bitmap(pth);
                // Heights of 30000, 25000 and 10000 give two segments. 30000+25000 reaches 50000,
                // so the first image goes to outPath and the other two to outPath_1.
                if ((hSum + img.Height) >= height)
                {
                    sPath = sPath.Trim();
                    string newFile = outPath;
                    // The first segment keeps outPath as it is; later ones become name_N plus the
                    // extension: out.jpg gives out_1.jpg.
                    if (pageNum > 0)
                        newFile = Path.GetDirectoryName(outPath)
                             + @"\" + Path.GetFileNameWithoutExtension(outPath)
                             + "_" + pageNum + Path.GetExtension(outPath);
                    // Output names are collected with a leading comma, which is stripped on
                    // return, so the caller gets a comma-separated list.
                    result += "," + newFile;
                    // ImageMagick writes into the timestamped temporary folder first, and
                    // CopyResult then places the result at its final name.
                    string tempImg = Path.Combine(tempDir, pubMethod.GetTimeStamp() + Path.GetExtension(outPath));
                    runMergeImg(sPath, tempImg);
                    CopyResult(tempImg, newFile);
                    pageNum++;
                    // The image that crossed the limit starts the next segment, and hSum restarts
                    // from zero before its height is added below.
                    sPath = " " + QuoteArg(pth);
                    hSum = 0;
                }
                else
                {
                    sPath += " " + QuoteArg(pth);
                }
                // The last image, counted by place so that a path listed twice does not end the
                // list early, closes the last segment, also when it has just started one.
                if (++itemCount == imgPaths.Count)
                {
                    string newFile = outPath;
                    if (pageNum > 0)
                        newFile = Path.GetDirectoryName(outPath)
                         + @"\" + Path.GetFileNameWithoutExtension(outPath)
                         + "_" + pageNum + Path.GetExtension(outPath);
                    result += "," + newFile;
                    string tempImg = Path.Combine(tempDir, pubMethod.GetTimeStamp() + Path.GetExtension(outPath));
                    runMergeImg(sPath, tempImg);
                    CopyResult(tempImg, newFile);
                }
                hSum += img.Height;
                if (img != null) img.Dispose();
            }
            // An empty imgPaths list adds no names, so an empty string is returned.
            if (result.Length <= 1)
            {
                return "";
            }
            return result.Substring(1);
        }

        //imgPath 要合并的文件路径，以空格隔开   outPath:合并后的长图地址
        public static void runMergeImg(string filepathcmd, string outPath)
        {
            // filepathcmd must already hold quoted paths separated by spaces, as the callers build
            // with QuoteArg. -append stacks them top to bottom, and -gravity center aligns
            // narrower images in the middle.
            string magickPath = getMagickPath();
            RunProcess(magickPath, "-gravity center " + filepathcmd + " -append " + QuoteArg(outPath));
        }
        //获取magickPath
        public static string getMagickPath()
        {
            // The first location found wins. If neither exists, the fallback path is returned
            // anyway, and RunProcess then fails to start it.
            string mPath = Path.Combine(GetProjectRootPath(AppDomain.CurrentDomain.BaseDirectory, 3), @"STD\magick.exe");
            if (!File.Exists(mPath))
            {
                mPath = Path.Combine(GetProjectRootPath(AppDomain.CurrentDomain.BaseDirectory, 3), @"ele-win\STD\magick.exe");
            }
            return mPath;
        }
        public static string GetProjectRootPath(string path, int num)
        {
            string projectPath = !string.IsNullOrEmpty(path) ? path : AppDomain.CurrentDomain.BaseDirectory;
            for (int i = 0; i < num; i++)
            {
                // Each pass cuts at the last backslash. From C:\app\bin\Release\ with num 3, the
                // trailing slash goes first, then Release, then bin, leaving C:\app. A path with
                // no backslash left throws ArgumentOutOfRangeException.
                projectPath = projectPath.Substring(0, projectPath.LastIndexOf(@"\"));
            }
            return projectPath;
        }
    }
}
