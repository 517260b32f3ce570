/*
 * Implements a row or column header of a plate grid. It collects the wells lying in its row or
 * column and works out whether a pipette cue should be shown for them. The header items come from
 * the grid selector. The header listens to property and selection changes on both the grid
 * selector and the header selector, and raises ShowPipette and related notifications when one of
 * the inputs it reads changes. The grid selector is cast to PlateLayoutWellSelectorViewModelBase
 * without a check, so any other ISelectableGrid fails with InvalidCastException. Dispose detaches
 * the handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public class PlateHeaderViewModel : HeaderViewModel
    {
        private readonly ISelectableGrid _gridSelector;

        private IList<WellViewModel> _wellHeaderItems;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">HeaderType</param>
        /// <param name="index"></param>
        /// <param name="headerSelector">HeaderSelectorViewModel</param>
        /// <param name="gridSelector">PlateLayoutWellSelectorViewModelBase</param>
        public PlateHeaderViewModel(HeaderType type, int index, HeaderSelectorViewModel headerSelector,
            ISelectableGrid gridSelector)
            : base(type, index, headerSelector)
        {
            // gridSelector is checked before headerSelector; either null argument throws
            // ArgumentNullException.
            if (gridSelector == null)
            {
                throw new ArgumentNullException("gridSelector");
            }

            if (headerSelector == null)
            {
                throw new ArgumentNullException("headerSelector");
            }

            _gridSelector = gridSelector;
            // Must run after _gridSelector is assigned, because it asks the grid selector for this
            // header's items.
            SetOrUpdateHeaderItems();

            ((PlateLayoutWellSelectorViewModelBase) _gridSelector).PropertyChanged += WellSelector_PropertyChanged;
            ((PlateLayoutWellSelectorViewModelBase) _gridSelector).SelectionChanged += WellSelector_SelectionChanged;
            headerSelector.PropertyChanged += HeaderSelector_PropertyChanged;
        }

        /// <summary>
        /// Checks if well headeritems has content
        /// </summary>
        public bool ItemsHaveContent
        {
            get
            {
                // Return false if items is null
                if (_wellHeaderItems != null)
                {
                    // True when every well either has no data or already has a sample; for three
                    // wells where one has data but no sample, the result is false. An empty list
                    // gives true, and a null list gives false.
                    return
                        _wellHeaderItems.All(i => !i.HasData || i.HasSample);
                }
                return false;
            }
        }

        public override IEnumerable<ISelectableItem> HeaderItems
        {
            get { return _wellHeaderItems; }
        }

        public bool GridHasSelection
        {
            // True as soon as the grid selector reports any selected item.
            get { return _gridSelector != null && _gridSelector.SelectedItems.Any(); }
        }

        public bool ShowPipette
        {
            get
            {
                // The pipette only shows in Plate mode. If the header has data, the button is up,
                // some well has data without a sample and Ctrl is not combined with a grid
                // selection, it shows. Otherwise it shows only while a left-button selection is
                // running, either with Ctrl up, or with Ctrl down and no non-adjacent selection.
                // For example, with the button down but no selection under way, it stays hidden.
                var wellSelector = (PlateLayoutWellSelectorViewModelBase) _gridSelector;
                var selector = (HeaderSelectorViewModel) Selector;

                if (wellSelector.SelectionMode == SelectionMode.Plate)
                {
                    if (!HasData || selector.LeftMouseButtonDown || ItemsHaveContent ||
                        (wellSelector.IsCtrlPressed && GridHasSelection))
                    {
                        if (selector.LeftMouseButtonSelecting && !wellSelector.IsCtrlPressed)
                        {
                            return true;
                        }

                        return selector.LeftMouseButtonSelecting && wellSelector.IsCtrlPressed &&
                               !selector.NonAdjacentSelection;
                    }

                    return true;
                }

                return false;
            }
        }

        public override void SetOrUpdateHeaderItems()
        {
            // Rebuilds the list from the grid selector on each call, replacing the previous one.
            _wellHeaderItems =
                _gridSelector.GetHeaderItems(this).Select(i => i as WellViewModel).ToList();

            // Each property that reads the item list is announced after the list is replaced, so
            // bindings re-read the new wells.
            OnPropertyChanged(() => ItemsHaveContent); // Update onproperty

            OnPropertyChanged(() => ShowPipette); // Update
            OnPropertyChanged(() => HeaderItems); // Update
            OnPropertyChanged(() => HasData); // Update
        }

        /// <summary>
        /// Handlers are removed only on the first dispose with disposing true, which drops the
        /// references the selectors' event lists hold to this header; the base Dispose is called in
        /// every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    var selector = _gridSelector as PlateLayoutWellSelectorViewModelBase;
                    if (selector != null)
                    {
                        selector.PropertyChanged -= WellSelector_PropertyChanged;
                        selector.SelectionChanged -= WellSelector_SelectionChanged;
                    }

                    var headerSelector = Selector as HeaderSelectorViewModel;
                    if (headerSelector != null)
                    {
                        headerSelector.PropertyChanged -= HeaderSelector_PropertyChanged;
                    }
                }
            }
            base.Dispose(disposing);
        }

        private void WellSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes raised for other selectors are ignored; only the one whose
            // identifier matches this grid selector refreshes the selection-dependent properties.
            if (e.SelectorIdentifier == _gridSelector.Identifier)
            {
                OnPropertyChanged(() => GridHasSelection);
                OnPropertyChanged(() => ShowPipette);
            }
        }

        private void WellSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are plain strings matched against the selector's property names, so
            // renaming one of those properties silently stops the ShowPipette refresh.
            switch (e.PropertyName)
            {
                case "SelectionMode":
                case "LeftMouseButtonDown":
                case "LeftMouseButtonSelecting":
                case "IsCtrlPressed":
                    OnPropertyChanged(() => ShowPipette);
                    break;
            }
        }

        private void HeaderSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are the header selector properties that ShowPipette reads; other changes do
            // not affect it.
            switch (e.PropertyName)
            {
                case "LeftMouseButtonDown":
                case "NonAdjacentSelection":
                case "LeftMouseButtonSelecting":
                    OnPropertyChanged(() => ShowPipette);
                    break;
            }
        }
    }
}
