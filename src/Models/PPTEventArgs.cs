using System;

namespace TaldeVia.Models
{
    /// <summary>
    /// A host event as App.Emit raises it: which event, and the host object it came with.
    /// </summary>
    public class PPTEventArgs : EventArgs
    {
        public PPTEventArgs(PPTEventId eventId, object obj)
        {
            EventId = eventId;
            Object = obj;
        }

        public PPTEventId EventId { get; }

        public object Object { get; }
    }
}
