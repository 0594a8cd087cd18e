// Stand-in for PowerPoint's Presentation, its slides and its settings (Microsoft.Office.Interop.PowerPoint):
// a .pptx is read for its slide count and slide size only, and nothing is rendered.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        private const float EmuPerPoint = 12700;

        internal Presentation(Application application, string fileName)
        {
            Application = application;
            FullName = Path.GetFullPath(fileName);
            SlideShowSettings = new SlideShowSettings(this);
            using (var package = new ZipArchive(File.OpenRead(FullName)))
            {
                int count = package.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"));
                Slides = new Slides(this, count);
                using (var stream = package.GetEntry("ppt/presentation.xml").Open())
                {
                    var size = XDocument.Load(stream).Descendants().First(e => e.Name.LocalName == "sldSz");
                    PageSetup = new PageSetup
                    {
                        SlideWidth = (long)size.Attribute("cx") / EmuPerPoint,
                        SlideHeight = (long)size.Attribute("cy") / EmuPerPoint
                    };
                }
            }
        }

        public string FullName { get; }

        public Application Application { get; }

        public Slides Slides { get; }

        public PageSetup PageSetup { get; }

        public SlideShowSettings SlideShowSettings { get; }

        /// <summary>
        /// The running show's window; null while no show runs.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; internal set; }

        public void Close()
        {
            Application.RaisePresentationClose(this);
            Application.Presentations.Items.Remove(this);
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; }

        public float SlideHeight { get; set; }
    }

    public class Slides
    {
        private readonly List<Slide> items = new List<Slide>();

        internal Slides(Presentation presentation, int count)
        {
            for (int i = 1; i <= count; i++)
            {
                items.Add(new Slide(presentation, i));
            }
        }

        public int Count => items.Count;

        /// <summary>
        /// One-based, as the host's collections are.
        /// </summary>
        public Slide this[int index] => items[index - 1];
    }

    public class Slide
    {
        private readonly Presentation presentation;

        internal Slide(Presentation presentation, int slideIndex)
        {
            this.presentation = presentation;
            SlideIndex = slideIndex;
        }

        public int SlideIndex { get; }

        /// <summary>
        /// No renderer: writes a blank image of the asked size in the asked format.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            // Only "png" is accepted here, and any other filter name throws NotSupportedException;
            // PowerPoint's Export also accepts other graphic filters such as "jpg" and "gif".
            var format = string.Equals(FilterName, "png", StringComparison.OrdinalIgnoreCase) ? ImageFormat.Png : throw new NotSupportedException(FilterName);
            using (var image = new Bitmap(ScaleWidth, ScaleHeight))
            {
                image.Save(FileName, format);
            }
        }

        public void Select()
        {
            presentation.Application.RaiseSlideSelectionChanged(new SlideRange(presentation.Application, SlideIndex));
        }
    }

    public class SlideRange
    {
        internal SlideRange(Application application, int slideNumber)
        {
            Application = application;
            SlideNumber = slideNumber;
        }

        public Application Application { get; }

        public int SlideNumber { get; }
    }

    public class SlideShowSettings
    {
        private readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public MsoTriState ShowPresenterView { get; set; } = MsoTriState.msoFalse;

        public PpSlideShowRangeType RangeType { get; set; } = PpSlideShowRangeType.ppShowAll;

        /// <summary>
        /// Opens a full-screen show on slide 1: SlideShowBegin, then SlideShowNextSlide.
        /// </summary>
        public SlideShowWindow Run()
        {
            // This stub ignores ShowPresenterView and RangeType; in PowerPoint these decide
            // whether presenter view opens and which slides the show covers.
            var window = new SlideShowWindow(presentation);
            presentation.SlideShowWindow = window;
            presentation.Application.RaiseSlideShowBegin(window);
            presentation.Application.RaiseSlideShowNextSlide(window);
            return window;
        }
    }
}
