/*
 * Generic result view model for photometric measurement steps of any PhotometricMeasurementStep
 * subtype. It exposes the step's transmittance flag: changing it updates the model, notifies
 * bindings, requests a recalculation and marks the session dirty. Whenever result data is added,
 * the base handles it first. The grid's transmittance column is then shown or hidden to match that
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class PhotometricMeasurementResultViewModel<TStep> : ProtocolStepResultViewModel<TStep>, IPhotometricMeasurementResultViewModel
        where TStep : PhotometricMeasurementStep
    {
        #region Private fields

        /// <summary>
        /// Kept from the constructor argument, which is also passed to the base; it is invoked with
        /// a null-conditional call in the setter.
        /// </summary>
        private readonly Action _setSessionDirtyAction;

        #endregion

        #region Constructors

        #region Constructors

        public PhotometricMeasurementResultViewModel(ProtocolStep step,
                                                     PlateTemplate plateTemplate,
                                                     Guid viewId,
                                                     Action<List<Guid>, bool> resultDisableAction,
                                                     Action<bool> updateSessionXmlDataAction,
                                                     IAuthorization authorization,
                                                     Action setSessionDirty) :
            base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            _setSessionDirtyAction = setSessionDirty;
        } 
        #endregion

        #endregion

        #region Properties

        public bool UseTransmittance
        {
            get { return ModelOrDummy.UseTransmittance; }
            set
            {
                // There is no equality check, so every assignment, even of the same value,
                // recalculates and marks the session dirty.
                ModelOrDummy.UseTransmittance = value;
                OnPropertyChanged();
                RequestRecalculation();
                _setSessionDirtyAction?.Invoke();
            }
        }

        #endregion

        #region  Public Methods

        public override void AddResultData(ResultData resultData,
                                           Session session)
        {
            base.AddResultData(resultData, session);
            UpdateTransmittanceColumnVisibility();
        }

        #endregion

        #region Private Methods
        private void UpdateTransmittanceColumnVisibility()
        {
            // Grids without a transmittance column are left as they are. Otherwise visibility
            // follows ModelOrDummy.UseTransmittance, so a value of false hides the column.
            var transmittanceColumnSettings = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Transmittance);
            if (transmittanceColumnSettings == null)
            {
                return;
            }

            transmittanceColumnSettings.IsVisible = ModelOrDummy.UseTransmittance;
        }

        #endregion Private Methods
    }
}
