// Stand-in for Microsoft PowerPoint interop: the Office tri-state flag passed to Presentations.Open.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse = 0
    }
}
