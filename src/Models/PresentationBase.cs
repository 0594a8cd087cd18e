using System;
using TaldeVia.Interface;
using TaldeVia.Manager;

namespace TaldeVia.Models
{
    /// <summary>
    /// One open presentation; the host-specific wrapper overrides the abstract members, and Start
    /// gives it a slide show object once its show has begun.
    /// </summary>
    public abstract class PresentationBase
    {
        public ISlideShow SlideShow { get; private set; }

        /// <summary>
        /// Makes a new slide show object over this presentation and cleans up the one before.
        /// </summary>
        public void Start()
        {
            SlideShow?.CleanUp();
            SlideShow = new SlideShow(this);
        }

        public abstract string Name { get; }

        public abstract string FullName { get; }

        public abstract IntPtr DocumentWindowHWND { get; }

        public abstract IntPtr SlideShowHWND { get; }

        public abstract int PageIndex { get; }

        public abstract int PageCount { get; }

        public abstract void SlideRun();

        public abstract void SlideExit();

        public abstract void Next();

        public abstract void Prev();

        public abstract void Go(int index);

        public abstract void GoCurrentSlide();

        public abstract void Activate();

        public abstract void ChangeColor(int color);

        public abstract bool CheckFileNameInDesktop(string name);

        public abstract void ChangeSlide(int slideNumber);
    }
}
