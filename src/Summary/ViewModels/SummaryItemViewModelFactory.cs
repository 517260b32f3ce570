/*
 * Creates the view model for one summary item by switching on the item's type, returning a new
 * empty instance each call. Only the dose-response view model receives the session view model. Any
 * other type falls back to the dynamic grid.
 */
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels
{
    public class SummaryItemViewModelFactory
    {
        public ISummaryItemViewModel CreateViewModel(SummaryItem item, SessionViewModel sessionViewModel)
        {
            switch (item.Type)
            {
                case SummaryItemType.DynamicGrid:
                    return new DynamicSummaryGridViewModel();
                case SummaryItemType.StandardCurve:
                    return new StandardCurveSummaryViewModel();
                case SummaryItemType.QCCurve:
                    return new QCSummaryViewModel();
                case SummaryItemType.DoseResponse:
                    // The session is passed on so the dose-response graph can hand the session's
                    // UpdateSessionXmlData to its graph settings.
                    return new DoseResponseSummaryViewModel(sessionViewModel);
                default:
                    // Unlisted types get the same grid as DynamicGrid rather than failing.
                    return new DynamicSummaryGridViewModel();
            }
        }
    }
}
