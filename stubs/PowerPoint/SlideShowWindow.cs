// Stand-in for PowerPoint's slide show window and view (Microsoft.Office.Interop.PowerPoint): the show
// is a slide index and a state, and each step raises the host's events.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation presentation)
        {
            Presentation = presentation;
            HWND = Application.NewHWND();
            View = new SlideShowView(this);
        }

        public SlideShowView View { get; }

        public Presentation Presentation { get; }

        public Application Application => Presentation.Application;

        public object Parent => Presentation;

        public int HWND { get; }

        public MsoTriState IsFullScreen { get; } = MsoTriState.msoTrue;

        /// <summary>
        /// One window is active at a time: the one activated last.
        /// </summary>
        public MsoTriState Active => Application.ActiveWindow == this ? MsoTriState.msoTrue : MsoTriState.msoFalse;

        public void Activate()
        {
            Application.ActiveWindow = this;
        }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow window;

        internal SlideShowView(SlideShowWindow window)
        {
            this.window = window;
            Slide = window.Presentation.Slides[1];
        }

        public Slide Slide { get; private set; }

        public PpSlideShowState State { get; set; } = PpSlideShowState.ppSlideShowRunning;

        public ColorFormat PointerColor { get; } = new ColorFormat();

        /// <summary>
        /// On the last slide this shows the end-of-show screen, and from there it ends the show.
        /// </summary>
        public void Next()
        {
            window.Application.RaiseSlideShowOnNext(window);
            if (State == PpSlideShowState.ppSlideShowDone)
            {
                Exit();
            }
            else if (Slide.SlideIndex == window.Presentation.Slides.Count)
            {
                State = PpSlideShowState.ppSlideShowDone;
            }
            else
            {
                Show(Slide.SlideIndex + 1);
            }
        }

        public void Previous()
        {
            window.Application.RaiseSlideShowOnPrevious(window);
            if (State == PpSlideShowState.ppSlideShowDone)
            {
                Show(Slide.SlideIndex);
            }
            else if (Slide.SlideIndex > 1)
            {
                Show(Slide.SlideIndex - 1);
            }
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide)
        {
            // ResetSlide is ignored here; in PowerPoint it decides whether the slide's animations
            // start over.
            Show(Index);
        }

        public void Exit()
        {
            window.Presentation.SlideShowWindow = null;
            window.Application.RaiseSlideShowEnd(window.Presentation);
        }

        private void Show(int index)
        {
            Slide = window.Presentation.Slides[index];
            State = PpSlideShowState.ppSlideShowRunning;
            window.Application.RaiseSlideShowNextSlide(window);
        }
    }

    public class ColorFormat
    {
        public int RGB { get; set; }
    }
}
