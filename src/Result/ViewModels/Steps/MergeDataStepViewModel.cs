/*
 * Wraps a merge-data result step for the UI. A DataSourceViewModel, built with this view model and
 * the view id, lets the user pick the steps to merge. Its DataSourceChanged event writes that
 * choice into the step model and asks for a recalculation. When result data arrives, the base
 * class handles it first; then the data source is refreshed and the absorbance and
 * merged-transmittance grid columns are switched on. Dispose detaches the event handler before it
 * disposes the data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.MergeData;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class MergeDataStepViewModel : ResultStepViewModel<MergeDataStep>
    {
        #region Constructors

        #region Constructors

        public MergeDataStepViewModel(ResultStep step,
                                      PlateTemplate plateTemplate,
                                      Guid viewId,
                                      Action<List<Guid>, bool> resultDisableAction,
                                      Action<bool> updateSessionXmlDataAction,
                                      IAuthorization authorization,
                                      Action setSessionDirty) :
            base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
            DataSource = new DataSourceViewModel(this, viewId);
            // Subscribed here and removed again in Dispose; this handler is the only path by which
            // the user's step selection reaches the model.
            DataSource.DataSourceChanged += DataSource_DataSourceChanged;
        } 
        #endregion

        #endregion

        #region Properties

        public DataSourceViewModel DataSource { get; private set; }

        #endregion

        #region Private Methods

        public override void AddResultData(ResultData resultData,
                                           Session session)
        {
            base.AddResultData(resultData, session);
            // Runs after the base call, so the data source and the grid columns are updated only
            // once the base has handled the new data.
            UpdateDataSourceViewModels();
            UpdateGridColumns();
        }

        protected override void OnModelSet()
        {
            base.OnModelSet();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    DataSource.DataSourceChanged -= DataSource_DataSourceChanged;
                    DataSource.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void DataSource_DataSourceChanged(object sender,
                                                  List<Step> stepsToBeMerged)
        {
            // Replaces the model's whole step list with the chosen steps rather than adding to it,
            // then requests a recalculation.
            Model.Steps = stepsToBeMerged;
            RequestRecalculation();
        }

        private void UpdateDataSourceViewModels()
        {
            if (DataSource != null)
            {
                DataSource.Update();
            }
        }

        private void UpdateGridColumns()
        {
            // Each column type is looked up separately and forced visible only if the grid has
            // one; a missing column is skipped without error.
            var abs = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.Abs);
            if (abs != null)
            {
                abs.IsVisible = true;
            }

            var trans = ResultGrid.Settings.Columns.FirstOrDefault(x => x.DataType == CalculationDataType.MergedTransmittance);
            if (trans != null)
            {
                trans.IsVisible = true;
            }
        }
        #endregion
    }
}
