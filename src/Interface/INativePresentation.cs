/*
 * Operations on one open PowerPoint file and its slide show: names, page position and count,
 * window handles, starting, leaving and moving through the show, and a check for a file name on
 * the desktop.
 */
using System;

namespace TaldeVia.Interface
{
    public interface INativePresentation
    {
        string Name { get; }

        string FullName { get; }

        int PageIndex { get; }

        int PageCount { get; }

        ISlideShow SlideShow { get; }

        IntPtr DocumentWindowHWND { get; }

        IntPtr SlideShowHWND { get; }

        void SlideRun();

        void SlideExit();

        void Next();

        void Prev();

        void Go(int index);

        void GoCurrentSlide();

        void Activate();

        void ChangeSlide(int slideNumber);

        bool CheckFileNameInDesktop(string name);
    }
}
