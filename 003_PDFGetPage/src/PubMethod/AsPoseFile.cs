/*
 * Opens a file by its extension as either an Aspose PDF document or an Aspose Words document, and
 * reports through ifopen whether that worked. The member not used for the file type is set to
 * null. When opening fails, the members keep their default empty documents.
 */
using System;

namespace PubMethod
{
    public class AsPoseFile
    {
        public Aspose.Pdf.Document pdfFile = new Aspose.Pdf.Document();
        public Aspose.Words.Document wordFile = new Aspose.Words.Document();
        public AsPoseFile(string filesPath, string iniPath,string filepwd, out bool ifopen)
        {
            ifopen = false;
            bool noIniFile = string.IsNullOrEmpty(iniPath);//未使用ini文件
            // Returns early only when the file is missing and iniPath is given. Without an ini
            // path, a missing file makes the FileStream throw, and the catch leaves ifopen false.
            if (!System.IO.File.Exists(filesPath) && !noIniFile)//未使用ini文件
            {
                return;
            }
            System.IO.FileStream tempFileStream = null;
            try
            {
                // FileShare.ReadWrite lets the file open while another process has it open for
                // writing. On success the stream is not closed here, because the document was
                // built on it.
                tempFileStream = new System.IO.FileStream(filesPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                #region 判断是否是pdf，进行不同方式
                switch (System.IO.Path.GetExtension(filesPath).ToLower())
                {
                    case ".pdf":
                        pdfFile = GetPDF(tempFileStream, filepwd);//此处用到filePwd
                        wordFile = null;
                        ifopen = true;
                        break;
                    case ".doc":
                    case ".docx":
                    case ".wps":
                        // pdfFile is cleared before GetWord runs, so if GetWord throws, pdfFile
                        // stays null and wordFile stays the default empty document.
                        pdfFile = null;
                        wordFile = GetWord(tempFileStream);
                        ifopen = true;
                        break;
                    default:
                        // Any other extension closes the stream and leaves ifopen false, with both
                        // members still the default empty documents.
                        tempFileStream.Dispose();
                        break;
                }
                #endregion
            }
            catch
            {
                tempFileStream?.Dispose();
            }
        }

        /// <summary>
        ///  打开PDF文档。
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filePwd"></param>
        /// <returns></returns>
        internal Aspose.Pdf.Document GetPDF(System.IO.Stream stream, string filePwd)
        {
            // A null password is turned into "", so the password constructor is always used.
            return new Aspose.Pdf.Document(stream, (string.IsNullOrEmpty(filePwd) ? "" : filePwd));
        }

        internal Aspose.Words.Document GetWord(System.IO.Stream stream)
        {
            return new Aspose.Words.Document(stream);
        }
    }
}
