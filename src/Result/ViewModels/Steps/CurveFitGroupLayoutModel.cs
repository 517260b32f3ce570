using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Printing;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
using Brimerel.MIP.UI.App.WpfUI.Common.Interfaces;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    /// <summary>
    /// The curve fit group layout model.
    /// </summary>
    /// <typeparam name="TM">
    /// The owner step view model type.
    /// </typeparam>
    /// <typeparam name="TS">
    /// The result step type.
    /// </typeparam>
    /// <typeparam name="TR">
    /// The result row type.
    /// </typeparam>
    public abstract class CurveFitGroupLayoutModel<TM, TS, TR> : CurveFitGroupModel<TM, TS, TR>
        where TM : ResultStepViewModel<TS>, ICurveFitStep
        where TS : ResultStep
        where TR : ResultRow
    {
        /// <summary>
        ///     The authorization.
        /// </summary>
        private readonly IAuthorization _authorization;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveFitGroupLayoutModel{TM,TS,TR}"/> class.
        /// </summary>
        /// <param name="ownerModel">
        /// The owner model.
        /// </param>
        /// <param name="disableAction">
        /// The disable action.
        /// </param>
        /// <param name="authorization">
        /// The authorization.
        /// </param>
        protected CurveFitGroupLayoutModel(TM ownerModel, Action<List<Guid>, bool> disableAction, IAuthorization authorization)
            : base(ownerModel, disableAction, authorization)
        {
            SwitchViewCommand = new RelayCommand(
                p =>
                    {
                        // Only a ResultViewMode that differs from the current mode is acted on;
                        // any other parameter is ignored.
                        if (p is ResultViewMode && (ResultViewMode)p != ViewMode)
                        {
                            ViewMode = p is ResultViewMode ? (ResultViewMode)p : ResultViewMode.LayoutView;

                            // The cast through object lets the generic Step be tested against the
                            // concrete type; only a standard curve step gets the new mode mirrored
                            // to it.
                            if (((object)Step) is StandardCurveStepViewModel)
                            {
                                ((StandardCurveStepViewModel)((object)Step)).ViewMode = ViewMode;
                            }
                        }
                    });

            ExportViewToExcelCommand = new RelayCommand(
                p =>
                    {
                        // Export and print work on whichever view mode is current when the command
                        // runs.
                        OwnerModel.ExportViewToExcel(ViewMode);
                    });

            PrintViewCommand = new RelayCommand(
                p =>
                    {
                        OwnerModel.PrintView(ViewMode);
                    });
            // New groups always start in layout view.
            ViewMode = ResultViewMode.LayoutView;
            _authorization = authorization;
        }

        /// <summary>
        /// Gets the switch view command.
        /// </summary>
        public RelayCommand SwitchViewCommand { get; private set; }

        /// <summary>
        /// Gets the export view to excel command.
        /// </summary>
        public RelayCommand ExportViewToExcelCommand { get; private set; }
        /// <summary>
        /// Gets the print view command.
        /// </summary>
        public RelayCommand PrintViewCommand { get; private set; }

        /// <summary>
        /// Gets or sets the layout model.
        /// </summary>
        public ResultLayoutViewModel LayoutModel
        {
            get
            {
                return Get<ResultLayoutViewModel>("LayoutModel");
            }

            set
            {
                Set(value, "LayoutModel");
            }
        }

        /// <summary>
        /// The activate view model.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        public override void ActivateViewModel(Session session)
        {
            base.ActivateViewModel(session);

            if (LayoutModel != null)
            {
                // The layout is refreshed with false here, while the first creation in Reload
                // passes true.
                LayoutModel.UpdateLayout(session, false);
            }
        }

        /// <summary>
        /// The reset.
        /// </summary>
        /// <param name="sampleGroup">
        /// The sample group.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="curveFits">
        /// The curve fits.
        /// </param>
        /// <param name="graphData">
        /// The graph data.
        /// </param>
        /// <param name="settings">
        /// The settings.
        /// </param>
        /// <param name="standardRows">
        /// The standard rows.
        /// </param>
        /// <param name="targetRows">
        /// The target rows.
        /// </param>
        /// <param name="errors">
        /// The errors.
        /// </param>
        public override void Reset(SampleGroup sampleGroup, Session session, ICurveFit curveFits, IGraphData graphData, Reader.Domain.CurveFitGraphSetting settings, List<CurveFitResultRow> standardRows, List<TR> targetRows, List<ValidationError> errors)
        {
            if (sampleGroup == null)
            {
                // Checked here so a null group fails before any base reset work is done.
                throw new ArgumentNullException("sampleGroup");
            }

            base.Reset(sampleGroup, session, curveFits, graphData, settings, standardRows, targetRows, errors);
        }

        /// <summary>
        /// The reload.
        /// </summary>
        /// <param name="step">
        /// The step.
        /// </param>
        /// <param name="session">
        /// The session.
        /// </param>
        protected override void Reload(ResultStep step, Session session)
        {
            base.Reload(step, session);

            // A layout cannot be built without an owner, since the plate template and event
            // aggregator both come from it.
            if (OwnerModel == null)
            {
                return;
            }

            // An existing layout is reused and only its results are cleared, so the plate setup is
            // kept between reloads.
            if (LayoutModel != null)
            {
                LayoutModel.ClearResults(false);
            }
            else
            {
                LayoutModel = new ResultLayoutViewModel(OwnerModel, OwnerModel.ResultLayout.PlateTemplate, null, ViewId, _authorization, OwnerModel.ResultLayout.EventAggregator);
                
                // apply updates for whichever layout is at the moment
                LayoutModel.UpdateLayout(session, true);
            }

            // The execution flag is passed on so the layout can treat results from a run still in
            // progress differently.
            LayoutModel.AddResults(Results, session.IsExecuting);

            // Exactly one of the grid and the layout is visible at a time, chosen by the current
            // view mode.
            if (ViewMode == ResultViewMode.GridView)
            {
                GridModel.IsViewVisible = true;
                LayoutModel.IsViewVisible = false;
            }
            else
            {
                GridModel.IsViewVisible = false;
                LayoutModel.IsViewVisible = true;
            }

            // Show Plates
            PlateInfos = new ObservableCollection<IPlateInfo>(LayoutModel.Plates);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // PlateInfos is only filled once LayoutModel exists, so it is cleared only in that
            // case before the base dispose.
            if (LayoutModel != null)
            {
                PlateInfos.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
