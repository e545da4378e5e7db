/*
 * Prepares working folders under Profile in the current directory and lets the user pick a PDF or
 * PowerPoint file through the native Windows open-file dialog. Up_SelectFle first runs
 * InitAndCheck(false), which empties Temp but leaves DocImages alone. It then starts a background
 * thread running Up_selectfile, unless the static working flag shows one is still busy, and passes
 * the caller's callback as the thread argument. That thread fills an OpenFileName structure, calls
 * GetOpenFileName from Comdlg32.dll, walks the returned buffer into a list of strings and frees
 * the buffer. OpenFileName and OpenFileDialog are the interop declarations the dialog call relies
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using LordeTra;
using LordeTra.Phone;
using System.Threading;
namespace LordeTra.Phone
{   
    public class OfficeFileUpload
    {
        /// <summary>
        /// Only one dialog thread is tracked. working is set before the thread starts and cleared
        /// when Up_selectfile finishes, so Up_SelectFle calls made in between start nothing.
        /// </summary>
        private static Thread _thread = null;
        private static bool working;

        private static string m_fileSaveDir = string.Empty;
        private static string m_bookPdfDir = string.Empty;

        /// <summary>
        /// 文件保存路径
        /// </summary>
        public static string fileSaveDir
        {
            get
            {
                // The path is built once, from the current directory at first access, so later
                // changes of Environment.CurrentDirectory do not move it.
                if (string.IsNullOrEmpty(m_fileSaveDir))
                {
                    m_fileSaveDir = Environment.CurrentDirectory + "/Profile" +"/Temp";
                }
                return m_fileSaveDir;
            }
        }
        /// <summary>
        /// 转换过后的图片保存目录
        /// </summary>
        public static string bookPdfDir
        {
            get
            {
                // Cached the same way as fileSaveDir, so it also keeps the directory seen at first
                // access.
                if (string.IsNullOrEmpty(m_bookPdfDir))
                {
                    m_bookPdfDir = Environment.CurrentDirectory + "/Profile" + "/DocImages";
                }
                return m_bookPdfDir;
            }
        }


        private static string fileRoot = string.Empty;
        //初始化文件
        public static void InitAndCheck(bool needDelBook)
        {
            // Profile is ensured first because Temp and DocImages below are its subfolders.
            fileRoot = Environment.CurrentDirectory + "/Profile" ;

            if (!System.IO.Directory.Exists(fileRoot))
            {
                System.IO.Directory.CreateDirectory(fileRoot);
            }
                
            // Temp is deleted with all its contents on every call and then recreated empty, so
            // nothing stored in it survives the next call.
            if (System.IO.Directory.Exists(fileSaveDir))
            {
                System.IO.Directory.Delete(fileSaveDir, true);
            }
            System.IO.Directory.CreateDirectory(fileSaveDir);
            // DocImages is wiped only when needDelBook is true. Otherwise existing converted
            // images are kept, and a missing folder is simply created.
            if (!System.IO.Directory.Exists(bookPdfDir))
            {
                System.IO.Directory.CreateDirectory(bookPdfDir);
            }
            else
            {
                if (needDelBook)
                {
                    System.IO.Directory.Delete(bookPdfDir, true);
                    System.IO.Directory.CreateDirectory(bookPdfDir);
                }
                else
                {
                    return;
                }

            }
        }

        //选择文件
        public static void Up_SelectFle(Action<bool, string,string[]> callback)
        {
            // This runs before the working check, so Temp is emptied even when a dialog thread is
            // already open and no new thread is started.
            InitAndCheck(false);
            if (!working)
            {
                if (_thread != null)
                {
                    _thread.Abort();
                }

                working = true;
                _thread = new Thread(Up_selectfile);
                // The callback travels as the thread argument and is cast back in Up_selectfile.
                _thread.Start(callback);
            }
        
        }
        private static ParameterizedThreadStart lu;
        private static void Up_selectfile(System.Object o)
        {
            // A null or differently typed argument skips the dialog entirely and only clears
            // working.
            Action<bool, string, string[]> action = o as Action<bool, string, string[]>;
            if (action != null)
            {
                //获取项目工程根目录
                string dir = Environment.CurrentDirectory;

                LordeTra.OpenFileName ofn = new LordeTra.OpenFileName();

                // The native call reads this size to validate the structure, so it must be set
                // before the call.
                ofn.structSize = Marshal.SizeOf(ofn);

                // Passing the main window handle makes the dialog owned by the application window.
                ofn.dlgOwner = SingletonClass<FrameStateMgr>._Instance.GetMainHandle();

                //打开文件格式
                ofn.filter = "Pdf File(*.pdf)\0*.pdf\0PPT File(*.ppt;*.pptx)\0*.ppt;*.pptx\0";

                // 1024 null characters give an empty, writable buffer that the dialog fills in.
                // maxFile below is given the same length so the dialog knows how much room it has.
                string fileStr = new string(new char[1024]);
                ofn.file = Marshal.StringToBSTR(fileStr);
                IntPtr buffer = ofn.file; // the walk below moves ofn.file; the buffer is freed at the end
                ofn.maxFile = fileStr.Length;//必须设置，告诉文件选择面板返回文件名字符串的长度，否则面板是不会返回文件名的。

                // fileTitle receives only the file name and extension, limited to 64 characters by
                // maxFileTitle.
                ofn.fileTitle = new string(new char[64]);

                ofn.maxFileTitle = ofn.fileTitle.Length;

                ofn.initialDir = dir;

                ofn.title = "Import New File";

                ofn.defExt = "ppt";//显示文件的类型
                                   //注意 一下项目不一定要全选 但是0x00000008项不要缺少
                ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;

                // This returns false when the user cancels or the dialog fails. In that case no
                // list is built, but the buffer is still freed below.
                if (LordeTra.OpenFileDialog.GetOpenFileName(ofn))
                {

                    List<string> selectFiles = new List<string>();
                    // The buffer holds consecutive null-terminated UTF-16 strings, and reading
                    // stops at the first empty one. Each step moves two bytes per character plus
                    // two for the terminator, so a five-character name advances the address by 12
                    // bytes.
                    long tmpSL = ofn.file.ToInt64();
                    string tmpS = Marshal.PtrToStringAuto(ofn.file);
                    while (tmpS.Length > 0)
                    {
                        selectFiles.Add(tmpS);
                        tmpSL += (tmpS.Length * 2 + 2);
                        ofn.file = (IntPtr)tmpSL;
                        tmpS = Marshal.PtrToStringAuto(ofn.file);
                    }
                    // Only a single selection is examined further. Its extension is compared
                    // case-sensitively, so ".PPTX" does not match.
                    if (selectFiles.Count==1)
                    {
                        string serverRoot = SingletonClass<InputManager>._Instance.usbPath + "/PQOfficeFile";

                        string ext = System.IO.Path.GetExtension(selectFiles[0]);
                        if (ext == ".pptx" || ext == ".ppt")
                        {
                            working = false;
                        }
                        
                    }
                }
                // The allocation is freed through the saved start pointer, because ofn.file has
                // been moved by the walk above.
                Marshal.FreeBSTR(buffer);
            }
            // working is cleared here on every normal exit, which lets the next Up_SelectFle start
            // a new dialog.
            working = false;
        }
    }
}
namespace LordeTra
{
    /// <summary>
    /// Sequential layout keeps the fields in declaration order, which must match the native
    /// structure the dialog reads. Reordering, adding or removing a field changes structSize and
    /// every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class OpenFileName
    {
        public int structSize = 0;
        public IntPtr dlgOwner = IntPtr.Zero;
        public IntPtr instance = IntPtr.Zero;
        public String filter = null;//文件类型过滤字符串
        public String customFilter = null;
        public int maxCustFilter = 0;
        public int filterIndex = 0;
        public IntPtr file = IntPtr.Zero; //指向文件全路径的字符串指针。当GetOpenFileName或GetSaveFileName返回时，lpstrFile指向的缓冲区包含的是用户选定的文件的驱动器、目录路径和文件名。
        public int maxFile = 0; //缓冲区最大长度
        public String fileTitle = null; //指向文件名的字符串指针。当GetOpenFileName或GetSaveFileName返回时，lpstrFileTitle指向的缓冲区包含的是用户选定的文件的文件名和扩展名。
        public int maxFileTitle = 0;
        public String initialDir = null; //初始路径
        public String title = null; //弹出的选择窗口的标题
        public int flags = 0;
        public short fileOffset = 0; //用于描述获取的文件路径字符串的某一段在整个路径中的偏移量
        public short fileExtension = 0;
        public String defExt = null;
        public IntPtr custData = IntPtr.Zero;
        public IntPtr hook = IntPtr.Zero;
        public String templateName = null;
        public IntPtr reservedPtr = IntPtr.Zero;
        public int reservedInt = 0;
        public int flagsEx = 0;
    }

    public class OpenFileDialog
    {
        /// <summary>
        /// CharSet.Auto selects the Unicode entry point on current Windows, which is why the string
        /// walk above steps two bytes per character.
        /// </summary>
        [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
        public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

        /// <summary>
        /// A plain pass-through to the native GetOpenFileName.
        /// </summary>
        public static bool GetOpenFileName1([In, Out] OpenFileName ofn)
        {
            return GetOpenFileName(ofn);
        }
    }
}
