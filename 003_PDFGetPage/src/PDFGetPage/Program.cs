/*
 * Converts one PDF into another format. Main reads positional arguments, and CPdfRotate opens the
 * PDF, turns the listed pages, and copies the pages in the page range into a new document in the
 * order given. That document is saved as PDF, images, Word, PowerPoint or Excel, either whole or
 * one file per page. Each path written is recorded under [outputfiles] in an INI file through
 * iniWrite. The process exit code is the shared intResult field, which most steps set to -1 on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing.Imaging;
using ToLongPic = Common.Method.ToLongPic;
using Aspose.Pdf.Devices;
using System.Text.RegularExpressions;
using Aspose.Pdf;
using Aspose.Cells;
using Common.Define;
using Common.Method;
using Aspose.Words;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Drawing;



namespace PDFGetPage
{
    partial class Program
    {
        /// <summary>
        /// Exit code shared by every step. Main returns it after CPdfRotate, so a later step can
        /// overwrite an earlier value: PDFCIMG sets it back to 0 when it finishes, and ToWord sets
        /// it to -1 on failure without stopping the caller.
        /// </summary>
        static int intResult = 0;
        /// <summary>
        /// Returns 0 on success and -1 on any failure. An exception from anywhere below is caught
        /// here and printed to the console before returning -1.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                // Licenses are set before any Aspose document is created.
                License();
                //test
                if (args.Length == 0)
                {
                    //引数に pdf , 保存場所 , xlsx , 1-3 , xlsx
                    args = "D:/download/《一键抠图》报告.pdf,,C:/Users/user/Desktop/转换/PDF页面提取_20230412_782714/PDF页面提取_20230412_782652.xlsx,1-6,xlsx,1:3;2:2;3:1;4:3;5-13:0,D:/project/pdf-help/pdf_helper/SDK/asposeConverter/TEMP,1,D:/project/pdf-help/pdf_helper/SDK/asposeConverter/TEMP/PDF页面提取_20230412_783917.ini".Split(',');
                }
                // Positional arguments: 0 PDF path, 1 password, 2 output path, 3 page range, 4
                // output format, 5 rotation list, 6 temp folder for Word conversion, 7 "1" for a
                // single output file, 8 INI path for the output list. Each missing argument falls
                // back to the default written beside it. With no arguments at all, a built-in
                // comma-separated list fills all nine.
                string strFilePath = args.Length >= 1 ? args[0] : @"D:\download\download_3712_watermark.pdf"; 
                string strFilePwd = args.Length >= 2 ? args[1] : @"";
                string strFileOutPath = args.Length >= 3 ? args[2] : @"C:\Users\user\Desktop\转换\PDF页面提取_20230330_735306.xlsx";
                string strPageRange = args.Length >= 4 ? args[3] : @"1-3";  // rotate read list page_info
                string outputFormat = args.Length >= 5 ? args[4] : "xlsx";
                // Rotation list format is "pages:degree;pages:degree", for example "1:3;5-13:0".
                // The pages part uses GetPage syntax, and the degree number is cast to
                // EnumImgRotate.
                string strFileRotateInfo = args.Length >= 6 ? args[5] : "";
                string tempFolder = args.Length >= 7 ? args[6] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
                // Only the exact string "1" selects a single output file. Any other value gives
                // one file per page.
                string isOneFile = args.Length >= 8 ? args[7] : @"1";
                string iniPath = args.Length >= 9 ? args[8] : "";
                // The int returned by CPdfRotate is not used; Main reads intResult directly.
                CPdfRotate(strFilePath, strFilePwd, strPageRange, strFileRotateInfo, strFileOutPath, outputFormat, tempFolder, isOneFile, iniPath);
                return intResult;
            }
            catch (Exception e)
            {
                // Printed with fixed markers around the exception text so the output can be found
                // in the console log.
                Console.WriteLine("saveeee" + e + "-----");
                intResult = -1;
                return intResult;
            }
        }

        /// <summary>
        /// Rotates, extracts and converts in that order. Rotations change the loaded document in
        /// memory, so pages copied in the split step keep their new Rotate value. Returns
        /// intResult, which is -1 when the file is missing, has no pages, has no INI path, or
        /// throws. The progStart/progEnd parameters are not used for progress here.
        /// </summary>
        private static int CPdfRotate(string strFilePath, string strFilePwd, string strPageRange, string strFileRotateInfo, string strFileOutPath, string outputFormat, string tempFolder, string isOneFile, string iniPath, int progStart = 0, int progEnd = 100)
        {
            Aspose.Pdf.Document pdfFile = null;
            int nCount = 0;
            try
            {
                // A missing input file fails quietly with -1 and no console message.
                if (!File.Exists(strFilePath))
                {
                    intResult = -1;
                    return intResult;
                }

                // A null password is turned into an empty string, so the document is opened the
                // same way whether the argument was omitted or empty.
                pdfFile = new Aspose.Pdf.Document(strFilePath, string.IsNullOrEmpty(strFilePwd) ? "" : strFilePwd);
                nCount = pdfFile.Pages.Count;
                // An empty document stops the run before any rotation or output.
                if (nCount == 0)
                {
                    intResult = -1;
                    return intResult;
                }

                progEnd = 60;
                // Each ';'-separated entry is applied in turn. A page named in two entries is
                // turned by both, and the turns add up.
                foreach (string strRotateSetting in strFileRotateInfo.Split(new char[] { ';' }))
                {
                    if (!string.IsNullOrEmpty(strRotateSetting))
                    {
                        string strPageSet = string.Empty;
                        int nRotateDegree = 0;
                        AnalyzeRotateInfoSplitStr(strRotateSetting, ':', out strPageSet, out nRotateDegree);
                        // GetPage drops pages above nCount and duplicates. It returns null for
                        // empty or unparsable text, which the next check turns into "every page".
                        var pageList = GetPage(strPageSet, nCount);
                        // An entry such as ":1" has no page part, so the rotation applies to all
                        // pages.
                        if (pageList == null || pageList.Count < 1)
                        {
                            pageList = new List<int>();  // パラメータが指定されていない場合は入力チェックが不要なため、全ページ指定と見なす
                            for (int j = 1; j <= nCount; j++)
                            {
                                pageList.Add(j);
                            }
                        }
                        for (int j = 0; j < pageList.Count; j++)
                        {
                            // GetPage keeps a single-number token like "0" because it only checks
                            // the upper bound. This check stops such a page from reaching the
                            // 1-based Pages indexer.
                            if (pageList[j] >= 1 && pageList[j] <= nCount)
                            {
                                var xpage = pdfFile.Pages[pageList[j]];
                                if (xpage == null) continue;
                                var tarRotate = xpage.Rotate;
                                // A degree value that matches none of ROTATE_90, ROTATE_180 or
                                // ROTATE_270 leaves tarRotate equal to the current rotation, so
                                // the page is unchanged.
                                EnumImgRotate enumImgRotate = (EnumImgRotate)nRotateDegree;
                                // Adds the requested clockwise turn to the page's current
                                // rotation, modulo 360. Example: a page at on90 given ROTATE_180
                                // becomes on270, and a page at on270 given ROTATE_90 wraps to
                                // None.
                                switch (xpage.Rotate)
                                {
                                    case Rotation.None:
                                        if (EnumImgRotate.ROTATE_90 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on90;
                                        }
                                        else if (EnumImgRotate.ROTATE_180 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on180;
                                        }
                                        else if (EnumImgRotate.ROTATE_270 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on270;
                                        }
                                        break;
                                    case Rotation.on90:
                                        if (EnumImgRotate.ROTATE_90 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on180;
                                        }
                                        else if (EnumImgRotate.ROTATE_180 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on270;
                                        }
                                        else if (EnumImgRotate.ROTATE_270 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.None;
                                        }
                                        break;
                                    case Rotation.on180:
                                        if (EnumImgRotate.ROTATE_90 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on270;
                                        }
                                        else if (EnumImgRotate.ROTATE_180 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.None;
                                        }
                                        else if (EnumImgRotate.ROTATE_270 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on90;
                                        }
                                        break;
                                    case Rotation.on270:
                                        if (EnumImgRotate.ROTATE_90 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.None;
                                        }
                                        else if (EnumImgRotate.ROTATE_180 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on90;
                                        }
                                        else if (EnumImgRotate.ROTATE_270 == enumImgRotate)
                                        {
                                            tarRotate = Rotation.on180;
                                        }
                                        break;
                                }
                                // Written back even when unchanged.
                                xpage.Rotate = tarRotate;
                            }

                        }
                    }
                }

                #region split

                // Pages are appended in GetPage order, so a range like "5,1-3" gives pages 5,1,2,3
                // in that order.
                Aspose.Pdf.Document splitDoc = new Aspose.Pdf.Document();
                if (!string.IsNullOrEmpty(strPageRange))
                {
                    // Unlike the rotation step, an unparsable range here (GetPage returns null) is
                    // not widened to all pages. splitDoc then stays empty and the outputs below
                    // have no pages.
                    var pageList = GetPage(strPageRange, nCount);
                    if (pageList != null && pageList.Count > 0)
                    {
                        for (int i = 0; i < pageList.Count; i++)
                        {
                            // A page number the Pages indexer rejects, such as 0, throws. It is
                            // skipped silently so the other pages are still copied.
                            try
                            {
                                var xpage = pdfFile.Pages[pageList[i]];
                                if (xpage == null) continue;
                                splitDoc.Pages.Add(xpage);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                else
                {
                    // With no range the original document object is used, already rotated. Nothing
                    // is copied.
                    splitDoc = pdfFile;
                }

                #endregion

                // The output list has nowhere to go, so the run fails. All rotation and split work
                // above is discarded and no file is written.
                if (string.IsNullOrEmpty(iniPath))
                {
                    intResult = -1;
                    return intResult;
                }
                // Formats are compared exactly and case-sensitively. Any other value writes
                // nothing and returns the current intResult, usually 0.
                switch (outputFormat)
                {
                    case "pdf":

                        // The single-file output is recorded as file_0. The per-page branch below
                        // numbers keys from file_1, matching the page suffix in the file name.
                        if (isOneFile == "1")
                        {
                            splitDoc.Save(strFileOutPath);
                            splitDoc.FreeMemory();
                            splitDoc.Dispose();
                            iniWrite(iniPath, "outputfiles", "file_0", strFileOutPath, "");
                        }
                        else
                        {
                            // Each page is copied into a new one-page document named
                            // "<outname>_<n>.<format>" beside the requested output path. For
                            // example "out.pdf" with 3 pages gives out_1.pdf, out_2.pdf and
                            // out_3.pdf.
                            for (int i = 1; i <= splitDoc.Pages.Count; i++)
                            {
                                Aspose.Pdf.Document tempFile = new Aspose.Pdf.Document();
                                tempFile.Pages.Add(splitDoc.Pages[i]);
                                string tempStrFilepath = Path.Combine(Path.GetDirectoryName(strFileOutPath), (Path.GetFileNameWithoutExtension(strFileOutPath) + "_" + i.ToString() + "." + outputFormat));
                                tempFile.Save(tempStrFilepath);
                                iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), tempStrFilepath, "");
                            }
                        }
                        break;
                    case "png":
                    case "jpg":
                        // For images, "one file" means every page is rendered and then stitched
                        // into one or more long pictures.
                        if (isOneFile == "1")
                        {
                            // This scratch folder sits under the program's own TEMP directory, not
                            // the tempFolder argument. A new GUID keeps concurrent runs apart.
                            string newPathFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP/" + Guid.NewGuid());

                            if (!Directory.Exists(newPathFolder))
                            {
                                Directory.CreateDirectory(newPathFolder);
                            }
                            string newPath = Path.Combine(newPathFolder, Guid.NewGuid() + ".ini");
                            // Renders every page of splitDoc (empty page range) at 300 dpi.
                            // PDFCIMG names each file "1.<fmt>_<page>.<fmt>" in the scratch folder
                            // and lists the paths in the private INI.
                            PDFCIMG(splitDoc, Path.Combine(newPathFolder, "1." + outputFormat), "", outputFormat, "0", "0", newPath);
                            // Reads the image paths back from the private INI in the order PDFCIMG
                            // wrote them. The INI is then deleted, so only the images stay in the
                            // folder.
                            var imgPaths = getIniFilePaths(newPath);
                            if (File.Exists(newPath))
                            {
                                File.Delete(newPath);
                            }
                            // The result is split on commas, so it is treated as a comma-separated
                            // list of the pictures written.
                            string longPicPaths = ToLongPic.toLongPicByPaths(imgPaths, strFileOutPath);
                            int fileIndex = 0;
                            // Stitched pictures are recorded as file_0, file_1, ... in the order
                            // returned.
                            foreach (var longPicPath in longPicPaths.Split(','))
                            {
                                iniWrite(iniPath, "outputfiles", "file_" + fileIndex, longPicPath, "");
                                fileIndex++;
                            }

                            // Deleting the scratch folder recursively removes the page images as
                            // well, so only the stitched pictures remain.
                            if (Directory.Exists(newPathFolder))
                            {
                                Directory.Delete(newPathFolder, true);
                            }
                        }
                        else
                        {
                            // PDFCIMG writes straight into the caller's INI here. Its keys start
                            // at file_0 and count list positions, and its file names take the page
                            // number after the full output path, for example "out.png_1.png".
                            PDFCIMG(splitDoc, strFileOutPath,"", outputFormat, "0", "0", iniPath);
                        }
                        
                        break;
                    case "docx":
                    case "doc":
                        if (isOneFile == "1")
                        {
                            // ToWord gets an empty page range, so every page is converted. It
                            // disposes the document it is given once it is done.
                            ToWord(splitDoc, strFileOutPath, "", "", tempFolder, outputFormat, "", "");
                            iniWrite(iniPath, "outputfiles", "file_0", strFileOutPath, "");
                        }
                        else
                        {
                            // Same one-page-per-file naming as the PDF branch. ToWord disposes
                            // each temporary one-page document.
                            for (int i = 1; i <= splitDoc.Pages.Count; i++)
                            {
                                Aspose.Pdf.Document tempFile = new Aspose.Pdf.Document();
                                tempFile.Pages.Add(splitDoc.Pages[i]);
                                string tempStrFilepath = Path.Combine(Path.GetDirectoryName(strFileOutPath), (Path.GetFileNameWithoutExtension(strFileOutPath) + "_" + i.ToString() + "." + outputFormat));
                                ToWord(tempFile, tempStrFilepath, "", "", tempFolder, outputFormat, "", "");
                                iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), tempStrFilepath, "");
                            }
                        }
                        break;
                    case "ppt":
                    case "pptx":
                        if (isOneFile == "1")
                        {
                            // The output path is recorded even if the conversion fails, because
                            // nothing here checks the result.
                            PDFtoPPT(splitDoc, strFileOutPath, outputFormat);
                            iniWrite(iniPath, "outputfiles", "file_0", strFileOutPath, "");
                        }
                        else
                        {
                            for (int i = 1; i <= splitDoc.Pages.Count; i++)
                            {
                                Aspose.Pdf.Document tempFile = new Aspose.Pdf.Document();
                                tempFile.Pages.Add(splitDoc.Pages[i]);
                                string tempStrFilepath = Path.Combine(Path.GetDirectoryName(strFileOutPath), (Path.GetFileNameWithoutExtension(strFileOutPath) + "_" + i.ToString() + "." + outputFormat));
                                PDFtoPPT(tempFile, tempStrFilepath, outputFormat);
                                iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), tempStrFilepath, "");
                            }
                        }
                        break;
                    case "xlsx":
                    case "xls":
                        if (isOneFile == "1")
                        {
                            // oneSheet "1" stacks every page onto a single worksheet.
                            PDFToExcel(splitDoc, strFileOutPath, outputFormat, "1");
                            iniWrite(iniPath, "outputfiles", "file_0", strFileOutPath, "");
                        }
                        else
                        {
                            for (int i = 1; i <= splitDoc.Pages.Count; i++)
                            {
                                Aspose.Pdf.Document tempFile = new Aspose.Pdf.Document();
                                tempFile.Pages.Add(splitDoc.Pages[i]);
                                string tempStrFilepath = Path.Combine(Path.GetDirectoryName(strFileOutPath), (Path.GetFileNameWithoutExtension(strFileOutPath) + "_" + i.ToString() + "." + outputFormat));
                                PDFToExcel(tempFile, tempStrFilepath, outputFormat, "1");
                                iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), tempStrFilepath, "");
                            }
                        }
                        break;
                }

                // Reaches here with the intResult left by the last conversion step, which PDFCIMG
                // resets to 0 and ToWord may set to -1.
                return intResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine("imggg" + ex + "-----");
                intResult = -1;
                return intResult;
            }
        }
        /// <summary>
        /// Collects the values of every key that contains "file_" anywhere in its name, in file
        /// order. Section headers and lines without '=' are skipped, and the section a key sits in
        /// is ignored. Reading a missing file throws.
        /// </summary>
        private static List<string> getIniFilePaths(string iniPath)
        {
            // 读取整个文件内容
            string[] fileContent = File.ReadAllText(iniPath).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

            // 查找以"file_"开头的键对应的值
            List<string> filePaths = new List<string>();
            for (int i = 0; i < fileContent.Length; i++)
            {
                string line = fileContent[i];
                // A value that itself contains '=' is cut at that character, because only the text
                // between the first and second '=' is kept.
                if (line.IndexOf("=") > -1)
                {
                    string key = line.Split('=')[0];
                    string value = line.Split('=')[1];
                    if (key.IndexOf("file_") > -1)
                        filePaths.Add(value);
                }
            }

            return filePaths;
        }
        /// <summary>
        /// Returns the whole file as UTF-8 text, or "" when it is empty or reading fails.
        /// OpenOrCreate creates a missing file with zero length, which iniWrite relies on before it
        /// truncates the file.
        /// </summary>
        private static string GetText(string fileName)
        {
            try
            {
                string strText = "";
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (fs.Length > 0)
                    {
                        using (StreamReader sr = new StreamReader(fs, new UTF8Encoding(false)))
                        {
                            strText = sr.ReadToEnd();
                            sr.Close();
                            sr.Dispose();
                        }
                    }
                    fs.Close();
                    fs.Dispose();
                }
                return strText;
            }
            catch (Exception e)
            {
                // Errors are printed and swallowed, so callers cannot tell a read failure from an
                // empty file.
                Console.Write("Error reading content：{0}，The tracking results：{1}", e.Message, e.StackTrace);
                return "";
            }
        }
        /// <summary>
        /// Sets key=value (plus ";comment" when given) in the named section and rewrites the whole
        /// file. Both parsing steps stop at '[' or ']', so a value containing brackets breaks the
        /// section matching. With an empty section the key goes into the part before the first
        /// header. Write errors are swallowed.
        /// </summary>
        private static void iniWrite(string fileName, string section, string key, string value, string comment)
        {
            bool isKeyExist = false;
            StringBuilder strAppendText = new StringBuilder();
            string strFullText = GetText(fileName);
            StringBuilder strNewValueContent = new StringBuilder();

            if (!string.IsNullOrEmpty(section))
            {
                // The section name is inserted into the pattern as is, so it is matched as regex
                // text. The group takes everything after the header up to the next '[' or ']',
                // which is the section body.
                MatchCollection mc = new Regex(string.Format(@"\[\s*{0}\s*\](?'valueContent'[^\[\]]*)", section)).Matches(strFullText);
                // If the section is missing, a new section holding only this key is placed before
                // the existing text.
                if (mc.Count <= 0)
                {
                    strAppendText.AppendLine(string.Format("[{0}]", section));
                    strAppendText.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));
                    strAppendText.AppendLine(strFullText);
                    isKeyExist = true;
                }
                else
                {
                    // Only the first matching section is edited.
                    var replaceItem = mc[0];
                    string ValueContent = replaceItem.Groups["valueContent"].Value;
                    // Body lines are split on "\r\n", the line ending this method writes. Empty
                    // lines are dropped from the rebuilt section.
                    string[] lstLines = ValueContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    strNewValueContent.AppendLine(string.Format("[{0}]", section));
                    foreach (string auxiliaryKeyValueAndCommentItem in lstLines)
                    {
                        // A line containing '[' would belong to another header and is not copied
                        // into this section.
                        if (!string.IsNullOrEmpty(auxiliaryKeyValueAndCommentItem) && auxiliaryKeyValueAndCommentItem != "\r\n" && !auxiliaryKeyValueAndCommentItem.Contains("["))
                        {
                            string keyAndValue = auxiliaryKeyValueAndCommentItem;
                            if (auxiliaryKeyValueAndCommentItem.Contains(";"))
                            {
                                string[] arrKeyValueComment = auxiliaryKeyValueAndCommentItem.Split(';');
                                keyAndValue = arrKeyValueComment[0];
                            }
                            string[] arrKeyValue = keyAndValue.Split('=');
                            string lineKey = arrKeyValue[0];
                            // Keys match case-insensitively and ignore surrounding spaces. The
                            // line's own ";comment" is cut off before comparing, and the matching
                            // line is replaced by the new key, value and comment.
                            if (key.ToLower().Trim() == lineKey.ToLower().Trim())
                            {
                                isKeyExist = true;
                                strNewValueContent.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));
                            }
                            else
                            {
                                strNewValueContent.AppendLine(auxiliaryKeyValueAndCommentItem);
                            }

                        }
                    }
                    // A new key goes at the end of the section, after the existing lines.
                    if (!isKeyExist)
                    {
                        strNewValueContent.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));
                    }
                    var newSectionValue = strNewValueContent.ToString();
                    // Replace swaps every occurrence of the old section text. The rebuilt section
                    // ends with a line break, which is why sections stay on separate lines.
                    strFullText = strFullText.Replace(replaceItem.Value, newSectionValue);
                    strAppendText.Append(strFullText);
                }
            }
            else
            {
                string iniContent = "";
                // Finds the first header of any name. Only the text before it, the unsectioned
                // part, is edited in this branch.
                MatchCollection mc = new Regex(@"\[\s*(?'section'[^\[\]\s]+)\s*\](?'valueContent'[^\[\]]*)").Matches(strFullText);
                if (mc.Count > 0)
                {
                    // If the text starts with a header, iniContent is "" and the unsectioned part
                    // is empty.
                    iniContent = (mc[0].Index > 0) ? strFullText.Substring(0, mc[0].Index) : "";
                    string[] lstLines = iniContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    foreach (string auxiliaryKeyValueAndCommentItem in lstLines)
                    {
                        if (!string.IsNullOrEmpty(auxiliaryKeyValueAndCommentItem) && auxiliaryKeyValueAndCommentItem != "\r\n" && !auxiliaryKeyValueAndCommentItem.Contains("["))
                        {
                            string keyAndValue = auxiliaryKeyValueAndCommentItem;
                            if (auxiliaryKeyValueAndCommentItem.Contains(";"))
                            {
                                string[] arrKeyValueComment = auxiliaryKeyValueAndCommentItem.Split(';');
                                keyAndValue = arrKeyValueComment[0];
                            }
                            string[] arrKeyValue = keyAndValue.Split('=');
                            string lineKey = arrKeyValue[0];
                            if (key.ToLower().Trim() == lineKey.ToLower().Trim())
                            {
                                isKeyExist = true;
                                strNewValueContent.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));
                            }
                            else
                            {
                                strNewValueContent.AppendLine(auxiliaryKeyValueAndCommentItem);
                            }

                        }
                    }
                    if (!isKeyExist)
                    {
                        strNewValueContent.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));

                    }
                    var newSectionValue = strNewValueContent.ToString();
                    // The old unsectioned block is swapped for the rebuilt one, and the sections
                    // after it are kept unchanged.
                    strFullText = strFullText.Replace(iniContent, newSectionValue);
                    strAppendText.Append(strFullText);
                }
                else
                {
                    // With no header anywhere, the file is rewritten with only this one line. Text
                    // already in it is not carried over.
                    strAppendText.AppendLine(string.Format("{0}={1}{2}", key, value, (string.IsNullOrEmpty(comment) ? ("") : (";" + comment))));
                }

            }
            try
            {
                // FileMode.Truncate needs the file to exist (GetText has already created it if it was
                // missing) and empties it, so a shorter text leaves nothing of the old one behind.
                using (FileStream filestream = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter streamwriter = new StreamWriter(filestream, new UTF8Encoding(false)))
                    {
                        // INI files keep Windows line ends, which their readers split on, under Mono too.
                        streamwriter.Write(Regex.Replace(strAppendText.ToString(), "\r?\n", "\r\n"));
                        streamwriter.Flush();
                        streamwriter.Close();
                        streamwriter.Dispose();
                    }
                    filestream.Close();
                    filestream.Dispose();
                }
            }
            catch { }
        }
        /// <summary>
        /// Converts each page on its own to Excel in batches of 50. Each batch goes into a
        /// temporary workbook file, and the batches are merged into one workbook at outPath. With
        /// oneSheet "1", all page sheets are stacked on the first worksheet; otherwise each page
        /// keeps its own sheet. The format parameter is not read.
        /// </summary>
        private static void PDFToExcel(Aspose.Pdf.Document pdfdoc, string outPath, string format, string oneSheet = "1")
        {
            Aspose.Pdf.ExcelSaveOptions excelOption = new Aspose.Pdf.ExcelSaveOptions();
            // Each single-page conversion should produce a sheet of its own, since the code below
            // copies only Worksheets[0] of each result.
            excelOption.UniformWorksheets = false;
            excelOption.MinimizeTheNumberOfWorksheets = false;
            int pagesPerBatch = 50;//每次导出50页
            // Batch count, rounded up. Example: 120 pages gives ceil(2.4) = 3 batches covering
            // pages 1-50, 51-100 and 101-120.
            int PageTime = (int)Math.Ceiling(pdfdoc.Pages.Count / (double)pagesPerBatch);//50页为一次循环
            if (PageTime == 0)
            {
                PageTime = 1;
            }
            int startpagecount;//从第几条页码开始
            int endpagecount;//从第几条页码结束
            // Every batch file shares one GUID prefix and lives in its own GUID folder under TEMP,
            // so separate runs do not collide.
            string batchPrefix = String.Format("temp{0:N}_", Guid.NewGuid());
            string tempPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TEMP");
            string batchFolder = Path.Combine(tempPath, Guid.NewGuid().ToString());

            if (Directory.Exists(tempPath) == false)
            {
                Directory.CreateDirectory(tempPath);
            }

            if (Directory.Exists(batchFolder) == false)
            {
                Directory.CreateDirectory(batchFolder);
            }
            for (int i = 1; i <= PageTime; i++)
            {//以50页为单位切分pdf，每50页与之前导出为excel的方式相同
                Workbook workBook = new Workbook();
                // A new Workbook starts with a default sheet. Clearing it makes sheet positions
                // line up with the pages of the batch.
                workBook.Worksheets.Clear();
                // The name ends in .xls, but the contents are saved in Xlsx format below. The
                // second pass opens it from a stream, so the extension is not used to pick the
                // format.
                FileStream tempfile = new FileStream(Path.Combine(batchFolder, string.Format("{0}{1}.xls", batchPrefix, i)), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                startpagecount = (i - 1) * pagesPerBatch;
                // The end is exclusive and clamped to the page count. With zero pages it is forced
                // to 1, so one attempt is made on page 1; that attempt fails and leaves an empty
                // sheet named "0".
                endpagecount = i * pagesPerBatch > pdfdoc.Pages.Count ? pdfdoc.Pages.Count : i * pagesPerBatch;
                if (endpagecount == 0)
                {
                    endpagecount = 1;
                }
                Aspose.Pdf.Document pdfdocTemp;
                for (int j = startpagecount; j < endpagecount; j++)
                {
                    pdfdocTemp = new Aspose.Pdf.Document();
                    MemoryStream buffer = new MemoryStream();
                    try
                    {
                        // j is zero-based within the whole document, while Pages is 1-based, hence
                        // j + 1.
                        Aspose.Pdf.Page page = pdfdoc.Pages[j + 1];
                        pdfdocTemp.Pages.Add(page);
                        pdfdocTemp.Save(buffer, excelOption);
                        Workbook nBook = new Workbook(buffer);
                        // Adds the page's stamp and embedded images onto the converted sheet,
                        // which the Excel export of the page alone would otherwise leave out.
                        GetImgByPdf(pdfdocTemp, nBook, 1);
                        workBook.Worksheets.Add(j.ToString());
                        // Position of this page within the current batch workbook. Example: j = 57
                        // in batch 2 gives index 57 - 50 = 7, the sheet just added and named "57".
                        workBook.Worksheets[j - (i - 1) * pagesPerBatch].Copy(nBook.Worksheets[0]);
                        nBook.Dispose();
                        page.FreeMemory();
                        page.Dispose();
                    }
                    catch (Exception)
                    {
                        // If the sheet was never added, an empty one keeps the sheet count equal
                        // to the number of pages tried.
                        if (workBook.Worksheets.Count < j - startpagecount + 1)
                        {
                            workBook.Worksheets.Add(j.ToString());   // 出错保存一个空sheet
                        }
                    }
                    pdfdocTemp.FreeMemory();
                    pdfdocTemp.Dispose();
                    buffer.Close();
                    buffer.Dispose();
                }
                // The batch workbook is written to its temp file, which the merge loop below
                // reopens by the same name.
                workBook.Save(tempfile, Aspose.Cells.SaveFormat.Xlsx);
                tempfile.Close();
                tempfile.Dispose();
            }
            //temp处理完成，创建workboook，向workbook中添加内容
            Workbook xlsxbk = new Workbook();
            xlsxbk.Worksheets.Clear();

            int row = 0;
            Worksheet oldWs = null;
            // Batches are read back in order, so pages stay in document order.
            for (int i = 1; i <= PageTime; i++)
            {
                string tempExcel = Path.Combine(batchFolder, string.Format("{0}{1}.xls", batchPrefix, i));
                FileStream fs = new FileStream(tempExcel, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                //此workbook用于读取流
                Workbook tempB = new Workbook(fs);
                for (int index = 0; index < tempB.Worksheets.Count; index++)
                {
                    // The first worksheet is created once and then reused by every later page.
                    if (oneSheet == "1")
                    {
                        if (oldWs == null)
                        {
                            xlsxbk.Worksheets.Add();
                            oldWs = xlsxbk.Worksheets[0];
                        }
                        Aspose.Cells.Range sourceRange = tempB.Worksheets[index].Cells.MaxDisplayRange;
                        // Each page is pasted below the rows already used. Example: after a first
                        // page of 40 rows, the next page starts at its own FirstRow + 40.
                        Aspose.Cells.Range targetRange = oldWs.Cells.CreateRange(sourceRange.FirstRow + row, sourceRange.FirstColumn, sourceRange.RowCount, sourceRange.ColumnCount);
                        PasteOptions pasteOptions = new PasteOptions();
                        pasteOptions.PasteType = PasteType.All;
                        pasteOptions.SkipBlanks = true;
                        pasteOptions.OnlyVisibleCells = true;
                        //excel行高列宽有上限，汇总pdf页面较多情况下超过会报错
                        if (sourceRange.ColumnWidth > 255d)
                            sourceRange.ColumnWidth = 255d;
                        if (sourceRange.RowHeight > 408d)
                            sourceRange.RowHeight = 408d;

                        sourceRange.ColumnWidth = Math.Ceiling(sourceRange.ColumnWidth);//往大了匹配
                        sourceRange.RowHeight = Math.Ceiling(sourceRange.RowHeight);//往大了匹配
                        targetRange.Copy(sourceRange, pasteOptions);    // 一般情况下性能消耗较大    Copy 单元格 拷贝行列间距
                        // The offset grows by the rows of this page only. Its FirstRow is added
                        // again for the next target, so any leading empty rows also shift later
                        // pages.
                        row += sourceRange.RowCount;
                    }
                    else
                    {
                        // Sheet names are zero-based page indices, so they stay unique across
                        // batches.
                        String wssheetName = tempB.Worksheets[index].Name;
                        xlsxbk.Worksheets.Add(wssheetName);
                        xlsxbk.Worksheets[wssheetName].Copy(tempB.Worksheets[index]);
                    }
                }
                fs.Close();
                fs.Dispose();
                tempB.Dispose();
                if (File.Exists(tempExcel))
                {
                    File.Delete(tempExcel);
                }
            }
            //格式化sheet
            for (int i = 0; i < xlsxbk.Worksheets.Count; i++)
            {
                // OnlyAuto limits the fit to rows and columns whose size was not set by hand.
                // Merged cells are left alone, and wrapped text is measured by paragraph.
                Worksheet worksheet = xlsxbk.Worksheets[i];
                AutoFitterOptions autoFitterOption = new AutoFitterOptions();
                autoFitterOption.AutoFitMergedCellsType = AutoFitMergedCellsType.None;//它是用于确定是否自动调整合并行和列的宽度和高度的属性
                autoFitterOption.AutoFitWrappedTextType = AutoFitWrappedTextType.Paragraph;
                autoFitterOption.OnlyAuto = true;
                worksheet.AutoFitRows(autoFitterOption);
                worksheet.AutoFitColumns(autoFitterOption);
            }
            // Saved from the path alone.
            xlsxbk.Save(outPath);
        }

        /// <summary>
        /// Puts the images of one page of pdfFile onto the first worksheet of excelFile. Stamp
        /// annotation images are added first, then every image in the page resources. A failing
        /// image is skipped. Nothing happens if either document is empty.
        /// </summary>
        private static void GetImgByPdf(Aspose.Pdf.Document pdfFile, Aspose.Cells.Workbook excelFile, int page)
        {
            if (excelFile.Worksheets.Count == 0 || pdfFile.Pages.Count == 0)
            {
                return;
            }
            int nMaxColWidth = 0;
            // Annotation and image collections are 1-based.
            if (pdfFile.Pages[page].Annotations != null && pdfFile.Pages[page].Annotations.Count > 0)       // images that already set as the page's watermark 
            {
                int iAnnotationCount = pdfFile.Pages[page].Annotations.Count;
                for (int i = 1; i <= iAnnotationCount; i++)
                {
                    try
                    {
                        if (pdfFile.Pages[page].Annotations[i] is Aspose.Pdf.Annotations.StampAnnotation)
                        {
                            Aspose.Pdf.Annotations.StampAnnotation stampAnnotation = (Aspose.Pdf.Annotations.StampAnnotation)(pdfFile.Pages[page].Annotations[i]);
                            if (stampAnnotation == null || stampAnnotation.Image == null) continue;
                            // Loaded only to read the pixel size. The stamp stream itself is what
                            // goes into the sheet.
                            System.Drawing.Image ImgTemp = System.Drawing.Image.FromStream(stampAnnotation.Image);
                            AddImgToExcel(excelFile, stampAnnotation.Image, ImgTemp.Width, ImgTemp.Height, ref nMaxColWidth);
                            ImgTemp.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Resource images are re-encoded as JPEG before insertion.
            if (pdfFile.Pages[page].Resources.Images != null && pdfFile.Pages[page].Resources.Images.Count > 0)       // all images in the page 
            {
                Aspose.Pdf.XImageCollection pdfPageImages = pdfFile.Pages[page].Resources.Images;

                for (int i = 1; i <= pdfPageImages.Count; i++)
                {
                    try
                    {
                        Aspose.Pdf.XImage pdfPageImage = pdfPageImages[i];
                        MemoryStream ImgStream = new System.IO.MemoryStream();
                        // The stream's position after Save is passed to AddImgToExcel as it is.
                        pdfPageImage.Save(ImgStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        AddImgToExcel(excelFile, ImgStream, pdfPageImage.Width, pdfPageImage.Height, ref nMaxColWidth);
                        ImgStream.Close();
                        ImgStream.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Adds an image to the first worksheet at or near the last used row, scaled to fit a 600 x
        /// 300 box. It then sets that row's height to the picture height and column 0's width to
        /// the widest picture so far, tracked through nMaxColWidth.
        /// </summary>
        private static void AddImgToExcel(Aspose.Cells.Workbook excelFile, Stream ImgStream, int nImgWidth, int nImgHeight, ref int nMaxColWidth)
        {
            double nWidth = 600;
            double nHeight = 300;
            double nPictureProportion = 100;
            double nNewImgWidth = nPictureProportion;
            double nNewImgHeight = nPictureProportion;
            // Images that fit the box keep 100% scale. Larger ones get one shared percentage for
            // width and height, so the aspect ratio is kept.
            if (nImgWidth > nWidth || nImgHeight > nHeight)
            {
                // The box is 2:1, so an image wider than that is bound by width. Example: 1200 x
                // 400 (ratio 3) gives 600/1200 x 100 = 50%, and 400 x 900 gives 300/900 x 100 =
                // about 33%.
                if ((((double)nImgWidth / nImgHeight) > (nWidth / nHeight)))
                {
                    nNewImgHeight = nNewImgWidth = (nWidth / nImgWidth) * nPictureProportion;
                }
                else
                {
                    nNewImgHeight = nNewImgWidth = (nHeight / nImgHeight) * nPictureProportion;
                }
            }
            // The row count of the used area serves as the target row index.
            int rowIndex = excelFile.Worksheets[0].Cells.MaxDisplayRange.RowCount;
            // The index is stepped back one row when the used area is a single row or a picture is
            // already on the sheet.
            if (1 == rowIndex || excelFile.Worksheets[0].Pictures.Count > 0)
            {
                rowIndex--;
            }
            // The last two arguments are scale percentages. They are cut to whole numbers, so 33.3
            // becomes 33.
            excelFile.Worksheets[0].Pictures.Add(rowIndex, 0, ImgStream, (int)nNewImgWidth, (int)nNewImgHeight);
            if (excelFile.Worksheets[0].Pictures.Count > 0)
            {
                Aspose.Cells.Drawing.Picture pic = excelFile.Worksheets[0].Pictures[excelFile.Worksheets[0].Pictures.Count - 1];
                // Row height and column width are set in pixels from the inserted picture, so the
                // cells grow to show it.
                excelFile.Worksheets[0].Cells.SetRowHeightPixel(rowIndex, pic.Height);
                if (nMaxColWidth < pic.Width)
                {
                    nMaxColWidth = pic.Width;
                }
                excelFile.Worksheets[0].Cells.SetColumnWidthPixel(0, nMaxColWidth);
            }
        }
        /// <summary>
        /// Copies source to dest and overwrites any existing file. The destination folder is
        /// created first when the path names one. Failures are swallowed, so callers cannot tell
        /// whether the copy happened.
        /// </summary>
        private static void copyFileCMD(string source, string dest)
        {
            try
            {
                string targetFolder = Path.GetDirectoryName(dest);
                if (!string.IsNullOrEmpty(targetFolder) && !Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
                File.Copy(source, dest, true);
            }
            catch { }
        }
        /// <summary>
        /// Runs the command through cmd.exe with /S /C in a hidden window. It waits for the process
        /// to end and then returns everything it wrote to standard output.
        /// </summary>
        private static string cmdOut(string command)
        {
            //实例一个Process类，启动一个独立进程   
            Process p = Process.Start(new ProcessStartInfo("cmd.exe", "/S /C " + command) { CreateNoWindow = true, UseShellExecute = false, RedirectStandardOutput = true, WindowStyle = ProcessWindowStyle.Hidden });

            p.Start();
            p.WaitForExit();
            return p.StandardOutput.ReadToEnd();
        }
        /// <summary>
        /// 执行CMD命令。
        /// 不显示命令窗口。
        /// </summary>
        /// <param name="command">要执行的命令</param>
        public static void ExecuteCMDMath(string command, string folder = "")
        {
            // The command runs on its own thread, but Join blocks the caller until cmd.exe exits,
            // so the call is synchronous.
            Thread wait = new Thread(delegate ()
            {
                Process process = Process.Start(new ProcessStartInfo("cmd.exe", "/S /C " + command)
                {
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                });
                process.WaitForExit();
            });
            wait.Start();
            wait.Join();
        }
        /// <summary>
        /// Swaps ASCII square brackets for full-width 【】. Text without brackets cannot upset
        /// iniWrite, which ends section bodies at '[' or ']' and drops lines that contain '['.
        /// </summary>
        private static string ReplaceFileNameStr(string strFileName)
        {
            strFileName = strFileName.Replace(@"[", @"【");
            strFileName = strFileName.Replace(@"]", @"】");
            return strFileName;
        }
        /// <summary>
        /// Splits an entry such as "5-13:0" into page text "5-13" and degree 0. A missing or
        /// non-numeric degree gives 0, and parts after the second separator are ignored.
        /// </summary>
        private static void AnalyzeRotateInfoSplitStr(string strSetting, char cSeparator, out string strPageSet, out int nRotateDegree)
        {
            strPageSet = string.Empty;
            nRotateDegree = 0;
            if (string.IsNullOrEmpty(strSetting))
            {
                return;
            }
            string[] settingParts = strSetting.Split(new char[] { cSeparator });
            for (int i = 0; i < settingParts.Length; i++)
            {
                switch (i)
                {
                    case 0:  // 페이지 범위
                        strPageSet = settingParts[i];
                        break;
                    case 1:  // 회전 각도
                        // TryParse writes 0 on failure, so a bad degree becomes 0 rather than an
                        // error.
                        int.TryParse(settingParts[i], out nRotateDegree);
                        break;
                }
            }
        }

        /// <summary>
        /// Converts pdfFile to a Word file at outPath. Each ';'-separated page group is passed to
        /// CwordPage with a share of a 5-99 progress span. The document passed in is disposed at
        /// the end. Errors set intResult to -1 and return without throwing.
        /// </summary>
        private static void ToWord(Aspose.Pdf.Document pdfFile, string outPath, string iniPath, string pageRange, string tempFolder, string fileExt, string filePwd, string waterPath, int progStart = 5, int progEnd = 100)
        {
            try
            {
                // Flow mode with 300 dpi images. Bullets are not recognised, adjacent background
                // images are not merged, and a return is added at each line end.
                Aspose.Pdf.DocSaveOptions docXOptions = new Aspose.Pdf.DocSaveOptions();
                docXOptions.Format = DocSaveOptions.DocFormat.DocX;
                docXOptions.RecognizeBullets = false;
                docXOptions.AddReturnToLineEnd = true;
                docXOptions.TryMergeAdjacentSameBackgroundImages = false;
                docXOptions.Mode = DocSaveOptions.RecognitionMode.Flow;
                docXOptions.ImageResolutionX = 300;
                docXOptions.ImageResolutionY = 300;
                if (pageRange == null) pageRange = string.Empty;
                // An empty range gives one empty group, which falls back to all pages below.
                string[] pageSet = pageRange.Split(new char[] { ';' });
                for (int i = 0; i < pageSet.Length; i++)
                {
                    // Integer division splits 95 points across the groups. Example: 3 groups gives
                    // 95/3 = 31, so the spans are 5-36, 36-67 and 67-98. A single group gives
                    // 5-100, which is clamped to 99.
                    progStart = 95 / pageSet.Length * i + 5;         // 现在開始進度確定（基本传进来5，本身预留10）
                    progEnd = 95 / pageSet.Length * (i + 1) + 5;     // 次回終了進度確定（基本传进来5，本身预留10）
                    if (progEnd >= 100) progEnd = 99;
                    var nTotalPages = pdfFile.Pages.Count;
                    var pageList = GetPage(pageSet[i], nTotalPages);
                    if (pageList == null || pageList.Count < 1)
                    {
                        pageList = new List<int>();  // パラメータが指定されていない場合は入力チェックが不要なため、全ページ指定と見なす
                        for (int j = 1; j <= nTotalPages; j++)
                        {
                            pageList.Add(j);
                        }
                    }
                    // Each group is converted by CwordPage, which saves to the same outPath.
                    CwordPage(pdfFile, docXOptions, outPath, iniPath, pageList, tempFolder, fileExt, filePwd, waterPath, progStart, progEnd);
                }
                try
                {
                    // The caller's document is released here, so it must not be used after ToWord
                    // returns.
                    if (pdfFile != null)
                    {
                        pdfFile.FreeMemory();
                        pdfFile.Dispose();
                    }
                }
                catch { }
            }
            catch (Exception e)
            {
                Console.WriteLine("wordddd" + e.Message + "-----");
                intResult = -1;
                return;
            }
        }
        /// <summary>
        /// Converts the pages in pageList to a Word file in three passes. It copies them into
        /// 50-page temp PDFs, converts each page of those to DOCX in memory and joins each batch
        /// into a temp DOCX, then appends all batch DOCX files into the final document. Temp files
        /// go under tempFolder with one GUID prefix and are deleted as they are merged.
        /// </summary>
        private static void CwordPage(Aspose.Pdf.Document pdfDoc, DocSaveOptions docXOptions, string outPath, string iniPath,
            List<int> pageList, string tempFolder, string fileExt, string filePwd, string waterPath, int progStart = 0, int progEnd = 100)
        {
            Aspose.Words.Document doc = new Aspose.Words.Document();
            int nCount = pageList.Count;
            // Number of 50-page batches, rounded up. Example: 120 pages gives 3.
            int pageTime = (int)Math.Ceiling(nCount / 50.0);//50页为一次循环
            if (!Directory.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            //  所有操作都在文件夹内
            string tempPrefix = Path.Combine(tempFolder, String.Format("temp{0:N}_", Guid.NewGuid()));//文件名GUID
            int totalPage = 0;
            for (int i = 1; i <= pageTime; i++)
            {//以50页为单位切分pdf，每50页与之前导出为xml的方式相同
                int startpagecount = (i - 1) * 50;
                int endpagecount = i * 50 > nCount ? nCount : i * 50;
                //word 最多50页

                var pdfdocT = new Aspose.Pdf.Document();//50页
                // j indexes pageList, not the PDF, so the batch holds the requested pages in list
                // order.
                for (int j = startpagecount; j < endpagecount; j++)
                {
                    try
                    {
                        // A page number the Pages indexer rejects throws and is skipped, which
                        // shortens that batch.
                        int nPageNumber = pageList[j];//50*(i-1) + j
                        var pageobj = pdfDoc.Pages[nPageNumber];
                        pdfdocT.Pages.Add(pageobj);

                        pageobj.FreeMemory();
                        pageobj.Dispose();
                    }
                    catch { }
                }

                // Writing the batch to disk and reopening it below limits how much of the source
                // stays loaded at once.
                pdfdocT.Save(String.Format("{0}pdf_{1}.pdf", tempPrefix, i));
                pdfdocT.FreeMemory();
                pdfdocT.Dispose();

            } 

            // Reused for every batch. Its nodes are removed at the start of each pass, so the docx
            // of one batch does not carry pages from the last.
            Aspose.Words.Document sectionDoc = new Aspose.Words.Document();
            for (int i = 1; i <= pageTime; i++)
            {
                // Removing every node, including the default empty section, means the first
                // appended page is not preceded by a blank section.
                foreach (Node n in sectionDoc.ChildNodes.ToArray())
                {
                    n.Remove();
                }
                Aspose.Pdf.Document pdfdocT = new Aspose.Pdf.Document(String.Format("{0}pdf_{1}.pdf", tempPrefix, i));
                int totalPageTime = pdfdocT.Pages.Count;

                FileStream tempfile = new FileStream(String.Format("{0}{1}.docx", tempPrefix, i), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                totalPage = totalPage + totalPageTime;

                Aspose.Pdf.Document pdfdoc = new Aspose.Pdf.Document();
                for (int j = 1; j <= totalPageTime; j++)
                {
                    // Clears the one-page work document, so each Save below converts just the
                    // current page.
                    pdfdoc.Pages.Delete();
                    Aspose.Pdf.Page page = pdfdocT.Pages[j];
                    pdfdoc.Pages.Add(page);
                    // Starts with 8 MiB of capacity, so typical page conversions need not grow the
                    // stream.
                    MemoryStream buffer = new MemoryStream(8388608);
                    try
                    {
                        pdfdoc.Save(buffer, docXOptions);
                        pdfdoc.FreeMemory();
                    }
                    catch
                    {
                        // When a page fails to convert, the empty Words document is saved instead,
                        // so the page becomes blank rather than stopping the batch.
                        doc.Save(buffer, Aspose.Words.SaveFormat.Docx);
                    }
                    Aspose.Words.Document doctemp = new Aspose.Words.Document(buffer);

                    // Pages are appended in order with their own formatting, so each converted
                    // page keeps its look.
                    sectionDoc.AppendDocument(doctemp, ImportFormatMode.KeepSourceFormatting);

                    buffer.Close();
                    buffer.Dispose();
                    page.FreeMemory();

                }
                sectionDoc.Save(tempfile, Aspose.Words.SaveFormat.Docx);

                tempfile.Flush();
                tempfile.Close();
                tempfile.Dispose();
                pdfdocT.FreeMemory();
                pdfdocT.Dispose();
                pdfdoc.FreeMemory();
                pdfdoc.Dispose();
            }

            // Cleared for the same reason as sectionDoc: with no default section, the output
            // starts with the first batch's content.
            Aspose.Words.Document newDoc = new Aspose.Words.Document();
            foreach (Node n in newDoc.ChildNodes.ToArray())
            {
                n.Remove();
            }
            for (int i = 1; i <= pageTime; i++)
            {
                string tempWord = String.Format("{0}{1}.docx", tempPrefix, i);
                string tempPdf = String.Format("{0}pdf_{1}.pdf", tempPrefix, i);
                FileStream TempWordStream = new FileStream(tempWord, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Aspose.Words.Document doctemp = new Aspose.Words.Document(TempWordStream);
                // Batches are appended in order, then their DOCX and PDF temp files are deleted.
                newDoc.AppendDocument(doctemp, ImportFormatMode.KeepSourceFormatting);

                TempWordStream.Close();
                TempWordStream.Dispose();
                if (File.Exists(tempWord))
                {
                    File.Delete(tempWord);
                }
                if (File.Exists(tempPdf))
                {
                    File.Delete(tempPdf);
                }
            }
            // Non-empty waterPath appends that Word file at the end of the document. ToWord passes
            // "" from this program, so nothing is added.
            if (waterPath != "")
            {
                FileStream waterstream = new FileStream(waterPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Aspose.Words.Document waterdoc = new Aspose.Words.Document(waterstream);
                newDoc.AppendDocument(waterdoc, ImportFormatMode.KeepSourceFormatting);
            }
            // The .doc and .wps extensions get the binary Doc format. Any other path is saved with
            // the format its extension implies.
            if (outPath.ToLower().EndsWith(".doc") || outPath.ToLower().EndsWith(".wps"))
            {
                newDoc.Save(outPath, Aspose.Words.SaveFormat.Doc);
            }
            else
            {
                newDoc.Save(outPath);
            }
        }

        /// <summary>
        /// Renders each selected page of pdfFile to its own image file and lists each path in
        /// iniPath under [outputfiles] as file_0, file_1, ... in list order. Kind 3 uses Quality as
        /// the dpi; any other kind uses 300 dpi. Both are parsed with int.Parse, so non-numeric
        /// text throws to the caller. Ends by setting intResult to 0.
        /// </summary>
        private static void PDFCIMG(Aspose.Pdf.Document pdfFile, string fileOutPath, string pageRange, string fileExt, string Quality, string Kind, string iniPath, int progStart = 0, int progEnd = 100)
        {
            int kind = int.Parse(Kind);
            int quality = int.Parse(Quality);
            Aspose.Pdf.Devices.Resolution resolution;
            // Example: Kind "3" and Quality "150" render at 150 dpi. CPdfRotate passes "0", "0",
            // giving 300 dpi.
            if (kind == 3)
            {
                resolution = new Aspose.Pdf.Devices.Resolution(quality);
            }
            else
            {
                resolution = new Aspose.Pdf.Devices.Resolution(300);
            }

            // One device is created per supported format up front, even though only the one
            // matching fileExt is used.
            Aspose.Pdf.Devices.BmpDevice bmpDevice = new Aspose.Pdf.Devices.BmpDevice(resolution);
            Aspose.Pdf.Devices.EmfDevice emfDevice = new Aspose.Pdf.Devices.EmfDevice(resolution);
            Aspose.Pdf.Devices.GifDevice gifDevice = new Aspose.Pdf.Devices.GifDevice(resolution);
            Aspose.Pdf.Devices.JpegDevice jpegDevice = new Aspose.Pdf.Devices.JpegDevice(resolution, 100);
            Aspose.Pdf.Devices.PngDevice pngDevice = new Aspose.Pdf.Devices.PngDevice(resolution);
            Aspose.Pdf.Devices.TiffDevice tiffDevice = new Aspose.Pdf.Devices.TiffDevice(resolution);

            int nCount = pdfFile.Pages.Count;
            if (nCount == 0)
            {
                intResult = -1;
                return;
            }
            // Pages may be separated by ';' or ',' because ';' is turned into ','. Empty or
            // unparsable text means every page.
            var pageList = GetPage(pageRange.Replace(";", ","), nCount);
            if (pageList == null || pageList.Count < 1)
            {
                pageList = new List<int>();  // パラメータが指定されていない場合は入力チェックが不要なため、全ページ指定と見なす
                for (int j = 1; j <= nCount; j++)
                {
                    pageList.Add(j);
                }
            }
            for (int i = 0; i < pageList.Count; i++)
            {
                int temppageNum = pageList[i];//原pdf页号
                                              //saveName=（原名+页号）
                string saveName = string.Format("{0}_{1}", fileOutPath, temppageNum);
                string outPath = "";
                // fileExt is matched exactly. An unlisted value such as "jpeg" writes no file and
                // no INI entry for any page.
                switch (fileExt)
                {
                    case "bmp":
                        outPath = saveName + ".bmp";
                        bmpDevice.Process(pdfFile.Pages[temppageNum], outPath);
                        // The key number is the list position i, not the page number used in the
                        // file name.
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "emf":
                        outPath = saveName + ".emf";
                        emfDevice.Process(pdfFile.Pages[temppageNum], outPath);
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "gif":
                        outPath = saveName + ".gif";
                        gifDevice.Process(pdfFile.Pages[temppageNum], outPath);
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "jpg":
                        outPath = saveName + ".jpg";
                        jpegDevice.Process(pdfFile.Pages[temppageNum], outPath);
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "png":
                        outPath = saveName + ".png";
                        pngDevice.Process(pdfFile.Pages[temppageNum], outPath);
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "tif":
                        outPath = saveName + ".tif";
                        // The TIFF device takes the document and a page range, so the range is set
                        // to start and end on the same page.
                        tiffDevice.Process(pdfFile, temppageNum, temppageNum, outPath);
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        break;
                    case "wmf":
                        outPath = saveName + ".wmf";
                        // WMF is made by rendering a BMP, converting it through System.Drawing,
                        // then deleting the BMP. A failed delete is ignored.
                        bmpDevice.Process(pdfFile.Pages[temppageNum], saveName + ".bmp");
                        System.Drawing.Bitmap oBitmap = new System.Drawing.Bitmap(saveName + ".bmp");
                        oBitmap.Save(outPath, System.Drawing.Imaging.ImageFormat.Wmf);
                        oBitmap.Dispose();
                        iniWrite(iniPath, "outputfiles", "file_" + i.ToString(), outPath, "");
                        try { File.Delete(saveName + ".bmp"); }
                        catch { }
                        break;
                }
            }
            // Success overwrites any earlier value of the shared exit code.
            intResult = 0;
            return;
        }
        /// <summary>
        /// Parses text like "1-3,5" into distinct page numbers in first-seen order. Ranges may be
        /// reversed ("6-2" means 2-6), and count -1 removes the upper bound. Example with count 4:
        /// "1-3,5,2" gives [1,2,3]. Returns null for empty text or on any exception.
        /// </summary>
        private static List<int> GetPage(string pageSet, int count)
        {
            if (string.IsNullOrEmpty(pageSet)) return null;
            List<int> pageList = new List<int>();
            try
            {
                string[] Pages = pageSet.Split(',');
                for (int k = 0; k < Pages.Length; k++)
                {
                    int page = 0;
                    // A token without '-' that parses as a number is a single page. Only the upper
                    // bound is checked, so "0" or a negative number is kept.
                    if (!Pages[k].Contains("-") && int.TryParse(Pages[k].Trim(), out page))
                    {
                        // Pages above count are dropped without error.
                        if (count == -1 || page <= count)
                        {
                            if (!pageList.Contains(page))
                            {
                                pageList.Add(page);
                            }
                        }
                    }
                    else
                    {
                        //頁番号指定が3-10の場合
                        int startPage = 0, endPage = 0;
                        // Any other token takes this branch. A token with no '-' at all, such as
                        // "abc", has no second part, and reading it throws, which makes the whole
                        // call return null.
                        string[] strTemp = Pages[k].Split('-');
                        int.TryParse(strTemp[0], out startPage);
                        int.TryParse(strTemp[1], out endPage);
                        // Unparsable ends become 0 before the swap. Example: "3-" reads as 3 and
                        // 0, is swapped to 0-3 and yields pages 1, 2 and 3.
                        if (startPage >= endPage)
                        {
                            int temp = startPage;
                            startPage = endPage;
                            endPage = temp;
                        }

                        for (int rangePage = startPage; rangePage <= endPage; rangePage++)
                        {
                            // Range pages must be at least 1 and no higher than count unless count
                            // is -1. Pages already listed are not added again.
                            if (rangePage > 0 && (rangePage <= count || count == -1))
                                if (!pageList.Contains(rangePage)) pageList.Add(rangePage);
                        }

                    }
                }
            }
            catch
            {
                // Any parse error discards everything parsed so far, not just the bad token.
                return null;
            }
            return pageList;
        }
        /// <summary>
        /// Applies one license file to the PDF, Words, Slides and Cells libraries in that order.
        /// Any failure is swallowed, so the program continues and the libraries after the failing
        /// one get no license.
        /// </summary>
        private static void License()
        {
            // The license path is built from the program's base directory, not the working
            // directory.
            string libPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libssh.dll");
            try
            {
                Aspose.Pdf.License pdfLicense = new Aspose.Pdf.License();
                pdfLicense.SetLicense(libPath);

                Aspose.Words.License wordsLicense = new Aspose.Words.License();
                wordsLicense.SetLicense(libPath);

                Aspose.Slides.License slidesLicense = new Aspose.Slides.License();
                slidesLicense.SetLicense(libPath);

                Aspose.Cells.License closeLincens = new Aspose.Cells.License();
                closeLincens.SetLicense(libPath);
            }
            catch (Exception)
            {
            }
        }
    }
}
