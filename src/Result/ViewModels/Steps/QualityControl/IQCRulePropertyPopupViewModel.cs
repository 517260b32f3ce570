/*
 * Popup for QC rule properties: Update loads a QC item and step view model, and Close takes an
 * accept flag.
 */
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public interface IQCRulePropertyPopupViewModel
    {
        void Update(QCItem item, QualityControlStepViewModel stepViewModel);

        void Close(bool accept);
    }
}
