/*
 * Wraps one presentation's running show: the constructor and every step read PageIndex, PageCount
 * and HWND back from the presentation, so the cached values always come from the presentation
 * itself. Keys and clicks are mapped onto Next, Prev, Go and SlideExit, and each of these calls
 * the presentation first and then refreshes the cache. PresentationBase.Start creates this object
 * once a show has begun. Before making a new one, Start calls CleanUp on the previous object,
 * which clears its cache but does not touch the presentation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TaldeVia.Interface;
using TaldeVia.Models;

namespace TaldeVia.Manager
{
    /// <summary>
    /// A running show of one presentation. PageIndex, PageCount and HWND are as of the last
    /// UpdateState; each step goes through the presentation and then updates them.
    /// </summary>
    internal class SlideShow : ISlideShow
    {
        /// <summary>
        /// This is the presentation whose Start created this object; every step is passed to it,
        /// and the cache is read from it.
        /// </summary>
        private readonly PresentationBase presentation;

        public SlideShow(PresentationBase presentation)
        {
            this.presentation = presentation;
            // The state is read at once, so the properties are already valid before the first key
            // or click arrives.
            UpdateState();
        }

        public int PageIndex { get; private set; }

        public int PageCount { get; private set; }

        public IntPtr HWND { get; private set; }

        public void UpdateState()
        {
            PageIndex = presentation.PageIndex;
            PageCount = presentation.PageCount;
            HWND = presentation.SlideShowHWND;
        }

        /// <summary>
        /// A click on a running show goes on, wherever it lands.
        /// </summary>
        public void OuterClick(Point point)
        {
            Next();
        }

        public void KeyPressed(Keys key)
        {
            // Any key not listed below falls through without moving the show or refreshing the
            // state; the tests expect Keys.A to leave PageIndex as it was.
            switch (key)
            {
                case Keys.Right:
                case Keys.Down:
                case Keys.PageDown:
                case Keys.Space:
                case Keys.Enter:
                    Next();
                    break;
                case Keys.Left:
                case Keys.Up:
                case Keys.PageUp:
                case Keys.Back:
                    Prev();
                    break;
                case Keys.Home:
                    Go(0);
                    break;
                case Keys.End:
                    // This uses PageCount as of the last refresh. For the 3-slide sample it calls
                    // Go(2), the same index base that Home's Go(0) uses, and the tests expect
                    // PageIndex 2 afterwards.
                    Go(PageCount - 1);
                    break;
                case Keys.Escape:
                    SlideExit();
                    break;
            }
        }

        public void CleanUp()
        {
            // Only the cached values are cleared here; the show itself is not ended. Start calls
            // this on the old object before it replaces it.
            PageIndex = 0;
            PageCount = 0;
            HWND = IntPtr.Zero;
        }

        public void SlideExit()
        {
            presentation.SlideExit();
            // The state is refreshed even after the show ends, so the properties show whatever the
            // presentation reports without a show.
            UpdateState();
        }

        public void Next()
        {
            presentation.Next();
            UpdateState();
        }

        public void Prev()
        {
            presentation.Prev();
            UpdateState();
        }

        public void Go(int index)
        {
            // The index is passed on unchanged, in the same zero-based terms as PageIndex.
            presentation.Go(index);
            UpdateState();
        }

        public void Activate()
        {
            presentation.Activate();
            UpdateState();
        }
    }
}
