/*
 * Builds a plate view model that decides, each time a selection gesture starts, whether it is a
 * plate selection or a pipetting selection. The choice depends on the item pressed and on the Ctrl
 * key. Only items reporting data can be selected. A header selection is not ended while a
 * selection from a header is still in progress. The protected constructor loads the plate's wells,
 * sizes the item grid from the current template and then builds the row and column headers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class MicroDropPlateViewModel : PlateViewModel
    {
        #region Constructors

        public MicroDropPlateViewModel(IEventAggregator eventAggregator, ILayoutManager layoutManager, Plate model,
            SampleGroupsViewModel sampleGroups, ClipboardViewModel clipboard, UiUndoManager undoManager,
            PipetContentViewModel pipetContent, PlateLayoutViewModel plateLayout, Guid viewId)
            : base(
                eventAggregator, layoutManager, model, sampleGroups, clipboard, undoManager, pipetContent, plateLayout,
                viewId)
        {
        }

        /// <summary>
        /// Uses the shorter base constructor and fills the grid itself: a template with WellCountX
        /// 12 and WellCountY 8 gives a 12 by 8 item array of 96 slots. The headers are set only
        /// after the array exists.
        /// </summary>
        protected MicroDropPlateViewModel(Guid viewId, Plate plate, ILayoutManager layoutManager,
            IEventAggregator eventAggregator)
            : base(viewId, plate, eventAggregator)
        {
            _wells = layoutManager.GetWells(plate.Id);
            _itemArray = new ISelectableItem[layoutManager.CurrentTemplate.WellCountX,
                layoutManager.CurrentTemplate.WellCountY];

            SetOrUpdateHeaders(layoutManager.CurrentTemplate.WellCountX, layoutManager.CurrentTemplate.WellCountY);
        }

        #endregion

        #region Overrides

        public override void OnHeaderSelectionEnding(IList<IHeaderViewModel> headers, HeaderType headerType)
        {
            // While _isSelectingFromHeader is set the call returns at once; otherwise the
            // selection is ended through the base with a null item, and headers and headerType are
            // not passed on.
            if (_isSelectingFromHeader)
            {
                return;
            }

            base.OnSelectionEnding(null);
        }

        protected override void OnSelectionStarting(ISelectableItem startItem, bool ctrlPressed)
        {
            // Pipetting is chosen when Ctrl is held and wells are already selected, when the well
            // holds a sample, or when it has no underlying Well; a plain click on an empty well
            // gives Plate.
            if (startItem is WellViewModel)
            {
                // Choose selection mode
                SelectionMode =
                    ((ctrlPressed && SelectedWells.Count > 0) || ((WellViewModel) startItem).Sample != null ||
                     ((WellViewModel) startItem).Well == null)
                        ? SelectionMode.Pipetting
                        : SelectionMode.Plate;
            }
            else
            {
                // Any item that is not a well, such as a header item, always starts a pipetting
                // selection.
                SelectionMode = SelectionMode.Pipetting;
            }
        }

        protected override bool CanSelect(ISelectableItem item)
        {
            // Items without data are never selectable.
            return item.HasData;
        }

        #endregion
    }
}
