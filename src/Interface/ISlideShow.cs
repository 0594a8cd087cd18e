/*
 * Contract for a running slide show window: page position, its handle, navigation, activation,
 * cleanup, and forwarding of outside clicks and key presses.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaldeVia.Interface
{
    public interface ISlideShow
    {
        int PageIndex { get; }

        int PageCount { get; }

        void UpdateState();

        void OuterClick(Point point);

        void KeyPressed(Keys key);

        void CleanUp();

        IntPtr HWND { get; }

        void SlideExit();

        void Next();

        void Prev();

        void Go(int index);

        void Activate();
    }
}
