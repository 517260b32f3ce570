/*
 * Formula popup variant for a rule's X factor. It adds only GetRulePropertyValue, which reads the
 * item's XFactor string, and leaves all other behavior to FormulaPopupViewModel.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class XFactorFormulaPopupViewModel : FormulaPopupViewModel
    {
        public XFactorFormulaPopupViewModel(Guid viewId)
            : base(viewId)
        {
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.XFactor;
        }
    }
}
