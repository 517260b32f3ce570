/*
 * Builds the plate view model used to pick an area of a plate. The constructor takes the grid size
 * and micro-drop type from the layout manager's current template and the wells from the layout
 * manager for this plate. It then sets headers and has the base build the well wrappers through
 * the two factory overrides. Each wrapper is an AreaDefinitionWellViewModel that carries the
 * micro-drop flag. Selection changes are deliberately not forwarded, so picking wells here
 * notifies nobody.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls.AreaDefinition
{
    #region Namespace Inclusions

    using System;
    using System.Collections.Generic;

    using Microsoft.Practices.Prism.Events;

    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Well = Brimerel.MIP.UI.SessionModule.Layout.Model.Well;
    using Brimerel.MIP.UI.SessionModule.ViewModels;

    #endregion

    /// <summary>
    /// Provides the ViewModel for the control to select a area.
    /// </summary>
    public class AreaDefinitionPlateViewModel : SessionPlateViewModelBase
    {
        #region Fields

        private readonly PlateTemplate _plateTemplate;
        private readonly ILayoutManager _layoutManager;

        #endregion

        #region Constructors and Finalizer

        /// <summary>
        /// The base constructor runs before these checks, so it receives plate and eventAggregator
        /// unvalidated; a layout manager without a current template is rejected because every
        /// sizing step below reads it.
        /// </summary>
        public AreaDefinitionPlateViewModel(Guid viewId, ILayoutManager layoutManager, Layout.Model.Plate plate, IEventAggregator eventAggregator, bool useHeaders = true)
            : base(plate, viewId, eventAggregator, useHeaders)
        {
            if (plate == null)
            {
                throw new ArgumentNullException("plate");
            }

            if (layoutManager == null)
            {
                throw new ArgumentNullException("layoutManager");
            }

            if (layoutManager.CurrentTemplate == null)
            {
                throw new ArgumentException("Plate template is missing.", "layoutManager");
            }

            this._layoutManager = layoutManager;
            this._plateTemplate = layoutManager.CurrentTemplate;
            this._wells = layoutManager.GetWells(plate.Id);
            // The selection array is sized column count by row count; for example, a template with
            // WellCountX 12 and WellCountY 8 gives a 12-by-8 array.
            this._itemArray = new ISelectableItem[layoutManager.CurrentTemplate.WellCountX, layoutManager.CurrentTemplate.WellCountY];

            this.SetOrUpdateHeaders(layoutManager.CurrentTemplate.WellCountX, layoutManager.CurrentTemplate.WellCountY);
            // Wrappers are created last, after _wells, _itemArray and the headers have been
            // assigned.
            this.CreateWellWrappers();
        }

        #endregion

        #region Overrides of ItemSelectableViewModelBase<AreaDefinitionWellViewModel>

        /// <summary>
        /// Empty on purpose: selecting wells for an area must not publish selection changes.
        /// </summary>
        protected override void OnNotifySelectionChange(IList<ISelectableItem> selection)
        {
            // Do nothing in the protocol area selection
        }

        #region Overrides of SessionPlateViewModel

        /// <summary>
        /// Builds the wrapper for an existing layout well; the micro-drop flag is read from the
        /// template on every call.
        /// </summary>
        protected override WellViewModel CreateWellViewModel(int index, Well well)
        {
            var isMicroDrop = this._plateTemplate.Type == PlateTemplateType.MicroDrop;

            return new AreaDefinitionWellViewModel(this, well, index, isMicroDrop, this.ViewId);
        }

        /// <summary>
        /// Builds the wrapper for a grid position with no layout well; row and column are passed in
        /// the order the grid constructor of AreaDefinitionWellViewModel expects, which is the
        /// reverse of this method's parameter order.
        /// </summary>
        protected override WellViewModel CreateWellViewModel(int index, int column, int row)
        {
            var isMicroDrop = this._plateTemplate.Type == PlateTemplateType.MicroDrop;

            return new AreaDefinitionWellViewModel(this, row, column, index, isMicroDrop, this.ViewId);
        }

        #endregion

        #endregion
    }
}
