/*
 * Builds the full editor for one QC item's rule out of ten property view models, all sharing the
 * same QCItem and step view model. It listens to PropertyChanged on each of them and turns any
 * change other than a tooltip into RuleTemplateChanged, which QCItemViewModel forwards as an item
 * change. The children are created by reflection in CreatePropertyViewModel and are detached and
 * disposed together in Dispose.
 */
using System;
using System.ComponentModel;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Resources = Brimerel.MIP.UI.SessionModule.Result.Properties.Resources;
using Brimerel.MIP.UI.SessionModule.Result.Utilities;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.QualityControl
{
    public class QCRuleViewModel : ViewModelBase
    {
        private QualityControlStepViewModel _stepViewModel;

        public QCRuleViewModel(QCItem item, QualityControlStepViewModel stepViewModel, Guid viewId) : base(viewId)
        {

            // Item and the step view model must be assigned before any child is created, because
            // CreatePropertyViewModel passes both to each constructor.
            Item = item;
            _stepViewModel = stepViewModel;
            Subject = CreatePropertyViewModel<SubjectViewModel>();
            XFactor = CreatePropertyViewModel<XFactorViewModel>();
            Comparison = CreatePropertyViewModel<ComparisonViewModel>();
            LowerLimit = CreatePropertyViewModel<LowerLimitViewModel>();
            UpperLimit = CreatePropertyViewModel<UpperLimitViewModel>();
            YFactor = CreatePropertyViewModel<YFactorViewModel>();
            MaxDeviation = CreatePropertyViewModel<MaxDeviationViewModel>();
            R2Limit = CreatePropertyViewModel<R2LimitViewModel>();
            Order = CreatePropertyViewModel<OrderViewModel>();
            CenterPoint = CreatePropertyViewModel<CenterPointViewModel>();
        }

        public event EventHandler<EventArgs> RuleTemplateChanged;

        public QCItem Item { get; private set; }

        public SubjectViewModel Subject { get; private set; }

        public XFactorViewModel XFactor { get; private set; }

        public ComparisonViewModel Comparison { get; private set; }

        public LowerLimitViewModel LowerLimit { get; private set; }

        public UpperLimitViewModel UpperLimit { get; private set; }

        public YFactorViewModel YFactor { get; private set; }

        public MaxDeviationViewModel MaxDeviation { get; private set; }

        public R2LimitViewModel R2Limit { get; private set; }

        public OrderViewModel Order { get; private set; }

        public CenterPointViewModel CenterPoint { get; private set; }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // All handlers are detached before any child is disposed, so nothing raised
                    // during disposal reaches RuleTemplateChanged.
                    Subject.PropertyChanged -= OnPropertyChanged;
                    XFactor.PropertyChanged -= OnPropertyChanged;
                    Comparison.PropertyChanged -= OnPropertyChanged;
                    LowerLimit.PropertyChanged -= OnPropertyChanged;
                    UpperLimit.PropertyChanged -= OnPropertyChanged;
                    YFactor.PropertyChanged -= OnPropertyChanged;
                    MaxDeviation.PropertyChanged -= OnPropertyChanged;
                    R2Limit.PropertyChanged -= OnPropertyChanged;
                    Order.PropertyChanged -= OnPropertyChanged;
                    CenterPoint.PropertyChanged -= OnPropertyChanged;
                    Subject.Dispose();
                    XFactor.Dispose();
                    Comparison.Dispose();
                    LowerLimit.Dispose();
                    UpperLimit.Dispose();
                    YFactor.Dispose();
                    MaxDeviation.Dispose();
                    R2Limit.Dispose();
                    Order.Dispose();
                    CenterPoint.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private T CreatePropertyViewModel<T>() where T : QCRulePropertyViewModel
        {
            // T needs a public constructor taking a QCItem, a QualityControlStepViewModel and a
            // Guid in that order; otherwise Activator.CreateInstance fails at runtime, not at
            // compile time.
            var viewModel = (T)Activator.CreateInstance(typeof(T), Item, _stepViewModel, ViewId);
            // This subscription is what lets every child's change reach RuleTemplateChanged;
            // Dispose removes the same handler.
            viewModel.PropertyChanged += OnPropertyChanged;
            return viewModel;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Tooltip is a string held on the child rather than on the item, so it is not
            // reported; other changes, such as the Item notification a child raises after editing
            // the item, are reported.
            if (!e.PropertyName.Equals("Tooltip"))
            {
                // The child's PropertyChangedEventArgs are passed on as the event args.
                RuleTemplateChanged?.Invoke(this, e);
            }
        }
    }
}
