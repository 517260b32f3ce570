/*
 * Contracts layered in three steps. Number format settings come with change notification, the
 * value range container adds X and Y minimum and maximum values, and the three-dimensional variant
 * adds a Z range on top.
 */
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public interface INumberFormatInfo : INotifyPropertyChanged
    {
        int NumberFormat { get; }

        CalculatedDataNumberFormatType NumberFormatType { get; }
    }

    public interface IThreeDValueRangeContainer : IValueRangeContainer
    {
        double MinZValue { get; }

        double MaxZValue { get; }
    }

    public interface IValueRangeContainer : INumberFormatInfo
    {
        double MinYValue { get; }

        double MaxYValue { get; }

        double MinXValue { get; }

        double MaxXValue { get; }
    }
}
