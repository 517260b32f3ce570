/*
 * Symbol picker for a rule's X factor. It reads the item's XFactor and narrows the symbols it
 * offers according to the rule's subject.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class XFactorPopupViewModel : FactorPopupViewModel
    {
        public XFactorPopupViewModel(Guid viewId)
            : base(viewId)
        {

        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.XFactor;
        }

        protected override void UpdateSymbols(QCItem item, PlateLayout layout)
        {
            // For AbsoluteDeviation, CVPercent, PlusMinus and MaxDeviation, the averaged "[Name]"
            // entries are left out. For CVPercent, for example, only the "Name *" entries and the
            // expressions remain.
            bool addSampleAverage = item.QCSubject != QCSubject.AbsoluteDeviation &&
            item.QCSubject != QCSubject.CVPercent &&
            item.QCSubject != QCSubject.PlusMinus &&
            item.QCSubject != QCSubject.MaxDeviation;

            this.UpdateSymbols(layout, true, addSampleAverage, true);
        }
    }
}
