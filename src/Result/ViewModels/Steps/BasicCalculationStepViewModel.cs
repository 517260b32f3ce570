/*
 * Shows a basic calculation step for editing. Four boolean properties act as a radio group that
 * picks the calculation type. Factor edits the multiplier or divisor, and two data source view
 * models pick the operands. A type change goes through SetCalculationType into UpdateFactorMode,
 * which restores or resets the factor, clears source B when the factor takes its place, and asks
 * for one recalculation. Factor edits, data source changes and type changes all end in
 * RequestRecalculation. When new result data arrives, both sources are refreshed and the kinetic
 * grid columns are shown or hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.BasicCalculation;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// Class <see cref="BasicCalculationStepViewModel"/> is able to display <see cref="BasicCalculationStep"/> and allows user to modify params
    /// </summary>
    public class BasicCalculationStepViewModel : ResultStepViewModel<BasicCalculationStep>
    {
        #region Fields
        private static readonly double DefaultFactor = 1;
        /// <summary>
        /// Holds the last factor the user entered. Switching back to multiplication or division
        /// restores it instead of the default 1.
        /// </summary>
        private double _cachedFactor = DefaultFactor;

        /// <summary>
        /// One-shot suppression flag. UpdateFactorMode sets it to false before clearing source B.
        /// The next DataSourceChanged call, from either source, then skips its recalculation and
        /// sets the flag back to true.
        /// </summary>
        private bool _doRecalOnDataSourceChanged = true;
        #endregion

        #region Constructor
        public BasicCalculationStepViewModel(ResultStep step
                                            , PlateTemplate plateTemplate
                                            , Guid viewId
                                            , Action<List<Guid>, bool> resultDisableAction
                                            , Action<bool> updateSessionXmlDataAction
                                            , IAuthorization authorization
                                            , Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            DataSourceA = new DataSourceViewModel(this, DataSourceType.A, viewId);
            DataSourceA.DataSourceChanged += DataSourceA_DataSourceChanged;
            DataSourceB = new DataSourceViewModel(this, DataSourceType.B, viewId);
            DataSourceB.DataSourceChanged += DataSourceB_DataSourceChanged;

            // Maps this Factor to the model's Factor, so validation results for the model property
            // are reported against this view model property.
            ValidationManager.PropertyMapper.AddPropertyMapping(PropertyHelper.GetPropertyName(() => Factor), PropertyHelper.GetPropertyName(() => ModelOrDummy.Factor));

            UpdateDataSourceViewModels();
        }
        #endregion

        #region properties
        public RelayCommand RefreshStepsCommand { get; private set; }

        public bool IsSubtractionType
        {
            get => ModelOrDummy.CalculationType == CalculationType.Subtraction;
            set
            {
                // Assigning false does nothing. Only the option set to true changes the type, and
                // the others then read false from the model.
                if (value) SetCalculationType(CalculationType.Subtraction);
            }
        }

        public bool IsRatioType
        {
            get => ModelOrDummy.CalculationType == CalculationType.Ratio;
            set
            {
                if (value) SetCalculationType(CalculationType.Ratio);
            }
        }

        public bool IsMultiplicationType
        {
            get => ModelOrDummy.CalculationType == CalculationType.Multiplication;
            set
            {
                if (value) SetCalculationType(CalculationType.Multiplication);
            }
        }

        public bool IsDivisionType
        {
            get => ModelOrDummy.CalculationType == CalculationType.Division;
            set
            {
                if (value) SetCalculationType(CalculationType.Division);
            }
        }

        public double Factor
        {
            get
            {
                var factor = ModelOrDummy.Factor;
                // A null or NaN model factor reads as 0, so the editor always has a number to
                // show.
                return (factor == null || double.IsNaN(factor.Value)) ? 0 : factor.Value;
            }

            set
            {
                ModelOrDummy.Factor = value;
                // Caching here lets UpdateFactorMode restore this value after a detour through
                // subtraction or ratio.
                _cachedFactor = value;
                OnPropertyChanged(nameof(Factor));
                // Passes 800 where type and data source changes pass 0.
                RequestRecalculation(800);
            }
        }

        public DataSourceViewModel DataSourceA { get; private set; }

        public DataSourceViewModel DataSourceB { get; private set; }

        /// <summary>
        /// The factor replaces operand B only for multiplication and division. For subtraction and
        /// ratio, B is selectable and the factor is hidden.
        /// </summary>
        public bool IsFactorSelectable => IsMultiplicationType || IsDivisionType;

        public bool IsDataSourceBSelectable => !IsFactorSelectable;
        #endregion

        #region methods
        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);
            UpdateDataSourceViewModels();
            // New results can change which sources exist, so the source lists and the kinetic
            // column visibility are refreshed together.
            UpdateGridColumns();
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();
            UpdateDataSourceViewModels();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    DataSourceA.DataSourceChanged -= DataSourceA_DataSourceChanged;
                    DataSourceB.DataSourceChanged -= DataSourceB_DataSourceChanged;

                    DataSourceA.Dispose();
                    DataSourceB.Dispose();
                }
            }

            // Unsubscribing and disposing happen at most once, guarded by _disposed, but the base
            // Dispose is called every time.
            base.Dispose(disposing);
        }

        private void DataSourceChanged(bool aSource)
        {
            if (_doRecalOnDataSourceChanged)
            {
                RequestRecalculation(0);
            }
            _doRecalOnDataSourceChanged = true;
        }

        private void UpdateDataSourceViewModels()
        {
            // The null-conditional calls let this run even when DataSourceA or DataSourceB has not
            // been assigned yet.
            DataSourceA?.Update();
            DataSourceB?.Update();
        }

        private void SetCalculationType(CalculationType type)
        {
            ModelOrDummy.CalculationType = type;
            OnPropertyChanged(() => IsSubtractionType);
            OnPropertyChanged(() => IsRatioType);
            OnPropertyChanged(() => IsMultiplicationType);
            OnPropertyChanged(() => IsDivisionType);
            UpdateFactorMode();
        }

        private void UpdateFactorMode()
        {
            // This writes the model directly, not through the Factor setter, so the cache is not
            // overwritten. Example: enter 2.5 under multiplication, switch to subtraction and the
            // model factor becomes 1, then switch to division and 2.5 comes back.
            ModelOrDummy.Factor = IsFactorSelectable ? _cachedFactor : DefaultFactor;
            // This branch is true exactly when the type is multiplication or division.
            if (!IsDataSourceBSelectable)
            {
                //only Datasource B should notice changes of Factor or CalculationType
                _doRecalOnDataSourceChanged = false;
                DataSourceB.Clear();
            }
            OnPropertyChanged(() => Factor);
            OnPropertyChanged(() => IsFactorSelectable);
            OnPropertyChanged(() => IsDataSourceBSelectable);
            // The type change causes one immediate recalculation here. The suppressed data source
            // event does not add a second one.
            RequestRecalculation(0);
        }

        private void UpdateGridColumns()
        {
            // The code reads Model, not ModelOrDummy, so a real model must be set. If operand A is
            // itself a basic calculation, its source A decides visibility. Otherwise, if B is one,
            // its source B decides. Otherwise either direct source being kinetic shows the
            // columns.
            var bcsA = Model.DataSourceA as BasicCalculationStep;
            var bcsB = Model.DataSourceB as BasicCalculationStep;
            var visible = false;

            if (bcsA != null)
            {
                visible = IsKineticSource(bcsA.DataSourceA);
            }
            else if (bcsB != null)
            {
                visible = IsKineticSource(bcsB.DataSourceB);
            }
            else
            {
                visible = IsKineticSource(ModelOrDummy.DataSourceA) || IsKineticSource(ModelOrDummy.DataSourceB);
            }

            // The slopes and kinetic results columns always get the same visibility, and a column
            // that is missing from the grid is skipped.
            var column = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Slopes);
            if (column != null) column.IsVisible = visible;

            column = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.KineticResults);
            if (column != null) column.IsVisible = visible;
        }

        /// <summary>
        /// A null step counts as not kinetic. Otherwise the step is kinetic when GetAncestor,
        /// called with true, finds a kinetic reduction step.
        /// </summary>
        private bool IsKineticSource(Step step) => step != null && step.GetAncestor(StepType.KineticReduction, true) != null;
        #endregion

        #region Event handler
        private void DataSourceA_DataSourceChanged(object sender, EventArgs e)
        {
            DataSourceChanged(true);
        }

        private void DataSourceB_DataSourceChanged(object sender, EventArgs e)
        {
            DataSourceChanged(false);
        }
        #endregion

    }
}
