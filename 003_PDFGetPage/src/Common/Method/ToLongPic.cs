/*
 * Runs external tools: ImageMagick for stacking images and making GIFs, a watermark program and
 * cmd.exe. Each run happens on a new thread that the caller then joins, so every call blocks until
 * the child process exits. Argument lists are quoted one by one and joined into a single command
 * line. toLongPicByPaths splits a list of images into parts under a height limit, merges each part
 * into a temporary file and copies it to its output path. toGifWithFolder splits a folder's files
 * into batches by total size and makes one GIF per batch. Executable paths are worked out relative
 * to the application's base directory.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Linq;
using System.Text;
using System;

namespace Common.Method
{
    public class ToLongPic
    {
        public static void StartProcess(string runFilePath, params string[] args)
        {
            RunProcess(runFilePath, args);
        }

        private static void RunProcess(string fileName, IEnumerable<string> args)
        {
            // Each argument is quoted on its own, so a path with spaces stays one argument. An
            // empty string becomes "" and keeps its place in the list.
            RunProcess(fileName, string.Join(" ", args.Select(QuoteArgument)));
        }

        private static void RunProcess(string fileName, string arguments)
        {
            // A tool that cannot be started is reported to the caller once the thread has ended.
            Exception error = null;
            // A Win32Exception thrown inside the thread, such as an executable that is not found,
            // is stored here and rethrown on the calling thread after Join.
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false, WindowStyle = ProcessWindowStyle.Hidden }))
                    {
                        process.WaitForExit();
                    }
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }

        private static string QuoteArgument(string arg)
        {
            // Arguments with no whitespace or quote pass through unchanged. Empty ones fall
            // through and come out as "".
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return arg;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes count only before a quote. Before a quote they are doubled and one
                // more is added to escape it, so a"b becomes "a\"b". Before any other character
                // they are written as they are.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so they cannot escape the closing quote. For
            // example, C:\x y\ becomes "C:\x y\\".
            sb.Append('\\', backslashes * 2).Append('"');
            return sb.ToString();
        }

        private static void RunGifConvert(string convertPath, List<string> files, string outPath, int index)
        {
            // ImageMagick counts -delay in hundredths of a second, so each frame shows for 0.2 s.
            // -loop 0 makes the GIF repeat forever. The output is outPath_index.gif.
            List<string> args = new List<string> { "convert", "-delay", "20" };
            args.AddRange(files);
            args.AddRange(new[] { "-loop", "0", outPath + "_" + index + ".gif" });
            RunProcess(convertPath, args);
        }

        private static void MergeImages(List<string> files, string outPath)
        {
            // -append stacks the inputs top to bottom in list order, and -gravity center centres
            // narrower images across the widest one.
            List<string> args = new List<string> { "-gravity", "center" };
            args.AddRange(files);
            args.Add("-append");
            args.Add(outPath);
            RunProcess(getMagickPath(), args);
        }

        private static void CopyOutput(string source, string dest)
        {
            // A missing source means the merge wrote nothing. Nothing is copied, and the
            // destination is left as it was.
            if (!File.Exists(source))
            {
                return;
            }
            string dir = Path.GetDirectoryName(dest);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // An existing destination file is overwritten.
            File.Copy(source, dest, true);
        }

        public static void ExecuteCMDMath(string command, string folder = "")
        {
            Thread thread = new Thread(() =>
            {
                // The whole command is handed to cmd.exe. The caller must quote any paths inside
                // it.
                using (Process process = Process.Start(new ProcessStartInfo("cmd.exe", "/S /C " + command) { CreateNoWindow = true, UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden }))
                {
                    process.WaitForExit();
                }
            });
            thread.Start();
            thread.Join();
        }

        public static string pdfAddWaterLocalImg(string filePath, string password,string pageRange)
        {
            // The returned path only holds a file if the watermark tool wrote one. This method
            // does not check.
            string tempPDF = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP"), Guid.NewGuid() + ".pdf");
            string watermarkExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFwatermark.exe");

            string[] exeArg = new string[] { filePath, password, tempPDF,pageRange, "2" };
            StartProcess(watermarkExe, exeArg);
            return tempPDF;
        }

        public static List<string> getIniFiles(string iniPath)
        {
            List<string> files = new List<string>();

            // Lines are split on CRLF only. Any key containing "file_" adds the text between its
            // first and second '='.
            string iniStr = File.ReadAllText(iniPath);
            string[] iniLines = iniStr.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            foreach (var item in iniLines)
            {
                string[] keyValue = item.Split('=');
                if (keyValue[0].IndexOf("file_") > -1)
                {
                    files.Add(keyValue[1]);
                }
            }
            return files;
        }
        public static void toGifWithFolder(string folder, string outPath, bool delFolder = true)
        {
            string convertPath = getMagickPath();
            DirectoryInfo directoryInfo = new DirectoryInfo(folder);
            long gifLimit = 0;
            // A batch stays below 10 MiB (10485760 bytes). With files of 4, 4 and 4 MiB, 4+4 fits,
            // but 8+4 reaches the limit. The first two become _0.gif and the third starts _1.gif.
            int limitSize = (10 * 1024 * 1024);
            int index = 0;

            #region 拼接命令
            List<string> gifFiles = new List<string>();
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                if (gifLimit + fileInfo.Length < limitSize)
                {
                    gifFiles.Add(fileInfo.FullName);

                    gifLimit += fileInfo.Length;
                }
                else
                {
                    // The full batch is converted first. The current file then opens the next
                    // batch, and the size count restarts at its length.
                    RunGifConvert(convertPath, gifFiles, outPath, index);

                    gifFiles = new List<string> { fileInfo.FullName };
                    gifLimit = fileInfo.Length;
                    index++;
                }
            }
            // The last batch is written after the loop.
            RunGifConvert(convertPath, gifFiles, outPath, index);
            #endregion
            if (delFolder)
            {
                Directory.Delete(folder, true);
            }

        }

        public static string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch. Calls made within the same second return the
            // same text.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public static string getTempDir()
        {

            string tempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");

            return tempPath;
        }

        public static string toLongPicByPaths(List<string> imgPaths, string outPath)
        {
            // A part is closed once adding the next image would make its height 50000 pixels or
            // more.
            int limitHeight = 50000;//超过50000异常(1万*64千像素)

            int picsTotalHeight = 0;
            List<string> fileNames = new List<string>();
            string outPaths = "";
            int picIndex = 0;
            int itemCount = 0;

            // CreateDirectory also creates TEMP if it is missing. The folder is removed at the
            // end.
            string tempLongPic = Path.Combine(getTempDir(), GetTimeStamp());
            if (!Directory.Exists(tempLongPic))
            {
                Directory.CreateDirectory(tempLongPic);
            }

            foreach (var item in imgPaths)
            {
                // Each image is opened only to read its height and is disposed before the next
                // one.
                using (Bitmap tempImg = new Bitmap(item))
                {

                    #region 图片超高
                    // Example with heights 30000 and 30000. The first fits (total 30000). The
                    // second would reach 60000, so the part holding only the first is written to
                    // outPath. The second then starts a new part, which the last-item branch
                    // writes to name_1.ext. The result is "outPath,name_1.ext".
                    if ((picsTotalHeight + tempImg.Height) >= limitHeight)
                    {
                        string tempOutPath = outPath;
                        if (picIndex > 0)
                        {
                            // The first part keeps outPath. Later parts get _1, _2 and so on
                            // before the extension.
                            tempOutPath = Path.GetDirectoryName(outPath) + "\\" + Path.GetFileNameWithoutExtension(outPath) + "_" + picIndex + Path.GetExtension(outPath);
                        }
                        outPaths += ("," + tempOutPath);

                        string tempOutFile = Path.Combine(tempLongPic, GetTimeStamp() + Path.GetExtension(outPath));
                        MergeImages(fileNames, tempOutFile);
                        CopyOutput(tempOutFile, tempOutPath);
                        picIndex++;

                        fileNames = new List<string> { item };
                        // The total resets to 0, and the current image's height is added after
                        // this block.
                        picsTotalHeight = 0;
                    }
                    else
                    {
                        fileNames.Add(item);
                    }
                    // The last picture closes the last part, also when it has just started one.
                    if (++itemCount == imgPaths.Count)
                    {
                        string tempOutPath = outPath;
                        if (picIndex > 0)
                        {
                            tempOutPath = Path.GetDirectoryName(outPath) + "\\" + Path.GetFileNameWithoutExtension(outPath) + "_" + picIndex + Path.GetExtension(outPath);
                        }
                        outPaths += ("," + tempOutPath);

                        string tempOutFile = Path.Combine(tempLongPic, GetTimeStamp() + Path.GetExtension(outPath));
                        MergeImages(fileNames, tempOutFile);
                        CopyOutput(tempOutFile, tempOutPath);
                    }
                    #endregion

                    picsTotalHeight += tempImg.Height;
                }
            }

            if (Directory.Exists(tempLongPic))
            {
                Directory.Delete(tempLongPic, true);
            }
            // Every path was added with a leading comma, which is removed here. An empty input
            // list gives "".
            return outPaths.Length <= 1 ? "" : outPaths.Substring(1);
        }

        public static void runMergeImg(string filepathcmd, string outPath)
        {
            string magickPath = getMagickPath();
            // filepathcmd is inserted as it is, so the caller must quote the input paths. Only
            // outPath is quoted here.
            RunProcess(magickPath, "-gravity center " + filepathcmd + " -append \"" + outPath + "\"");
        }

        public static string getMagickPath()
        {
            string tempPath = Path.Combine(GetProjectRootPath(AppDomain.CurrentDomain.BaseDirectory, 3), "STD\\magick.exe");
            if (!File.Exists(tempPath))
            {
                // The fallback path is returned even if this file does not exist either.
                tempPath = Path.Combine(GetProjectRootPath(AppDomain.CurrentDomain.BaseDirectory, 3), "ele-win\\STD\\magick.exe");
            }
            return tempPath;
        }

        public static string GetProjectRootPath(string path, int num)
        {
            string temp = !string.IsNullOrEmpty(path) ? path : AppDomain.CurrentDomain.BaseDirectory;
            for (int i = 0; i < num; i++)
            {
                // Each pass cuts the path at its last separator. When the path ends in a
                // separator, the first pass removes only that. For C:\a\b\bin\ with num 3, the
                // passes give C:\a\b\bin, C:\a\b and C:\a. The path needs at least num separators.
                temp = temp.Substring(0, temp.LastIndexOfAny(new[] { '\\', '/' }));
            }
            return temp;
        }
    }


}
