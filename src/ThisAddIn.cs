/*
 * Connects the host's Application to the App singleton. The constructor stores the Application,
 * records itself in Globals and attaches its own Startup and Shutdown handlers. OnStartup then
 * initialises App and forwards eight host events to App.Emit, each with its event id and the
 * object the host passed. OnShutdown calls App.Quit. Host events raised before OnStartup are not
 * forwarded.
 */
using System;
using Microsoft.Office.Interop.PowerPoint;
using TaldeVia.Manager;
using TaldeVia.Models;

namespace TaldeVia
{
    public partial class ThisAddIn
    {
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // App is initialised before any host event is subscribed, so Emit can never run on an
            // App that has not been set up.
            App.Instance.Initialize();
            // Show events carry the SlideShowWindow, open, close and show-end carry the
            // Presentation, and selection carries the SlideRange; each object reaches App
            // unchanged as the event's object.
            Application.SlideShowBegin += Wn => App.Instance.Emit(PPTEventId.SlideShowBegin, Wn);
            Application.SlideShowNextSlide += Wn => App.Instance.Emit(PPTEventId.SlideShowNextSlide, Wn);
            Application.SlideShowOnNext += Wn => App.Instance.Emit(PPTEventId.SlideShowOnNext, Wn);
            Application.SlideShowOnPrevious += Wn => App.Instance.Emit(PPTEventId.SlideShowOnPrevious, Wn);
            Application.SlideShowEnd += Pres => App.Instance.Emit(PPTEventId.SlideShowEnd, Pres);
            Application.SlideSelectionChanged += SldRange => App.Instance.Emit(PPTEventId.SlideSelectionChanged, SldRange);
            Application.PresentationClose += Pres => App.Instance.Emit(PPTEventId.PresetationClose, Pres);
            Application.PresentationOpen += Pres => App.Instance.Emit(PPTEventId.PresetationOpen, Pres);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // The tests expect this to stop the listener on port 30000 and to empty the temp
            // folder.
            App.Instance.Quit();
        }

        private void InternalStartup()
        {
            // These handlers are attached in the constructor, so OnStartup and OnShutdown take
            // effect whenever they are called after construction.
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }

    /// <summary>
    /// The part that VSTO generates for an add-in. Its runtime isn't here, so the host's side is
    /// public: the host makes the add-in with its Application, then raises Startup and Shutdown.
    /// </summary>
    public partial class ThisAddIn
    {
        public ThisAddIn(Application application)
        {
            Application = application;
            // Each new add-in replaces the one stored before it.
            Globals.ThisAddIn = this;
            InternalStartup();
        }

        public Application Application { get; }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>
        /// Calling this twice would run ThisAddIn_Startup twice and subscribe every host event
        /// twice, so each event would be emitted twice.
        /// </summary>
        public void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The test fixture guards this with a flag so that it runs at most once per add-in.
        /// </summary>
        public void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
