using System.Runtime.InteropServices;

public partial class InputFieldOnFocus
{
    // CLSID_FrameworkInputPane：Windows 的输入面板对象，实现 IFrameworkInputPane
    [ComImport, Guid("D5120AA3-46BA-44C5-822D-CA8092C1FC72")]
    class FrameworkInputPane
    {
    }
}
