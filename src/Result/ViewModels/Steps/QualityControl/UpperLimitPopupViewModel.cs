/*
 * Formula popup bound to a rule's upper limit. GetRulePropertyValue reads the item's UpperLimit
 * string and is the only behavior added here.
 */
using System;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class UpperLimitPopupViewModel : FormulaPopupViewModel
    {
        public UpperLimitPopupViewModel(Guid viewId)
            : base(viewId)
        {
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.UpperLimit;
        }
    }
}
