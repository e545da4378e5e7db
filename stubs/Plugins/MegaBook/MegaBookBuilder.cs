// Stand-in for MegaBook (MegaFiers): a book builder that keeps its pages as textures, from picture files or a converted document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class MegaBookPageParams
{
    public Texture2D front;
    public Texture2D back;
}

public class MegaBookBuilder : MonoBehaviour
{
    public List<MegaBookPageParams> pages = new List<MegaBookPageParams>();
    public string pagePaths;

    // Two pictures a leaf: front and back.
    public void UpdateWithDir(FileInfo[] files, string paths)
    {
        pagePaths = paths;
        foreach (var p in pages) { Destroy(p.front); if (p.back != null) Destroy(p.back); }
        pages.Clear();
        for (int i = 0; i < files.Length; i += 2)
            pages.Add(new MegaBookPageParams { front = Load(files[i]), back = i + 1 < files.Length ? Load(files[i + 1]) : null });
    }

    static Texture2D Load(FileInfo file)
    {
        var tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(file.FullName))) Debug.LogError("MegaBook: not an image " + file.FullName);
        return tex;
    }

    // The document goes through the converter the app ships (PDF2JPG or PPT2PNG); its numbered pictures become the pages.
    public void UpdateFromPdf(string docPath)
    {
        bool pdf = Path.GetExtension(docPath).ToLower() == ".pdf";
        string exe = Environment.CurrentDirectory + (pdf ? "/PDF2JPG/Pdf2Jpg.exe" : "/PPT2PNG/PPT2PNG.exe");
        if (!File.Exists(exe)) { Debug.LogError("MegaBook: no converter at " + exe); return; }
        string outDir = Path.Combine(Path.GetDirectoryName(docPath), "doc_pages");
        if (Directory.Exists(outDir)) Directory.Delete(outDir, true);
        Directory.CreateDirectory(outDir);
        var proc = Process.Start(new ProcessStartInfo
        {
            FileName = exe,
            Arguments = string.Format(@"{0}""{1}"" ""{2}""", pdf ? "" : "ppt ", docPath, outDir),
            UseShellExecute = false,
            CreateNoWindow = true
        });
        StartCoroutine(WaitForPages(proc, outDir));
    }

    IEnumerator WaitForPages(Process proc, string outDir)
    {
        while (!proc.HasExited) yield return null;
        var files = new DirectoryInfo(outDir).GetFiles()
            .Where(f => f.Extension.ToLower() == ".png" || f.Extension.ToLower() == ".jpg")
            .OrderBy(f => f.Name.Length).ThenBy(f => f.Name).ToArray();
        UpdateWithDir(files, string.Join("|", files.Select(f => f.FullName)));
    }
}
