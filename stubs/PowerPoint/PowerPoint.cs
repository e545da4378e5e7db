// Stand-in for Microsoft PowerPoint interop: opens a .pptx (a zip), counts its slides and exports each as a blank PNG of the slide size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass
    {
        public Presentations Presentations { get; } = new Presentations();
    }

    public class Presentations
    {
        // A file that is not a readable .pptx throws here, as PowerPoint does.
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            // ReadOnly, Untitled and WithWindow are ignored here, though PowerPoint honours them.
            int width, height, count = 0;
            // Only zip-based .pptx files open here; PowerPoint also opens binary .ppt files, which
            // throw in this stub.
            using (ZipArchive zip = new ZipArchive(File.OpenRead(FileName), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry("ppt/presentation.xml");
                if (entry == null)
                    throw new InvalidDataException("PowerPoint can't read " + FileName + ": ppt/presentation.xml is missing.");
                XmlDocument doc = new XmlDocument();
                using (Stream s = entry.Open())
                    doc.Load(s);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("p", "http://schemas.openxmlformats.org/presentationml/2006/main");
                XmlElement size = doc.SelectSingleNode("/p:presentation/p:sldSz", ns) as XmlElement;
                if (size == null)
                    throw new InvalidDataException("PowerPoint can't read " + FileName + ": the slide size is missing.");
                // Slide sizes are in EMU: 914400 per inch, so 9525 per pixel at 96 dpi.
                width = (int)(long.Parse(size.GetAttribute("cx")) / 9525);
                height = (int)(long.Parse(size.GetAttribute("cy")) / 9525);
                // Slides are counted by their part files; PowerPoint goes by the presentation's
                // slide list, so a slide part not listed there counts only here.
                foreach (ZipArchiveEntry e in zip.Entries)
                    if (Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"))
                        count++;
            }
            return new Presentation(new Slides(count, width, height));
        }
    }

    public class Presentation
    {
        public Slides Slides { get; }

        internal Presentation(Slides slides)
        {
            Slides = slides;
        }
    }

    public class Slides
    {
        private readonly Slide[] slides;

        internal Slides(int count, int width, int height)
        {
            slides = new Slide[count];
            for (int i = 0; i < count; i++)
                slides[i] = new Slide(width, height);
        }

        public int Count { get { return slides.Length; } }

        // Slide indexes start at 1.
        public Slide this[int index]
        {
            get
            {
                if (index < 1 || index > slides.Length)
                    throw new ArgumentOutOfRangeException("index", "The index into the specified collection is out of bounds.");
                return slides[index - 1];
            }
        }
    }

    public class Slide
    {
        private readonly int width, height;

        internal Slide(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is rendered: the image is a blank (white) slide. A scale of 0 keeps the slide size.
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            if (!string.Equals(FilterName, "png", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unsupported export filter: " + FilterName);
            using (Bitmap bmp = new Bitmap(ScaleWidth > 0 ? ScaleWidth : width, ScaleHeight > 0 ? ScaleHeight : height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.Save(FileName, ImageFormat.Png);
            }
        }
    }
}
