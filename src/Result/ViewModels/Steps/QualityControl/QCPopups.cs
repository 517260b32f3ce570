/*
 * Popup view models that each edit one QC rule property held as a string. Formula popups load the
 * item's value into a mini calculator reset to the step's plate layout and, when accepted, raise
 * the edited formula; the center point and lower limit popups only choose which property is
 * loaded. The R2 limit and max deviation popups parse the stored text to a double, using 0 when it
 * is empty or unparsable, and raise its ToString when accepted. Closing without accepting raises
 * no value in any of these overrides.
 */
using System;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Controls;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class CenterPointPopupViewModel : FormulaPopupViewModel
    {
        public CenterPointPopupViewModel(Guid viewId) : base(viewId)
        {
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.CenterPoint;
        }
    }

    public abstract class FormulaPopupViewModel : QCRulePropertyPopupViewModel<string>
    {
        /// <summary>
        /// The calculator is created once per popup and reused by every Update.
        /// </summary>
        public FormulaPopupViewModel(Guid viewId) : base(viewId)
        {
            Calculator = new MiniCalculatorViewModel(viewId);
        }

        public MiniCalculatorViewModel Calculator
        {
            get; 
            private set; 
        }

        /// <summary>
        /// The formula is assigned after Reset, so whatever Reset leaves in it is replaced by the
        /// item's current value.
        /// </summary>
        public override void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
            base.Update(item, stepViewModel);
            Calculator.Reset(stepViewModel.PlateLayout);
            Calculator.CalculatorFormula.Formula = GetRulePropertyValue(item);
        }

        /// <summary>
        /// Only an accepted close reports a value; a cancelled edit leaves the item as it was.
        /// </summary>
        protected override void OnClosed(bool accept)
        {
            if (accept)
            {
                RaiseValueChanged(Calculator.CalculatorFormula.Formula);
            }
        }

        #region IDisposable

        /// <summary>
        /// The popup owns the calculator and disposes it with itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Calculator.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }

    public class LowerLimitPopupViewModel : FormulaPopupViewModel
    {
        public LowerLimitPopupViewModel(Guid viewId) : base(viewId)
        {
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.LowerLimit;
        }
    }

    public class R2LimitPopupViewModel : QCRulePropertyPopupViewModel<string>
    {
        public R2LimitPopupViewModel(Guid viewId) : base(viewId)
        {
        }

        public double R2Limit
        {
            get { return Get<double>("R2Limit"); }
            set { Set(value, "R2Limit"); }
        }

        /// <summary>
        /// For "0.98" the slider value becomes 0.98; for "" or "abc" it becomes 0. Parsing uses the
        /// current culture.
        /// </summary>
        public override void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
            base.Update(item, stepViewModel);

            double value;
            if (String.IsNullOrEmpty(item.R2Limit) || !Double.TryParse(item.R2Limit, out value))
                value = 0;

            R2Limit = value;
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.R2Limit;
        }

        /// <summary>
        /// The value is sent back as text, so an empty stored limit becomes "0" once the popup is
        /// accepted.
        /// </summary>
        protected override void OnClosed(bool accept)
        {
            if (accept)
            {
                RaiseValueChanged(R2Limit.ToString());
            }
        }
    }

    public class MaxDeviationPopupViewModel : QCRulePropertyPopupViewModel<string>
    {
        public MaxDeviationPopupViewModel(Guid viewId) : base(viewId)
        {
        }

        public double MaxDeviation
        {
            get { return Get<double>("MaxDeviation"); }
            set { Set(value, "MaxDeviation"); }
        }

        /// <summary>
        /// Same parsing as the R2 limit: empty or unparsable text becomes 0.
        /// </summary>
        public override void Update(QCItem item, QualityControlStepViewModel stepViewModel)
        {
            base.Update(item, stepViewModel);

            double value;
            if (String.IsNullOrEmpty(item.MaxDeviation) || !Double.TryParse(item.MaxDeviation, out value))
                value = 0;

            MaxDeviation = value;
        }

        protected override string GetRulePropertyValue(QCItem item)
        {
            return item.MaxDeviation;
        }

        protected override void OnClosed(bool accept)
        {
            if (accept)
            {
                RaiseValueChanged(MaxDeviation.ToString());
            }
        }
    }
}
