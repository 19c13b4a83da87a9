// Stand-in for the licence classes of Aspose.Words, Aspose.Cells and Aspose.Slides (paid
// libraries no registry here serves). Every licence is refused: none is made or looked for.
using System;

namespace Aspose.Words
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("No Aspose.Words licence is available: " + licenseName);
        }
    }
}

namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("No Aspose.Cells licence is available: " + licenseName);
        }
    }
}

namespace Aspose.Slides
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            throw new InvalidOperationException("No Aspose.Slides licence is available: " + licenseName);
        }
    }
}
