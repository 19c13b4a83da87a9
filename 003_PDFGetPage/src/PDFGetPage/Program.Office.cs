using System;

namespace PDFGetPage
{
    partial class Program
    {
        /// <summary>Saves the document as a PowerPoint file; written in the office-formats work.</summary>
        private static void PDFtoPPT(Aspose.Pdf.Document pdfdoc, string outPath, string format)
        {
            throw new NotSupportedException("PowerPoint output is not available yet.");
        }
    }
}
