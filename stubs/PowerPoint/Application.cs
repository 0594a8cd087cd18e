// Stand-in for PowerPoint's Application object (Microsoft.Office.Interop.PowerPoint). The host program
// isn't here: this plain in-memory model holds only the members the add-in, the example and the tests
// call, and raises the host's events as the presenter's steps would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        private static int lastHWND;

        public Application()
        {
            HWND = NewHWND();
            Presentations = new Presentations(this);
        }

        public event Action<SlideShowWindow> SlideShowBegin;
        public event Action<SlideShowWindow> SlideShowNextSlide;
        public event Action<SlideShowWindow> SlideShowOnNext;
        public event Action<SlideShowWindow> SlideShowOnPrevious;
        public event Action<Presentation> SlideShowEnd;
        public event Action<Presentation> PresentationClose;
        public event Action<Presentation> PresentationOpen;
        public event Action<SlideRange> SlideSelectionChanged;

        public Presentations Presentations { get; }

        /// <summary>
        /// The presentation opened last of those still open; null when none is.
        /// </summary>
        public Presentation ActivePresentation => Presentations.Items.LastOrDefault();

        public int HWND { get; }

        public PpWindowState WindowState { get; set; } = PpWindowState.ppWindowNormal;

        public MsoTriState Active { get; private set; } = MsoTriState.msoFalse;

        public void Activate()
        {
            Active = MsoTriState.msoTrue;
        }

        internal SlideShowWindow ActiveWindow;

        internal static int NewHWND() => Interlocked.Increment(ref lastHWND);

        internal void RaiseSlideShowBegin(SlideShowWindow Wn) => SlideShowBegin?.Invoke(Wn);
        internal void RaiseSlideShowNextSlide(SlideShowWindow Wn) => SlideShowNextSlide?.Invoke(Wn);
        internal void RaiseSlideShowOnNext(SlideShowWindow Wn) => SlideShowOnNext?.Invoke(Wn);
        internal void RaiseSlideShowOnPrevious(SlideShowWindow Wn) => SlideShowOnPrevious?.Invoke(Wn);
        internal void RaiseSlideShowEnd(Presentation Pres) => SlideShowEnd?.Invoke(Pres);
        internal void RaisePresentationClose(Presentation Pres) => PresentationClose?.Invoke(Pres);
        internal void RaisePresentationOpen(Presentation Pres) => PresentationOpen?.Invoke(Pres);
        internal void RaiseSlideSelectionChanged(SlideRange SldRange) => SlideSelectionChanged?.Invoke(SldRange);
    }

    public class Presentations
    {
        private readonly Application application;

        internal readonly List<Presentation> Items = new List<Presentation>();

        internal Presentations(Application application)
        {
            this.application = application;
        }

        public int Count => Items.Count;

        /// <summary>
        /// Reads the .pptx, makes it the active presentation and raises PresentationOpen.
        /// </summary>
        public Presentation Open(string FileName)
        {
            var presentation = new Presentation(application, FileName);
            Items.Add(presentation);
            application.RaisePresentationOpen(presentation);
            return presentation;
        }
    }
}
