/*
 * Protocol control contract that exposes a list of dynamic range items and a settable current
 * dynamic range type, with change notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces
{
    public interface IDynamicRangeViewModel : IProtocolControlViewModel, INotifyPropertyChanged
    {
        List<DynamicRangeItem> DynamicRangeItems { get; }

        DynamicRangeType DynamicRange { get; set; }
    }
}
