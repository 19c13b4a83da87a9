// Stand-in for Aspose.Cells (a paid library no registry here serves): only the members this suite
// calls. Placeholder until the office-formats work: every call refuses.
using System;
using System.IO;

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
        public Workbook() { throw new NotSupportedException("Excel output is not available yet."); }
        public Workbook(Stream stream) : this() { }
        public WorksheetCollection Worksheets { get; }
        public void Save(Stream stream, SaveFormat format) { }
        public void Save(string fileName) { }
        public void Dispose() { }
    }

    public class WorksheetCollection
    {
        public int Count { get; }
        public Worksheet this[int index] { get { return null; } }
        public Worksheet this[string name] { get { return null; } }
        public void Clear() { }
        public int Add() { return 0; }
        public int Add(string name) { return 0; }
    }

    public class Worksheet
    {
        public string Name { get; }
        public Cells Cells { get; }
        public PictureCollection Pictures { get; }
        public void Copy(Worksheet source) { }
        public void AutoFitRows() { }
        public void AutoFitColumns() { }
    }

    public class Cells
    {
        public Range MaxDisplayRange { get; }
        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns) { return null; }
        public void SetRowHeightPixel(int row, int pixels) { }
        public void SetColumnWidthPixel(int column, int pixels) { }
    }

    public class Range
    {
        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }
        public double ColumnWidth { get; set; }
        public double RowHeight { get; set; }
        public void Copy(Range source, PasteOptions options) { }
    }

    public class PictureCollection
    {
        public int Count { get; }
        public Drawing.Picture this[int index] { get { return null; } }
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale) { return 0; }
    }
}

namespace Aspose.Cells.Drawing
{
    public class Picture
    {
        public int Width { get; }
        public int Height { get; }
    }
}
