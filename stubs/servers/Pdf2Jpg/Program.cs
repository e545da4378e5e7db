// Stand-in for the Pdf2Jpg converter the app launches: hands the PDF on to Debian's pdftoppm.
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

// Pdf2Jpg.exe "<pdf>" "<outdir>": one JPG a page in <outdir> (<name>001.jpg, <name>002.jpg, ...), then
// PDF2JPG/pdf_temp (relative to the working directory) starting with "success", or an error text.
namespace Pdf2Jpg
{
    public static class Program
    {
        private const string StatusFile = "PDF2JPG/pdf_temp";

        public static int Main(string[] args)
        {
            Directory.CreateDirectory("PDF2JPG");
            if (File.Exists(StatusFile))
            {
                File.Delete(StatusFile);
            }
            string status = "success";
            try
            {
                if (args.Length != 2)
                {
                    throw new ArgumentException("args length is not 2");
                }
                string pdf = args[0], outDir = args[1];
                if (!File.Exists(pdf))
                {
                    throw new FileNotFoundException("file not exist");
                }
                if (Directory.Exists(outDir))
                {
                    Directory.Delete(outDir, true);
                }
                Directory.CreateDirectory(outDir);
                string name = Path.GetFileNameWithoutExtension(pdf);
                string prefix = Path.Combine(outDir, "page");
                var start = new ProcessStartInfo("pdftoppm", string.Format("-jpeg \"{0}\" \"{1}\"", pdf, prefix))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true
                };
                using (Process p = Process.Start(start))
                {
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0)
                    {
                        throw new Exception("pdftoppm failed: " + error.Trim());
                    }
                }
                // pdftoppm names pages page-1.jpg or page-01.jpg...; the pages become <name>001.jpg...
                int pages = 0;
                foreach (string file in Directory.GetFiles(outDir, "page-*.jpg"))
                {
                    int page = int.Parse(Regex.Match(Path.GetFileName(file), "^page-0*([0-9]+)\\.jpg$").Groups[1].Value);
                    File.Move(file, Path.Combine(outDir, name + page.ToString("D3") + ".jpg"));
                    pages++;
                }
                if (pages == 0)
                {
                    status = "empty content";
                }
            }
            catch (Exception e)
            {
                status = "error: " + string.Join(" ", args) + "\n" + e.Message;
            }
            File.WriteAllText(StatusFile, status + "\n");
            return status == "success" ? 0 : 1;
        }
    }
}
