/*
 * Wraps a PowerPoint interop Presentation and keeps one wrapper per file, keyed by FullName, in
 * the static _pres table; Use fills this table and GetPres reads it. Further static tables, shared
 * by every instance, map keys to stored slide numbers, current page numbers, slide-show windows,
 * save status and the click mode. Instance members drive the wrapped file's SlideShowWindow view,
 * and most of them swallow errors, so a missing or ended show does nothing. Slide numbers stored
 * through ChangeSlide are one-based, while Go and PageIndex are zero-based, so SlideRun and
 * GoCurrentSlide subtract 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TaldeVia.Interface;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TaldeVia.Models;
using PPTAddIn = TaldeVia.Manager.App;

namespace TaldeVia.Manager
{
    internal class NativePresentation : PresentationBase, INativePresentation
    {
        /// <summary>
        /// The wrapped file. Most members reach it through null-conditional chains, so a null here
        /// gives default values rather than an exception.
        /// </summary>
        public Presentation ActivePresentation;

        #region STATIC MEMBER

        /// <summary>
        /// Shared by every instance and keyed by presentation FullName; ChangeSlide writes it, and
        /// SlideNumber gives 1 if nothing was stored for the file.
        /// </summary>
        static Dictionary<string, int> _slideNumbers = new Dictionary<string, int>();
        /// <summary>
        /// Holds one wrapper per file FullName; Remove and AllClear take entries out.
        /// </summary>
        static ConcurrentDictionary<string, NativePresentation> _pres = new ConcurrentDictionary<string, NativePresentation>();
        static Dictionary<string, int> _presCurSlideNum = new Dictionary<string, int>(); // 檔名對應該檔案最新的頁碼
        public static ConcurrentDictionary<string, SlideShowWindow> _slideShowWindow = new ConcurrentDictionary<string, SlideShowWindow>(); // 放投影或操控畫面的slideshowwindow
        static Dictionary<string, Microsoft.Office.Core.MsoTriState> PresentationSaveStatus =
            new Dictionary<string, Microsoft.Office.Core.MsoTriState>();// true=saved, false=unsaved
        static Dictionary<string, string> _slideClick = new Dictionary<string, string>(); // 雙螢幕時下一步是點完還是下一頁

        public static void SetSlideClick(string key, string slideClick)
        {
            _slideClick[key] = slideClick;
        }
        public static string GetSlideClick(string key)
        {
            // The default applies to any key that has not been set.
            if (!_slideClick.ContainsKey(key))
            {
                return "slideNext";
            }
            return _slideClick[key];
        }
        public static void SetSlideShowWindow(string key, SlideShowWindow slideShowWindow)
        {
            _slideShowWindow[key] = slideShowWindow;
        }
        /// <summary>
        /// Returns null for any key that was never stored or has already been removed.
        /// </summary>
        public static SlideShowWindow GetSlideShowWindow(string key)
        {

            if (_slideShowWindow.ContainsKey(key))
            {
                return _slideShowWindow[key];
            }
            return null;
        }
        /// <summary>
        /// A missing key is left alone, so a second call for the same key is a no-op.
        /// </summary>
        public static void RemoveSlideShowWindow(string key)
        {
            if (_slideShowWindow.ContainsKey(key))
            {
                _slideShowWindow.TryRemove(key, out _);
            }
        }

        /// <summary>
        /// Returns the key of the first stored window whose show has reached ppSlideShowDone, or an
        /// empty string if none has or on a COM error.
        /// </summary>
        public static string GetDoubleScreenShowDone()
        {
            try
            {
                foreach(KeyValuePair<string,SlideShowWindow> pair in _slideShowWindow)
                {
                    if(pair.Value.View.State == PpSlideShowState.ppSlideShowDone)
                    {
                        return pair.Key;
                    }
                }
            }catch(System.Exception ex)
            {
                PPTAddIn.Instance.Log("GetDoubleScreenShowDone err:" + ex.Message);
                return "";
            }

            return "";
        }

        public static void SetSavedStatus(string key, Microsoft.Office.Core.MsoTriState state)
        {
            PresentationSaveStatus[key] = state;
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a key never set through SetSavedStatus;
        /// GetCurSlideNum below behaves the same way.
        /// </summary>
        public static Microsoft.Office.Core.MsoTriState GetSavedStatus(string key)
        {
            return PresentationSaveStatus[key];
        }

        public static void SetCurSlideNum(string key, int nCurSlideNum)
        {
            _presCurSlideNum[key] = nCurSlideNum;
        }

        public static int GetCurSlideNum(string key)
        {
            return _presCurSlideNum[key];
        }

        /// <summary>
        /// Unlike Use, this never creates a wrapper; a miss is logged and returns null.
        /// </summary>
        public static NativePresentation GetPres(string key)
        {
            if (_pres.ContainsKey(key))
            {
                return _pres[key];
            }
            PPTAddIn.Instance.Log("GetPres=null:" + key);
            return null;

        }

        /// <summary>
        /// Get-or-create by FullName: a later call for a file already in _pres returns the stored
        /// wrapper instead of creating another.
        /// </summary>
        public static NativePresentation Use(Presentation presentation)
        {
            string key = presentation.FullName;
            if (_pres.ContainsKey(key))
            {
                return _pres[key];
            }
            else
            {
                NativePresentation newPow = new NativePresentation(presentation);
                _pres[key] = newPow;
                return newPow;
            }
        }

        /// <summary>
        /// Null is ignored. Only the registry entry is removed; the slide numbers and other tables
        /// keyed by the same name stay until AllClear.
        /// </summary>
        public static void Remove(Presentation presentation)
        {
            if (presentation != null && _pres.ContainsKey(presentation.FullName))
            {
                _pres.TryRemove(presentation.FullName, out _);
            }
        }

        #endregion

        /// <summary>
        /// Private, so wrappers come only from Use.
        /// </summary>
        private NativePresentation(Presentation presentation)
        {
            ActivePresentation = presentation;

        }

        /// <summary>
        /// A null FullName gives null, since Path.GetFileNameWithoutExtension returns null for
        /// null.
        /// </summary>
        public override string Name => System.IO.Path.GetFileNameWithoutExtension(ActivePresentation?.FullName);

        public override string FullName => ActivePresentation?.FullName;

        public override IntPtr DocumentWindowHWND
        {
            get
            {
                try
                {
                    // Uses the application window's handle, which is the same for all
                    // presentations, not this file's own window; returns Zero if reading it
                    // throws.
                    return new IntPtr(Globals.ThisAddIn.Application.HWND);
                }
                catch { }

                return IntPtr.Zero;
            }
        }

        public override IntPtr SlideShowHWND
        {
            get
            {
                IntPtr ret = IntPtr.Zero;
                try
                {
                    // ret is always Zero here. With no presentation or show window, the next read
                    // throws, the catch swallows the exception and Zero is returned.
                    if (ret == IntPtr.Zero)
                    {
                        if (ActivePresentation == null || ActivePresentation.SlideShowWindow == null)
                        {
                            ret = IntPtr.Zero;
                        }
                        ret = new IntPtr(ActivePresentation.SlideShowWindow.HWND);
                    }

                }
                catch { }

                return ret;
            }
        }

        /// <summary>
        /// SlideNumber begin with 1
        /// 
        /// </summary>
        public int SlideNumber
        {
            // One-based, so callers subtract 1 before passing it to the zero-based Go; slide 1
            // until ChangeSlide stores a number for the file.
            get { return _slideNumbers.TryGetValue(ActivePresentation?.FullName, out int slideNumber) ? slideNumber : 1; }


        }

        public override int PageIndex
        {
            get
            {
                int pageIndex = 0;
                // No view or slide gives (1) - 1 = 0, and an exception also gives 0; a show on
                // slide 4 gives 3.
                try { pageIndex = (ActivePresentation?.SlideShowWindow?.View?.Slide?.SlideIndex ?? 1) - 1; } catch { }
                return pageIndex;
            }
        }

        public override int PageCount
        {
            get
            {
                int pageCount = 0;
                // A missing Slides collection gives 1, but an exception gives 0.
                try { pageCount = ActivePresentation?.Slides?.Count ?? 1; } catch { }
                return pageCount;
            }
        }

        public override void SlideRun()
        {
            PPTAddIn.Instance.Log("SlideRun");

            SlideShowSettings _settings = ActivePresentation?.SlideShowSettings;
            if (_settings == null)
                return;

            // This reads the application's active presentation, which need not be the wrapped one.
            // With no presentation open, or one with no slides, the show is not started.
            if (Globals.ThisAddIn.Application.Presentations.Count == 0 || Globals.ThisAddIn.Application.ActivePresentation.Slides.Count == 0)
            {
                return;
            }

            try
            {
                // All slides are shown, then the show jumps to the stored one-based slide:
                // SlideNumber 5 gives Go(4), which calls GotoSlide(5). Only COMException is caught
                // here.
                _settings.RangeType = PpSlideShowRangeType.ppShowAll;
                _settings.Run();
                Go(this.SlideNumber - 1);
            }
            catch (COMException e)
            {
                PPTAddIn.Instance.Log($"SlideRun err:{e.Message}");
            }
        }


        public override void SlideExit()
        {
            try
            {
                // Only a full-screen show is ended; a windowed show is logged and keeps running.
                if (ActivePresentation?.SlideShowWindow?.IsFullScreen == MsoTriState.msoTrue)
                {
                    ActivePresentation?.SlideShowWindow?.View?.Exit();
                    PPTAddIn.Instance.Log("SlideExit:" + ActivePresentation.FullName);
                }
                else
                {
                    PPTAddIn.Instance.Log("not execute SlideExit:" + ActivePresentation.FullName);
                }
            }
            catch (Exception e)
            {
                PPTAddIn.Instance.Log("SlideExit err:" + e.Message);
            }
        }

        /// <summary>
        /// Empties every static table except PresentationSaveStatus.
        /// </summary>
        public static void AllClear()
        {
            _slideNumbers.Clear();
            _pres.Clear();
            _presCurSlideNum.Clear();
            _slideShowWindow.Clear();
            _slideClick.Clear();

        }

        /// <summary>
        /// Brings the show window forward, then calls the view's Next. With no show, the errors are
        /// swallowed and nothing moves.
        /// </summary>
        public override void Next()
        {
            PPTAddIn.Instance.Log("Next");

            try
            {
                ActivePresentation?.SlideShowWindow?.Activate();
                ActivePresentation?.SlideShowWindow?.View?.Next();
            }
            catch { }
        }

        /// <summary>
        /// Mirrors Next, using the view's Previous.
        /// </summary>
        public override void Prev()
        {
            PPTAddIn.Instance.Log("Prev");

            try
            {
                ActivePresentation?.SlideShowWindow?.Activate();
                ActivePresentation?.SlideShowWindow?.View?.Previous();
            }
            catch { }
        }

        public override void Go(int index)
        {
            PPTAddIn.Instance.Log($"Go({index})");

            try
            {
                // A paused or otherwise non-running show is set running first. With no show window
                // the chain gives null, which is not ppSlideShowRunning, so the assignment throws
                // and the error goes to the log4net logger.
                if (ActivePresentation?.SlideShowWindow?.View?.State != PpSlideShowState.ppSlideShowRunning)
                {
                    ActivePresentation.SlideShowWindow.View.State = PpSlideShowState.ppSlideShowRunning;
                }

                // index is zero-based and GotoSlide is one-based; msoFalse is passed as its
                // ResetSlide argument.
                ActivePresentation?.SlideShowWindow?.View?.GotoSlide(index + 1, MsoTriState.msoFalse);
            }

            catch (Exception e)
            {
                PPTAddIn.Instance.logHelp.Logger.Error($"Go", e);
            }
        }

        /// <summary>
        /// Slide 1 is skipped, and 1 is also the value when nothing is stored; a stored 3 gives
        /// Go(2).
        /// </summary>
        public override void GoCurrentSlide()
        {
            if (SlideNumber - 1 != 0)
                Go(SlideNumber - 1);
        }

        public override void Activate()
        {
            try
            {
                ActivePresentation?.SlideShowWindow?.Activate();
            }
            catch { }
        }

        public override void ChangeColor(int color)
        {
            PPTAddIn.Instance.Log($"ChangePointer({color})");

            try
            {
                // With no show the chain gives null and nothing is set. RGB packs red + green*256
                // + blue*65536, so pure red is 255.
                Microsoft.Office.Interop.PowerPoint.ColorFormat _color = ActivePresentation?.SlideShowWindow?.View.PointerColor;
                if (_color != null)
                {
                    _color.RGB = color;
                }
            }
            catch { }
        }

        public override bool CheckFileNameInDesktop(string name)
        {
            Presentation pres = ActivePresentation;
            // Looks on the Desktop for name plus this file's extension. For deck.pptx and name
            // "talk", the result is true only if Desktop\talk.pptx exists. The name "deck" gives
            // false because it matches this file; the comparison is case-sensitive.
            string targetFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), name + System.IO.Path.GetExtension(pres.FullName));
            return name != System.IO.Path.GetFileNameWithoutExtension(pres.FullName) && System.IO.File.Exists(targetFile);
        }

        public override void ChangeSlide(int slideNumber)
        {
            // Only records the number for SlideNumber; the running show does not move. With no
            // presentation, the null key makes the indexer throw ArgumentNullException.
            _slideNumbers[ActivePresentation?.FullName] = slideNumber;
        }
    }
}
