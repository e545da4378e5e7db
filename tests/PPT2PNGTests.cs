/*
 * Runs the PPT2PNG converter as a separate process under mono on decks built here, then checks the
 * status file it leaves and the PNGs it writes. NewDir gives each test its own temp folder and
 * MakeDeck zips a minimal presentation into it. Run starts the converter with that folder as its
 * working directory and reads back PPT2PNG/ppt_temp, whose first line holds the outcome. Run also
 * asserts exit code 0, so every outcome the tests compare, failures included, is read from that
 * file and not from the exit code.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

public class PPT2PNGTests
{
    const string P = "http://schemas.openxmlformats.org/presentationml/2006/main";

    static string NewDir()
    {
        // The "N" format gives 32 hex digits with no hyphens, so no two tests share a folder.
        string dir = Path.Combine(Path.GetTempPath(), "ppt2png_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static void WriteEntry(ZipArchive zip, string name, string text)
    {
        // UTF8Encoding(false) writes no byte order mark, so each XML part starts straight at its
        // root element.
        using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            w.Write(text);
    }

    // A minimal .pptx as PowerPoint writes it: the slide size (EMU) in ppt/presentation.xml and one
    // part a slide. The other tests' decks come from here too.
    internal static string MakeDeck(string path, int slides, long cx, long cy)
    {
        // The zip's central directory is written when the archive is disposed, so the deck is only
        // readable after this using block ends.
        using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
        {
            WriteEntry(zip, "ppt/presentation.xml", "<p:presentation xmlns:p=\"" + P + "\"><p:sldSz cx=\"" + cx + "\" cy=\"" + cy + "\"/></p:presentation>");
            for (int i = 1; i <= slides; i++)
                WriteEntry(zip, "ppt/slides/slide" + i + ".xml", "<p:sld xmlns:p=\"" + P + "\"/>");
        }
        return path;
    }

    // Runs PPT2PNG.exe under mono from cwd, as the table app does, and returns PPT2PNG/ppt_temp (null if none).
    static string Run(string cwd, params string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PPT2PNG", "PPT2PNG.exe");
        // Each argument is wrapped in quotes so that paths with spaces, such as "Plan {v2}.pptx",
        // reach the converter as one argument; quotes inside an argument are not escaped.
        StringBuilder line = new StringBuilder("\"" + exe + "\"");
        foreach (string a in args)
            line.Append(" \"" + a + "\"");
        ProcessStartInfo psi = new ProcessStartInfo("mono", line.ToString()) { WorkingDirectory = cwd, UseShellExecute = false, RedirectStandardError = true };
        using (Process p = Process.Start(psi))
        {
            // Standard error is read to the end before waiting, so a child that fills the pipe
            // cannot block; the text becomes the message if the exit-code check fails.
            string err = p.StandardError.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.True(p.ExitCode == 0, err);
        }
        string status = Path.Combine(cwd, "PPT2PNG", "ppt_temp");
        // Null means the converter left no status file.
        return File.Exists(status) ? File.ReadAllText(status) : null;
    }

    // The deck's name has braces: the page paths printed on the way are no format strings.
    [Fact]
    public void ConvertsEachSlideToPngOfSlideSize()
    {
        string dir = NewDir();
        // Worked example: 9144000 / 9525 = 960 and 5143500 / 9525 = 540, where 9525 EMU a pixel is
        // 914400 EMU an inch at 96 pixels an inch; this gives the 960x540 asserted below.
        string deck = MakeDeck(Path.Combine(dir, "Plan {v2}.pptx"), 3, 9144000, 5143500);
        string outDir = Path.Combine(dir, "out");
        Directory.CreateDirectory(outDir);
        // The stale old.png and ppt_temp are set up so the assertions below show that the output
        // folder ends up holding only the new pages and that the status file is overwritten.
        File.WriteAllText(Path.Combine(outDir, "old.png"), "old");
        Directory.CreateDirectory(Path.Combine(dir, "PPT2PNG"));
        File.WriteAllText(Path.Combine(dir, "PPT2PNG", "ppt_temp"), "stale");

        string status = Run(dir, "ppt", deck, outDir);

        Assert.Equal("success", status.Split('\n')[0].TrimEnd('\r'));
        // Each page is named after the deck's file name without its extension, followed by a
        // three-digit page number.
        Assert.Equal(new[] { "Plan {v2}001.png", "Plan {v2}002.png", "Plan {v2}003.png" }, Directory.GetFiles(outDir).Select(Path.GetFileName).OrderBy(n => n));
        for (int i = 1; i <= 3; i++)
            using (Bitmap bmp = new Bitmap(Path.Combine(outDir, "Plan {v2}00" + i + ".png")))
                Assert.Equal(new Size(960, 540), bmp.Size);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ReportsErrorStatuses()
    {
        string dir = NewDir();
        string outDir = Path.Combine(dir, "out");
        string bad = Path.Combine(dir, "bad.pptx");
        File.WriteAllText(bad, "not a presentation");
        string notes = Path.Combine(dir, "notes.txt");
        File.WriteAllText(notes, "text");

        // Only two arguments after the mode, so the argument-count status is returned before any
        // file is read.
        Assert.Equal("args length is not 3", Run(dir, "ppt", bad).TrimEnd());
        Assert.Equal("file not exist", Run(dir, "ppt", Path.Combine(dir, "missing.pptx"), outDir).TrimEnd());
        // A valid deck with zero slides gives its own status, not an error.
        Assert.Equal("empty content", Run(dir, "ppt", MakeDeck(Path.Combine(dir, "empty.pptx"), 0, 9144000, 6858000), outDir).TrimEnd());
        string error = Run(dir, "ppt", bad, outDir);
        // The error status is "error: ", the input path, a newline, a space and the output path,
        // then a newline; the next line requires at least two more characters of detail after
        // that.
        Assert.StartsWith("error: " + bad + "\n " + outDir + "\n", error);
        Assert.True(error.Length > ("error: " + bad + "\n " + outDir + "\n").Length + 1);
        Assert.Equal("file type not supported", Run(dir, "ppt", notes, outDir).TrimEnd());
        // None of the failing runs created the output folder.
        Assert.False(Directory.Exists(outDir));
        // The extension check ignores case, so .PPTX is accepted.
        Assert.Equal("success", Run(dir, "ppt", MakeDeck(Path.Combine(dir, "upper.PPTX"), 1, 9144000, 6858000), outDir).TrimEnd());
        Directory.Delete(dir, true);
    }
}
