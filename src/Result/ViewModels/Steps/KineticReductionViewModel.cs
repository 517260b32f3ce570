/*
 * View model for a kinetic reduction result step: it binds the calculation type, reading range,
 * baseline, rate and change parameters to the model, and shows only the result grid columns that
 * suit the chosen calculation type. Readings are 0-based on the model and 1-based in the UI, and
 * the property getters and setters convert between them. When the model is set or the parameters
 * update, UpdateReadings finds the enclosing kinetic loop to set MaxReading and fill in missing
 * begin, end and reading values. Each parameter setter stores the value and requests a
 * recalculation. The reading range ends request theirs with a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// ViewModel class of the KineticReductionStep
    /// </summary>
    internal class KineticReductionViewModel : ResultStepViewModel<KineticReductionStep>
    {
        /// <summary>
        /// MaxReading fallback when no kinetic loop is found, which leaves the reading range with
        /// no practical upper limit.
        /// </summary>
        private static readonly int MaxReadingDefault = int.MaxValue;
        /// <summary>
        /// UI end reading used when no loop count is known; it is stored on the model as 999.
        /// </summary>
        private static readonly int ReadingEndDefault = 1000;

        /// <summary>
        /// The recalculation delay time while the value is updating
        /// </summary>
        private static readonly int RecalculationDelay = 800;

        public KineticReductionViewModel(ResultStep step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
            : base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            // Each property is mapped to the same name, so validation errors for these model
            // properties appear on the matching view properties.
            ValidationManager.PropertyMapper.AddPropertyMapping("ReadingsBegin", "ReadingsBegin");
            ValidationManager.PropertyMapper.AddPropertyMapping("ReadingsEnd", "ReadingsEnd");
            ValidationManager.PropertyMapper.AddPropertyMapping("Reading", "Reading");
            ValidationManager.PropertyMapper.AddPropertyMapping("NumberOfReadings", "NumberOfReadings");
            ValidationManager.PropertyMapper.AddPropertyMapping("KineticWindow", "KineticWindow");
            ValidationManager.PropertyMapper.AddPropertyMapping("ChangeValue", "ChangeValue");
        }

        public CalculationType SelectedCalculationType
        {
            get { return ModelOrDummy.CalculationType; }

            set
            {
                // Choosing the current type again returns early, with no notifications and no
                // recalculation.
                if (value == ModelOrDummy.CalculationType)
                {
                    return;
                }

                ModelOrDummy.CalculationType = value;
                // The selectable flags all depend on the calculation type, so they are re-notified
                // here.
                OnCalculationTypeChanged();

                OnPropertyChanged(nameof(SelectedCalculationType));
                RequestRecalculation();
            }
        }

        public int ReadingsBegin
        {
            // The stored reading is shifted by one for display: a stored 0 shows as 1, and a null
            // also shows as 1.
            get { return ToReadingUI(ModelOrDummy.ReadingsBegin); }

            set
            {
                ModelOrDummy.ReadingsBegin = FromReadingUI(value);

                OnPropertyChanged(nameof(ReadingsBegin));
                // Recalculation is delayed by RecalculationDelay while the range ends are being
                // edited; ReadingsEnd does the same.
                RequestRecalculation(RecalculationDelay);
            }
        }

        public int ReadingsEnd
        {
            get { return ToReadingUI(ModelOrDummy.ReadingsEnd); }

            set
            {
                ModelOrDummy.ReadingsEnd = FromReadingUI(value);

                OnPropertyChanged(nameof(ReadingsEnd));
                RequestRecalculation(RecalculationDelay);
            }
        }

        public bool IsBaselinePointFromBeginning
        {
            // A null model value reads as false.
            get { return ModelOrDummy.FromBeginning ?? false; }

            set
            {
                // The comparison is against the nullable value. If the model holds null, setting
                // false is not equal, so false is stored and a recalculation runs. RateUnit,
                // KineticChangeType and UseZeroBase behave the same way.
                if (value == ModelOrDummy.FromBeginning)
                {
                    return;
                }

                ModelOrDummy.FromBeginning = value;

                OnPropertyChanged(nameof(IsBaselinePointFromBeginning));
                RequestRecalculation();
            }
        }

        public int Reading
        {
            get { return ToReadingUI(ModelOrDummy.Reading); }

            set
            {
                ModelOrDummy.Reading = FromReadingUI(value);

                OnPropertyChanged(nameof(Reading));
                RequestRecalculation();
            }
        }

        public int NumberOfReadings
        {
            // A null count reads as 0. This setter has no equality check, so setting the same
            // value still recalculates; the same holds for Reading, KineticWindow and ChangeValue.
            get { return ModelOrDummy.NumberOfReadings ?? 0; }

            set
            {
                ModelOrDummy.NumberOfReadings = value;

                OnPropertyChanged(nameof(NumberOfReadings));
                RequestRecalculation();
            }
        }

        public KineticRateUnit RateUnit
        {
            // PerMilliSecond is shown when no unit is stored; choosing it explicitly while null
            // still stores it.
            get { return ModelOrDummy.RateUnit ?? KineticRateUnit.PerMilliSecond; }

            set
            {
                if (value == ModelOrDummy.RateUnit)
                {
                    return;
                }

                ModelOrDummy.RateUnit = value;

                OnPropertyChanged(nameof(RateUnit));
                RequestRecalculation();
            }
        }

        public int KineticWindow
        {
            get { return ModelOrDummy.KineticWindow ?? 0; }

            set
            {
                ModelOrDummy.KineticWindow = value;

                OnPropertyChanged(nameof(KineticWindow));
                RequestRecalculation();
            }
        }

        public KineticChangeType KineticChangeType
        {
            get { return ModelOrDummy.KineticChangeType ?? KineticChangeType.Absolute; }

            set
            {
                if (value == ModelOrDummy.KineticChangeType)
                {
                    return;
                }

                ModelOrDummy.KineticChangeType = value;

                OnPropertyChanged(nameof(KineticChangeType));
                RequestRecalculation();
            }
        }

        public double ChangeValue
        {
            get { return ModelOrDummy.ChangeValue ?? 0; }

            set
            {
                ModelOrDummy.ChangeValue = value;

                OnPropertyChanged(nameof(ChangeValue));
                RequestRecalculation();
            }
        }

        public bool UseZeroBase
        {
            get { return ModelOrDummy.UseZeroBase ?? false; }

            set
            {
                if (value == ModelOrDummy.UseZeroBase)
                {
                    return;
                }

                ModelOrDummy.UseZeroBase = value;

                OnPropertyChanged(nameof(UseZeroBase));
                // UseZeroBase decides baseline selectability for KineticDependentCalculation, so
                // that flag is re-notified.
                OnPropertyChanged(() => IsBaselinePointSelectable);

                RequestRecalculation();
            }
        }

        public int MaxReading
        {
            // The value is kept in the base class's property storage rather than on the model.
            get { return Get<int>(nameof(MaxReading)); }
            set { Set(value, nameof(MaxReading)); }
        }

        /// <summary>
        /// The baseline point is always selectable for Range1ByMinMax, but for
        /// KineticDependentCalculation only when no zero base is used.
        /// </summary>
        public bool IsBaselinePointSelectable => SelectedCalculationType == CalculationType.Range1ByMinMax || (SelectedCalculationType == CalculationType.KineticDependentCalculation && UseZeroBase == false);

        public bool IsAdvancedParametersSelectable => SelectedCalculationType == CalculationType.BaselineCorrect ||
                                                                             SelectedCalculationType == CalculationType.KineticRange ||
                                                                             SelectedCalculationType == CalculationType.Range1ByMinMax ||
                                                                             SelectedCalculationType == CalculationType.KineticReductionSingle ||
                                                                             SelectedCalculationType == CalculationType.KineticReductionWindow ||
                                                                             SelectedCalculationType == CalculationType.KineticReductionSlopeZero ||
                                                                             SelectedCalculationType == CalculationType.KineticDependentCalculation;

        public bool IsRateSelectable => SelectedCalculationType == CalculationType.KineticReductionSingle ||
                                        SelectedCalculationType == CalculationType.KineticReductionWindow;

        public bool IsKineticWindowSelectable => SelectedCalculationType == CalculationType.KineticReductionWindow ||
                                                 SelectedCalculationType == CalculationType.KineticDependentCalculation;

        public override void AddResultData(ResultData resultData, Session session)
        {
            base.AddResultData(resultData, session);
            // Column visibility is refreshed only here, so changing the calculation type takes
            // effect in the grid with the next result data.
            UpdateGridColumns();
        }

        public override void UpdateParameters(Session session)
        {
            base.UpdateParameters(session);
            UpdateReadings();
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();
            UpdateReadings();
        }

        private void UpdateReadings()
        {
            // The loop's count becomes the highest selectable reading; with no loop found,
            // maxReading is null.
            var kineticLoopStep = FindKineticLoopStep();
            var maxReading = kineticLoopStep?.LoopCount;

            MaxReading = maxReading ?? MaxReadingDefault;

            // If either end is missing, both are reset: the beginning to the first reading, the
            // end to the loop count or 1000. For example, a loop count of 60 stores begin 0 and
            // end 59.
            if (ModelOrDummy.ReadingsBegin == null || ModelOrDummy.ReadingsEnd == null)
            {
                ModelOrDummy.ReadingsBegin = FromReadingUI(1);

                var end = maxReading ?? ReadingEndDefault;
                ModelOrDummy.ReadingsEnd = FromReadingUI(end);
            }

            // The single reading is defaulted on its own, to the first reading, stored as 0.
            if (ModelOrDummy.Reading == null)
            {
                ModelOrDummy.Reading = FromReadingUI(1);
            }
        }

        private KineticLoopStep FindKineticLoopStep()
        {
            Step parentStep = ModelOrDummy.Parent;
            // The search climbs the parents until it reaches a kinetic loop, cycle loop or
            // calculation step; if there is none, the result is null.
            while (parentStep != null && parentStep.Type != StepType.KineticLoop && parentStep.Type != StepType.KineticCycleLoop && !(parentStep is BasicCalculationStep))
            {
                parentStep = parentStep.Parent;
            }

            if (parentStep is BasicCalculationStep)
            {
                // If the parent step is calculation, then use Calc4.DataSourceA.Parent.
                Step dataSourceParentStep = ((BasicCalculationStep)parentStep).DataSourceA;
                // From DataSourceA the climb stops only at a kinetic loop; a cycle loop is not
                // accepted on this path. If none is found, the result is null.
                while (dataSourceParentStep != null && dataSourceParentStep.Type != StepType.KineticLoop)
                {
                    dataSourceParentStep = dataSourceParentStep.Parent;
                }

                return dataSourceParentStep as KineticLoopStep;
            }

            // Returns null when the climb ran out of parents or when the step found is not a
            // KineticLoopStep.
            return parentStep as KineticLoopStep;
        }

        private void OnCalculationTypeChanged()
        {
            OnPropertyChanged(() => IsAdvancedParametersSelectable);
            OnPropertyChanged(() => IsBaselinePointSelectable);
            OnPropertyChanged(() => IsRateSelectable);
            OnPropertyChanged(() => IsKineticWindowSelectable);
        }

        private void UpdateColumn(CalculationDataType type, bool isVisible)
        {
            // Columns missing from the grid settings are skipped, with no error.
            var column = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == type);
            if (column == null)
            {
                return;
            }

            column.IsVisible = isVisible;
        }

        private void UpdateGridColumns()
        {
            bool isKineticValueVisible = SelectedCalculationType == CalculationType.BaselineCorrect;
            bool isKineticSlopeRateVisible = SelectedCalculationType == CalculationType.KineticReductionSingle || SelectedCalculationType == CalculationType.KineticReductionWindow;
            bool isKineticRmaxRateVisible = SelectedCalculationType == CalculationType.KineticDependentCalculation;
            // Exactly one of the four rate-style columns is visible, with Rate as the fallback.
            // For example, KineticReductionAbove shows Rate together with Offset and HigherLimit.
            bool isKineticRateVisible = !isKineticValueVisible && !isKineticSlopeRateVisible && !isKineticRmaxRateVisible;

            bool hasAbsoluteChange = SelectedCalculationType == CalculationType.Range1ByMinMax || SelectedCalculationType == CalculationType.KineticReductionAbove || SelectedCalculationType == CalculationType.KineticReductionSlopeZero;

            bool hasHigherLimit = SelectedCalculationType == CalculationType.Range1ByMinMax || SelectedCalculationType == CalculationType.KineticReductionBelow ||
                                  SelectedCalculationType == CalculationType.KineticReductionAbove || SelectedCalculationType == CalculationType.KineticReductionSlopeZero;

            // The value, absolute and percent columns are shown together, only for
            // BaselineCorrect.
            UpdateColumn(CalculationDataType.Value, isKineticValueVisible);
            UpdateColumn(CalculationDataType.Absolute, isKineticValueVisible);
            UpdateColumn(CalculationDataType.Percent, isKineticValueVisible);

            UpdateColumn(CalculationDataType.SlopeRate, isKineticSlopeRateVisible);
            UpdateColumn(CalculationDataType.RmaxRate, isKineticRmaxRateVisible);
            UpdateColumn(CalculationDataType.Rate, isKineticRateVisible);

            UpdateColumn(CalculationDataType.Offset, hasAbsoluteChange);

            UpdateColumn(CalculationDataType.HigherLimit, hasHigherLimit);
        }

        private int ToReadingUI(int? reading)
        {
            // Model to UI: a null or 0 reading becomes 1.
            return (reading ?? 0) + 1;
        }

        private int FromReadingUI(int reading)
        {
            // UI to model: 1 becomes 0; this is the inverse of ToReadingUI for non-null values.
            return reading - 1;
        }
    }
}
