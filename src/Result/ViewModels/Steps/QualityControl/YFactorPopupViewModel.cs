/*
 * Symbol picker for a rule's Y factor. It reads the item's YFactor and keeps the base symbol list,
 * which offers averaged, all-replicate and expression entries.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class YFactorPopupViewModel : FactorPopupViewModel
    {
        public YFactorPopupViewModel(Guid viewId)
            : base(viewId)
        {

        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.YFactor;
        }
    }
}
