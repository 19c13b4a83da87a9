namespace PDFGetPage
{
    partial class Program
    {
        /// <summary>
        /// Saves the document as a PowerPoint file, a slide a page. "ppt" is written in the same
        /// form as "pptx".
        /// </summary>
        private static void PDFtoPPT(Aspose.Pdf.Document pdfdoc, string outPath, string format)
        {
            Aspose.Pdf.PptxSaveOptions pptxOptions = new Aspose.Pdf.PptxSaveOptions();
            pdfdoc.Save(outPath, pptxOptions);
        }
    }
}
