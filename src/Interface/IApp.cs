/*
 * Host contract for the add-in: folder and version details, a PowerPoint event, presentation
 * lookup by name, the native PowerPoint wrapper, logging and shutdown.
 */
using System;
using TaldeVia.Models;

namespace TaldeVia.Interface
{
    public interface IApp
    {
        string AddinDir { get; }
        string Version { get; }
        event EventHandler<PPTEventArgs> PPTEventChanged;

        PresentationBase ActivePresentation
        {
            get;
        }

        PresentationBase GetPresentation(string name);

        INativePresentation GetPowerPoint();
        void Log(string message);

        void Error(Exception e);

        void Quit();
    }
}
