/*
 * A keyed selectable item that also carries an integer number format and a calculated-data number
 * format type.
 */
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    public interface IKeyedNumberFormatSelectableItem : IKeyedSelectableItem
    {
        int NumberFormat { get; }

        CalculatedDataNumberFormatType NumberFormatType { get; }
    }
}
