// Stand-in for Aspose.Cells (a paid library no registry here serves): only the members this suite
// calls, written from its callers, on ClosedXML. Indexes are 0-based, as in Aspose.Cells; every
// file is written in the .xlsx form, also under an .xls name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public enum SaveFormat { Xlsx }
    public enum PasteType { All }
    public enum AutoFitMergedCellsType { None }
    public enum AutoFitWrappedTextType { Paragraph }

    public class PasteOptions
    {
        public PasteType PasteType { get; set; }
        public bool SkipBlanks { get; set; }
        public bool OnlyVisibleCells { get; set; }
    }

    public class AutoFitterOptions
    {
        public AutoFitMergedCellsType AutoFitMergedCellsType { get; set; }
        public AutoFitWrappedTextType AutoFitWrappedTextType { get; set; }
        public bool OnlyAuto { get; set; }
    }

    public class Workbook : IDisposable
    {
        internal readonly XLWorkbook Book;

        /// <summary>A new workbook holds one empty sheet, Sheet1.</summary>
        public Workbook()
        {
            Book = new XLWorkbook();
            Book.Worksheets.Add("Sheet1");
        }

        /// <summary>Reads the stream from its start, wherever its position stands.</summary>
        public Workbook(Stream stream)
        {
            Book = new XLWorkbook(new MemoryStream(Aspose.Pdf.Document.ReadAll(stream)));
        }

        public WorksheetCollection Worksheets { get { return new WorksheetCollection(Book); } }

        public void Save(Stream stream, SaveFormat format)
        {
            Book.SaveAs(stream);
        }

        public void Save(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Book.SaveAs(fs);
            }
        }

        public void Dispose() { Book.Dispose(); }
    }

    public class WorksheetCollection
    {
        private readonly XLWorkbook book;

        internal WorksheetCollection(XLWorkbook book) { this.book = book; }

        public int Count { get { return book.Worksheets.Count; } }

        public Worksheet this[int index] { get { return new Worksheet(book, book.Worksheet(index + 1)); } }

        public Worksheet this[string name] { get { return new Worksheet(book, book.Worksheet(name)); } }

        public void Clear()
        {
            foreach (IXLWorksheet sheet in book.Worksheets.ToList())
            {
                sheet.Delete();
            }
        }

        public int Add()
        {
            int n = Count + 1;
            while (book.Worksheets.Contains("Sheet" + n))
            {
                n++;
            }
            return Add("Sheet" + n);
        }

        public int Add(string name)
        {
            book.Worksheets.Add(name);
            return Count - 1;
        }
    }

    public class Worksheet
    {
        private readonly XLWorkbook book;

        internal Worksheet(XLWorkbook book, IXLWorksheet sheet)
        {
            this.book = book;
            Sheet = sheet;
        }

        internal IXLWorksheet Sheet { get; private set; }

        public string Name { get { return Sheet.Name; } }

        public Cells Cells { get { return new Cells(Sheet); } }

        public PictureCollection Pictures { get { return new PictureCollection(Sheet); } }

        /// <summary>Makes this sheet a copy of source (cells, sizes and pictures), keeping its name and place.</summary>
        public void Copy(Worksheet source)
        {
            string name = Sheet.Name;
            int position = Sheet.Position;
            Sheet.Delete();
            Sheet = source.Sheet.CopyTo(book, name, position);
        }

        /// <summary>With OnlyAuto, rows whose height was set (it differs from the sheet's default) keep it.</summary>
        public void AutoFitRows(AutoFitterOptions options)
        {
            foreach (IXLRow row in Sheet.Rows().Where(r => !options.OnlyAuto || r.Height == Sheet.RowHeight))
            {
                row.AdjustToContents();
            }
        }

        /// <summary>OnlyAuto speaks of rows only: every column is fitted.</summary>
        public void AutoFitColumns(AutoFitterOptions options) { Sheet.Columns().AdjustToContents(); }
    }

    public class Cells
    {
        private readonly IXLWorksheet sheet;

        internal Cells(IXLWorksheet sheet) { this.sheet = sheet; }

        /// <summary>The used cells and the cells the sheet's pictures start in; A1 alone on an empty sheet.</summary>
        public Range MaxDisplayRange
        {
            get
            {
                IXLRange used = sheet.RangeUsed();
                List<IXLAddress> corners = sheet.Pictures.Select(p => p.TopLeftCell.Address).ToList();
                if (used != null)
                {
                    corners.Add(used.RangeAddress.FirstAddress);
                    corners.Add(used.RangeAddress.LastAddress);
                }
                if (corners.Count == 0)
                {
                    return new Range(sheet, 0, 0, 1, 1);
                }
                int firstRow = corners.Min(a => a.RowNumber), firstColumn = corners.Min(a => a.ColumnNumber);
                return new Range(sheet, firstRow - 1, firstColumn - 1, corners.Max(a => a.RowNumber) - firstRow + 1, corners.Max(a => a.ColumnNumber) - firstColumn + 1);
            }
        }

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new Range(sheet, firstRow, firstColumn, totalRows, totalColumns);
        }

        public void SetRowHeightPixel(int row, int pixels) { sheet.Row(row + 1).Height = pixels * 0.75; }

        /// <summary>Column widths count characters of 7 pixels plus 5 pixels of padding.</summary>
        public void SetColumnWidthPixel(int column, int pixels) { sheet.Column(column + 1).Width = Math.Max(0, (pixels - 5) / 7.0); }
    }

    public class Range
    {
        private readonly IXLWorksheet sheet;

        internal Range(IXLWorksheet sheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            this.sheet = sheet;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        private IXLRange XLRange { get { return sheet.Range(FirstRow + 1, FirstColumn + 1, FirstRow + RowCount, FirstColumn + ColumnCount); } }

        /// <summary>The width of the first column; setting it sets every column of the range.</summary>
        public double ColumnWidth
        {
            get { return sheet.Column(FirstColumn + 1).Width; }
            set { XLRange.Columns().ToList().ForEach(c => sheet.Column(c.ColumnNumber()).Width = value); }
        }

        /// <summary>The height of the first row; setting it sets every row of the range.</summary>
        public double RowHeight
        {
            get { return sheet.Row(FirstRow + 1).Height; }
            set { XLRange.Rows().ToList().ForEach(r => sheet.Row(r.RowNumber()).Height = value); }
        }

        /// <summary>Pastes source here: values, styles, row heights, column widths and the pictures that start in it.</summary>
        public void Copy(Range source, PasteOptions options)
        {
            source.XLRange.CopyTo(sheet.Cell(FirstRow + 1, FirstColumn + 1));
            for (int r = 0; r < source.RowCount; r++)
            {
                sheet.Row(FirstRow + r + 1).Height = source.sheet.Row(source.FirstRow + r + 1).Height;
            }
            for (int c = 0; c < source.ColumnCount; c++)
            {
                sheet.Column(FirstColumn + c + 1).Width = source.sheet.Column(source.FirstColumn + c + 1).Width;
            }
            foreach (ClosedXML.Excel.Drawings.IXLPicture picture in source.sheet.Pictures.ToList())
            {
                int row = picture.TopLeftCell.Address.RowNumber - 1 - source.FirstRow;
                int column = picture.TopLeftCell.Address.ColumnNumber - 1 - source.FirstColumn;
                if (row >= 0 && row < source.RowCount && column >= 0 && column < source.ColumnCount)
                {
                    sheet.AddPicture(new MemoryStream(picture.ImageStream.ToArray())).MoveTo(sheet.Cell(FirstRow + row + 1, FirstColumn + column + 1)).WithSize(picture.Width, picture.Height);
                }
            }
        }
    }

    public class PictureCollection
    {
        private readonly IXLWorksheet sheet;

        internal PictureCollection(IXLWorksheet sheet) { this.sheet = sheet; }

        public int Count { get { return sheet.Pictures.Count; } }

        public Drawing.Picture this[int index] { get { return new Drawing.Picture(sheet.Pictures.ElementAt(index)); } }

        /// <summary>
        /// Puts the picture with its top-left corner on the cell, scaled by the percentages; the
        /// stream is read from its start.
        /// </summary>
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
        {
            ClosedXML.Excel.Drawings.IXLPicture picture = sheet.AddPicture(new MemoryStream(Aspose.Pdf.Document.ReadAll(stream)));
            picture.MoveTo(sheet.Cell(upperLeftRow + 1, upperLeftColumn + 1));
            picture.WithSize(picture.OriginalWidth * widthScale / 100, picture.OriginalHeight * heightScale / 100);
            return Count - 1;
        }
    }
}

namespace Aspose.Cells.Drawing
{
    public class Picture
    {
        private readonly ClosedXML.Excel.Drawings.IXLPicture picture;

        internal Picture(ClosedXML.Excel.Drawings.IXLPicture picture) { this.picture = picture; }

        /// <summary>Width in pixels.</summary>
        public int Width { get { return picture.Width; } }

        /// <summary>Height in pixels.</summary>
        public int Height { get { return picture.Height; } }
    }
}
