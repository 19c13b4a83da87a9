// Stand-in for Aspose.Words (a paid library no registry here serves): only the members this suite
// calls. Placeholder until the office-formats work: every call refuses.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Words
{
    public enum SaveFormat { Doc, Docx }
    public enum ImportFormatMode { KeepSourceFormatting }

    public class Node
    {
        public void Remove() { }
    }

    public class Document : Node
    {
        public Document() { throw new NotSupportedException("Word output is not available yet."); }
        public Document(string fileName) : this() { }
        public Document(Stream stream) : this() { }
        public IEnumerable<Node> ChildNodes { get; }
        public void AppendDocument(Document source, ImportFormatMode mode) { }
        public void Save(Stream stream, SaveFormat format) { }
        public void Save(string fileName) { }
        public void Save(string fileName, SaveFormat format) { }
    }
}
