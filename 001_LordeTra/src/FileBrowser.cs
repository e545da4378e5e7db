/*
 * Opens the Windows open-file dialog owned by the main window and hands the chosen files to a
 * MegaBookBuilder. On success, the dialog fills a 1024-character BSTR buffer with null-separated
 * names ending in an empty string. Both methods walk that buffer by moving a raw pointer, then
 * free it through the pointer saved before the walk. Pictures may come back as one path or as a
 * directory plus names. A PDF/PPT pick is copied to a fixed temp file before it is passed on.
 */
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.IO;
using System.Linq.Expressions;

using UnityEngine;
using LordeTra;

public class FileBrowser : MonoBehaviour {

    public static void OpenFileExplorImages(MegaBookBuilder builder)
    {
        if (builder == null)
            return;
        string InitDir = Environment.CurrentDirectory;
        OpenFileName ofn = new OpenFileName();
        ofn.structSize = System.Runtime.InteropServices.Marshal.SizeOf(ofn);

        ofn.dlgOwner = FrameStateMgr._Instance.GetMainHandle();
        ofn.filter = "Pictures(*.jpg *.jpeg *png)\0*.jpg;*.png;*.jpeg" + "\0";
        string str = new string(new char[1024]);
        ofn.file = Marshal.StringToBSTR(str);
        // The saved pointer is freed at the end, so the walk can move ofn.file without losing the
        // buffer.
        IntPtr buffer = ofn.file; // the walk below moves ofn.file; the buffer is freed at the end
        ofn.maxFile = str.Length;
        string fileTitle = new string(new char[64]);
        ofn.fileTitle = fileTitle;
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.initialDir = InitDir;
        ofn.title = "Add Pictures";
        ofn.defExt = "png";
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000200 | 0x00000008;
        bool result = OpenFileDialog.GetOpenFileName(ofn);
        if (result)
        {
            List<FileInfo> filepaths = new List<FileInfo>();
            long pFile = (long)ofn.file;
            string selectPath = Marshal.PtrToStringAuto(ofn.file);
            System.IO.FileAttributes attr = System.IO.File.GetAttributes(selectPath);
            // The first string is a directory when several files are picked, else the one file.
            if ((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                string dirname =selectPath;
                string result_file = string.Empty;
                while (selectPath.Length > 0)
                {
                    // Skips the string just read: two bytes per UTF-16 character plus a two-byte
                    // terminator. For example, "C:\p" advances 10 bytes.
                    pFile += selectPath.Length * 2 + 2;
                    ofn.file = (IntPtr)pFile;
                    selectPath = Marshal.PtrToStringAuto(ofn.file);
                    if (!string.IsNullOrEmpty(selectPath))
                    {
                        string file = dirname + "/" + selectPath;
                        filepaths.Add(new FileInfo(file));
                        // For example, directory "C:\p" with a.png and b.png gives
                        // "C:\p/a.png|C:\p/b.png" once the trailing bar is trimmed.
                        result_file = result_file + file + "|";
                    }
                }
                if (filepaths.Count > 0)
                {
                    result_file = result_file.TrimEnd(new char[] { '|' });
                    builder.UpdateWithDir(filepaths.ToArray(),result_file);
                }               
            }
            else
            {
                builder.UpdateWithDir(new[] { new FileInfo(selectPath) }, selectPath);
            }
        }
        Marshal.FreeBSTR(buffer);
    }

    public static void OpenFileExplorDoc(MegaBookBuilder builder)
    {
        if (builder == null)
            return;
        string InitDir = Environment.CurrentDirectory;
        OpenFileName ofn = new OpenFileName();
        ofn.structSize = System.Runtime.InteropServices.Marshal.SizeOf(ofn);

        ofn.dlgOwner = FrameStateMgr._Instance.GetMainHandle();
        ofn.filter = "PDF/PPT File(*.pdf *.ppt *.pptx)\0*.pdf;*.ppt;*.pptx"+ "\0";
        string str = new string(new char[1024]);
        ofn.file = Marshal.StringToBSTR(str);
        IntPtr buffer = ofn.file; // the walk below moves ofn.file; the buffer is freed at the end
        ofn.maxFile = str.Length;
        string fileTitle = new string(new char[64]);
        ofn.fileTitle = fileTitle;
        ofn.maxFileTitle = ofn.fileTitle.Length;
        ofn.initialDir = InitDir;
        ofn.title = "Add PDF/PPT";
        ofn.defExt = "pdf";
        ofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000008;
        bool result = OpenFileDialog.GetOpenFileName(ofn);
        if(result)
        {
            List<string> filepaths = new List<string>();
            long pFile = (long)ofn.file;
            string file = Marshal.PtrToStringAuto(ofn.file);
            // Collects every string up to the empty one that ends the buffer.
            while (file.Length > 0)
            {
                filepaths.Add(file);
                pFile += file.Length*2 + 2;
                ofn.file = (IntPtr)pFile;
                file = Marshal.PtrToStringAuto(ofn.file);
            }
            if(filepaths.Count > 0)
            {
                byte[] oriByt = System.Text.Encoding.UTF8.GetBytes(filepaths[0]);
                string outUni = Encoding.UTF8.GetString(oriByt);
                string extension = Path.GetExtension(outUni);
                // Only the first path is used. It is copied over Profile/doc_temp with its own
                // extension, replacing any earlier copy with that extension.
                string tempUrl = Environment.CurrentDirectory + "/Profile/doc_temp"+extension;
                Directory.CreateDirectory(Path.GetDirectoryName(tempUrl));
                File.Copy(outUni, tempUrl,true);
                builder.UpdateFromPdf(tempUrl);
            }
        }
        Marshal.FreeBSTR(buffer);
    }
}
