/*
 * Event arguments carrying the kind of recalculation, settable after construction.
 */
using System;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Events
{
    public class SessionRecalculationEventArgs : EventArgs
    {
        public RecalculationType RecalcType { get; set; }
    }
}
