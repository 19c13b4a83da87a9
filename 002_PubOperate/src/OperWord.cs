/*
 * Creates, appends to, converts and watermarks Word files through the Aspose.Words DocumentBuilder
 * and shape APIs. Each public method loads or creates a Document, edits it, and saves it back to
 * the given path, so nothing is kept between calls. Text methods share the same formatting: left
 * alignment, 12-point line spacing and size, a fixed East Asian font name, and 1-point character
 * spacing. Every public method returns 1 on success and 0 when an exception is caught. AddWater
 * relies on InsertWatermarkIntoHeader to place a copy of one watermark paragraph into each
 * section's headers.
 */
using System;
using System.Text;
using Aspose.Words;
using System.IO;
using Aspose.Words.Drawing;
using Aspose.Words.Rendering;
using System.Drawing;


namespace PubOperate
{
    /// <summary>
    /// 功能：Word操作相关
    /// </summary>
    public class OperWord
    {
        /// <summary>
        /// Holds no state, so one instance can be reused for any number of files and calls.
        /// </summary>
        public OperWord()
        {
        }

       

        /// <summary>
        ///  追加文字内容到Word文件，使用Aspose.Words组建实现
        /// </summary>
        /// <param name="sWordFile">Word文件</param>
        /// <param name="sTxt">追加的内容</param>
        public int AddTxt(string sWordFile, string sTxt)
        {
            try
            {
                Document doc;
                // A missing file is not an error here; a blank document is created and saved to
                // that path.
                if (File.Exists(sWordFile))
                {
                    doc = new Document(sWordFile);
                }
                else
                {
                    doc = new Document();
                }
                DocumentBuilder builder = new DocumentBuilder(doc);
                // Puts the cursor after the last existing content, so the text is added to the end
                // of the document.
                builder.MoveToDocumentEnd();

                ////设置追加文字的对齐段落属性
                ParagraphFormat format = builder.ParagraphFormat;
                // These formats apply only to text written after this point; existing content
                // keeps its own formatting.
                format.Alignment = ParagraphAlignment.Left;
                format.LineSpacing = 12;

                //设置追加文字的字体属性
                Aspose.Words.Font font = builder.Font;
                font.Size = 12;//字体大小
                font.NameFarEast = "宋体";
                font.Spacing = 1;//字符间距

                //追加新内容
                builder.Write(sTxt);

                // Overwrites the source file in place. Any failure in loading, writing or saving
                // returns 0 instead of throwing.
                doc.Save(sWordFile);
                return 1;
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// 在新的一页追加文字
        /// </summary>
        /// <param name="sWordFile">Word文件</param>
        /// <param name="sTxt">追加的内容</param>
        public int newPageAddTxt(string sWordFile, string sTxt)
        {
            try
            {
                // The flag is taken before loading so that a new file does not start with an empty
                // first page.
                bool isNewWord = ! File.Exists(sWordFile);

                Document doc;
                if (isNewWord)
                {
                    doc = new Document();
                }
                else
                {
                    doc = new Document(sWordFile);
                }
                DocumentBuilder builder = new DocumentBuilder(doc);
                // A page break is inserted only into an existing document. A new document already
                // starts at the top of its first page.
                if (!isNewWord)
                {
                    builder.MoveToDocumentEnd();
                    builder.InsertBreak(BreakType.PageBreak);
                }
                //设置追加文字的对齐段落属性
                ParagraphFormat format = builder.ParagraphFormat;
                format.Alignment = ParagraphAlignment.Left;
                format.LineSpacing = 12;

                //设置追加文字的字体属性
                Aspose.Words.Font font = builder.Font;
                font.Size = 12;
                font.NameFarEast = "宋体";
                font.Spacing = 1;

                //追加新内容
                builder.Write(sTxt);

                doc.Save(sWordFile);
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 将文本（txt）文件转为Word（doc）文件
        /// </summary>
        /// <param name="sTxtFile">txt文件名</param>
        /// <param name="sWordFile">word文件名</param>
        /// <returns></returns>
        public int textFileToWord(string sTxtFile,string sWordFile)
        {

            // The check runs outside the try block, so a missing source file prints a console
            // message as well as returning 0.
            if (! File.Exists(sTxtFile))
            {
                Console.WriteLine("未发现文件：" + sTxtFile);
                return 0;
            }

            try
            {
                //doc对象
                Document doc = new Document();

                //DocumentBuilder 文档构建器实例
                DocumentBuilder builder = new DocumentBuilder(doc);

                //段落格式对象
                ParagraphFormat format = builder.ParagraphFormat;
                format.Alignment = ParagraphAlignment.Left;
                format.LineSpacing = 12;

                //字符格式对象
                Aspose.Words.Font font = builder.Font;
                font.Size = 12;
                font.NameFarEast = "宋体";
                font.Spacing = 1;


                //构建追加打开文本，逐行追加
                StreamReader sr = new StreamReader(sTxtFile, Encoding.Default);
                string line = "";
                // Writeln ends a paragraph after each line. For example, a three-line text file
                // becomes three paragraphs. An empty file produces no lines and gives a document
                // with no added text.
                while ((line = sr.ReadLine()) != null)  //while开始
                {
                    builder.Writeln(line);
                }  //while结束
                sr.Close();
                
                //保存为Word格式
                doc.Save(sWordFile);

                return 1;
            }
            catch
            {
                return 0;
            }
        }



        /// <summary>
        /// 新建Word文档
        /// </summary>
        /// <param name="sWordFile">word文件</param>
        /// <param name="sTxt">添加行的文本</param>
        /// <returns></returns>
        public int CreateWord(string sWordFile,string sTxt="")
        {
            try
            {
                Document doc = new Document();
                // An empty string skips the builder and saves a blank document. Any existing file
                // at the path is replaced.
                if (sTxt != "")
                {
                    DocumentBuilder builder = new DocumentBuilder(doc);
                    ParagraphFormat format = builder.ParagraphFormat;
                    format.Alignment = ParagraphAlignment.Left;
                    format.LineSpacing = 12;

                    Aspose.Words.Font font = builder.Font;
                    font.Size = 12;
                    font.NameFarEast = "宋体";
                    font.Spacing = 1;

                    builder.Writeln(sTxt);
                }

                doc.Save(sWordFile);
                return 1;
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// 追加文本的水印
        /// </summary>
        /// <param name="sWordFile">Word文件</param>
        /// <param name="sWater">追加的水印文本</param>
        /// <returns></returns>
        public int AddWater(string sWordFile,string sWater)
        {
            // A null or empty watermark leaves the file untouched but still reports success.
            if (string.IsNullOrEmpty(sWater))
            {
                return 1;
            }

            try
            {
                // Unlike the text methods, this one requires the file to exist; loading a missing
                // file throws and returns 0.
                Document doc = new Document(sWordFile);
                Shape textWatermark = new Shape(doc, ShapeType.TextPlainText);

                //设置水印信息
                var pageInfo = doc.GetPageInfo(0);
                textWatermark.TextPath.Text = sWater;
                textWatermark.TextPath.FontFamily = "Arial";
                // The size comes from the first page only. For example, a page 595 points wide
                // gives a shape 595 wide and 297.5 high, and that size is used on every section.
                textWatermark.Width = pageInfo.SizeInPoints.Width;
                textWatermark.Height = pageInfo.SizeInPoints.Width / 2;
                textWatermark.Rotation = -40;
                textWatermark.Fill.Color = Color.Gray;
                textWatermark.StrokeColor = Color.Black;
                // Page-relative positioning with centre alignment keeps the rotated text centred
                // on the page whatever the margins are.
                textWatermark.RelativeHorizontalPosition = RelativeHorizontalPosition.Page;
                textWatermark.RelativeVerticalPosition = RelativeVerticalPosition.Page;
                textWatermark.WrapType = WrapType.None;
                textWatermark.VerticalAlignment = VerticalAlignment.Center;
                textWatermark.HorizontalAlignment = HorizontalAlignment.Center;

                //加入水印信息
                Paragraph watermarkPara = new Paragraph(doc);
                watermarkPara.AppendChild(textWatermark);
                // The primary, first-page and even-page headers all get a copy, so the watermark
                // can appear on every kind of page the section uses.
                foreach (Section sect in doc.Sections)
                {
                    InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderPrimary);
                    InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderFirst);
                    InsertWatermarkIntoHeader(watermarkPara, sect, HeaderFooterType.HeaderEven);
                }

                doc.Save(sWordFile);
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Appends a deep copy of the watermark paragraph to one header of a section, creating that
        /// header if it is missing. Existing header content is kept, so running AddWater again adds
        /// a second watermark.
        /// </summary>
        private static void InsertWatermarkIntoHeader(Paragraph watermarkPara, Section sect, HeaderFooterType headerType)
        {
            HeaderFooter header = sect.HeadersFooters[headerType];

            if (header == null)
            {
                // There is no header of the specified type, create one.
                header = new HeaderFooter(sect.Document, headerType);
                sect.HeadersFooters.Add(header);
            }

            // A node can belong to only one parent, so each header needs its own deep clone of the
            // shared paragraph.
            header.AppendChild(watermarkPara.Clone(true));
        }

    }

   
}
