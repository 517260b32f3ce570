/*
 * Builds a ribbon category for the plate layout. It holds one sample definition page with edit,
 * plate, cuvette and print groups, and each command calls into PlateLayoutViewModel or into the
 * print delegate passed in. The commands' enabled state and the visibility of the plate and
 * cuvette groups are recomputed when the layout, its undo manager, its clipboard or its plate
 * collection raise change notifications. AddOrUpdate and Remove publish the category, or an empty
 * list, through the SetToRibbon event. Dispose clears every command's delegates and detaches the
 * handlers attached in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Extensions;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using SessionModuleResources = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    public class PlateLayoutRibbonViewModel : PlateLayoutViewModelBase
    {
        /// <summary>
        /// The layout the commands act on and read their state from; it is also the source of every
        /// change notification this class handles.
        /// </summary>
        private readonly PlateLayoutViewModel _plateLayout;

        /// <summary>
        /// The category holds the single page, and the page holds the four groups in the order they
        /// are added in the constructor.
        /// </summary>
        private readonly CategoryModel _plateLayoutCategory;
        private readonly PageModel _sampleDefinitionPage;
        private readonly PageGroupModel _editGroup;
        private readonly PageGroupModel _plateGroup;
        private readonly PageGroupModel _cuvetteGroup;
        private readonly PageGroupModel _printGroup;

        /// <summary>
        /// Each command pairs an action on the layout with an enabled check; the checks ignore the
        /// command parameter.
        /// </summary>
        private readonly CommandModel _clearAllCommand;
        private readonly CommandModel _clearCommand;
        private readonly CommandModel _copyCommand;
        private readonly CommandModel _cutCommand;
        private readonly CommandModel _editSamplesCommand;
        private readonly CommandModel _undoCommand;
        private readonly CommandModel _redoCommand;
        private readonly CommandModel _addPlateCommand;
        private readonly CommandModel _addCuvetteCommand;
        private readonly CommandModel _printLayoutCommand;

        private readonly IEventAggregator _eventAggregator;

        #region Constructors

        /// <summary>
        /// Builds the plate layout category: one sample definition page with the edit, plate, cuvette and print groups,
        /// whose commands call the plate layout view model, and follows the layout's state to enable them.
        /// </summary>
        public PlateLayoutRibbonViewModel(IEventAggregator eventAggregator, PlateLayoutViewModel plateLayout, Guid viewId,
            Action<ExportCommand, string, bool, Guid, bool, string> printLayout)
            : base(viewId)
        {
            // The event aggregator is kept only for publishing the category in AddOrUpdate and
            // Remove.
            _eventAggregator = eventAggregator;
            _plateLayout = plateLayout;

            _plateLayoutCategory = new CategoryModel { Name = SessionModuleResources.PlateLayoutHeader, Style = "RibbonPageCategoryPlateLayoutToolsStyle" };
            _sampleDefinitionPage = new PageModel { Name = SessionModuleResources.RibbonPageSampleDefinitionCaption };
            _editGroup = new PageGroupModel { Name = SessionModuleResources.RibbonPageGroupEditCaption };
            _plateGroup = new PageGroupModel { Name = SessionModuleResources.RibbonPageGroupPlateCaption };
            _cuvetteGroup = new PageGroupModel { Name = SessionModuleResources.RibbonPageGroupCuvetteCaption };
            _printGroup = new PageGroupModel { Name = SessionModuleResources.RibbonPageGroupPrintCaption };

            // Each predicate reads the current layout state every time it is evaluated; the same
            // checks also set Enabled directly in the change handlers below.
            _clearAllCommand = new CommandModel(() => _plateLayout.ClearContent(), x => IsClearAllCommandEnabled()) { Style = "BarButtonItemClearAllStyle", Caption = SessionModuleResources.ClearAll };
            _clearCommand = new CommandModel(() => _plateLayout.ClearSelection(), x => IsClearCommandEnabled()) { Style = "BarButtonItemClearStyle", Caption = SessionModuleResources.BarButtonItemClearContent };
            _copyCommand = new CommandModel(() => _plateLayout.CopySelection(), x => IsCopyCommandEnabled()) { Style = "BarButtonItemCopyStyle", Caption = SessionModuleResources.Copy };
            _cutCommand = new CommandModel(() => _plateLayout.CutSelection(), x => IsCutCommandEnabled()) { Style = "BarButtonItemCutStyle", Caption = SessionModuleResources.BarButtonItemCutContent };
            _editSamplesCommand = new CommandModel(() => _plateLayout.EditSelection(), x => IsEditCommandEnabled()) { Style = "BarButtonItemEditSamplesStyle", Caption = SessionModuleResources.EditSamples };
            _undoCommand = new CommandModel(() => _plateLayout.Undo(), x => IsUndoCommandEnabled()) { Style = "BarButtonItemUndoStyle", Caption = SessionModuleResources.BarButtonItemUndoContent };
            _redoCommand = new CommandModel(() => _plateLayout.Redo(), x => IsRedoCommandEnabled()) { Style = "BarButtonItemRedoStyle", Caption = SessionModuleResources.BarButtonItemRedoContent };
            _addPlateCommand = new CommandModel(() => _plateLayout.AddPlateCommand.Execute(null), x => IsAddPlateCommandEnabled()) { Style = "BarButtonItemAddPlateStyle", Caption = SessionModuleResources.AddPlate };
            // Add cuvette runs the layout's AddPlateCommand as well, exactly like add plate; only
            // its enabled check differs, using CanAddCuvette instead of CanAddPlate.
            _addCuvetteCommand = new CommandModel(() => _plateLayout.AddPlateCommand.Execute(null), x => IsAddCuvetteCommandEnabled()) { Style = "BarButtonItemAddCuvetteStyle", Caption = SessionModuleResources.BarButtonItemAddCuvetteContent };
            // Print calls the injected delegate with ExportCommand.AreaDefinition and fixed
            // remaining arguments; its enabled state is never updated by the handlers in this
            // class.
            _printLayoutCommand = new CommandModel(() => printLayout(ExportCommand.AreaDefinition, string.Empty, false, Guid.Empty, false, null), x => IsPrintLayoutCommandEnabled()) { Style = "BarButtonItemPrintStyle", Caption = SessionModuleResources.BarButtonItemPrintLayoutContent, Hint = SessionModuleResources.BarButtonItemPrintHint };

            // The edit group receives its seven commands in this list order.
            _editGroup.Commands.AddRange(new[] { _clearAllCommand, _clearCommand, _copyCommand, _cutCommand, _editSamplesCommand, _undoCommand, _redoCommand });
            _plateGroup.Commands.Add(_addPlateCommand);
            _cuvetteGroup.Commands.Add(_addCuvetteCommand);
            _printGroup.Commands.Add(_printLayoutCommand);
            _sampleDefinitionPage.Groups.AddRange(new[] { _editGroup, _plateGroup, _cuvetteGroup, _printGroup });
            _plateLayoutCategory.Pages.Add(_sampleDefinitionPage);

            // Each subscription made here is undone in Dispose; without that the layout and its
            // parts would keep this ribbon alive through their event lists.
            _plateLayout.PropertyChanged += PlateLayout_PropertyChanged;
            _plateLayout.UndoManager.PropertyChanged += UndoManager_PropertyChanged;
            _plateLayout.Clipboard.PropertyChanged += Clipboard_PropertyChanged;
            _plateLayout.Plates.CollectionChanged += Plates_CollectionChanged;
            // No change event reports the starting state, so the plate and cuvette groups are
            // shown or hidden once here to match ShowGrid and IsLocked.
            UpdatePlateAndCuvetteGroupVisibility();
        }

        #endregion

        #region Properties

        public CategoryModel Ribbon
        {
            get { return _plateLayoutCategory; }
        }

        public CommandModel ClearAllCommand
        {
            get { return _clearAllCommand; }
        }

        public CommandModel UndoCommand
        {
            get { return _undoCommand; }
        }

        public CommandModel RedoCommand
        {
            get { return _redoCommand; }
        }

        public CommandModel AddPlateCommand
        {
            get { return _addPlateCommand; }
        }

        public CommandModel AddCuvetteCommand
        {
            get { return _addCuvetteCommand; }
        }
        #endregion

        #region Public Methods

        public void AddOrUpdate()
        {
            // Publishes a new list holding only this category each time it is called.
            _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel> { Ribbon });
        }


        public void Remove()
        {
            // Publishes an empty category list through the same event.
            _eventAggregator.GetEvent<SetToRibbon>().Publish(new List<CategoryModel>());
        }


        /// <summary>
        /// Rechecks only the two add commands; the other commands are left as they are.
        /// </summary>
        public void UpdateEditability()
        {
            _addPlateCommand.Enabled = IsAddPlateCommandEnabled();
            _addCuvetteCommand.Enabled = IsAddCuvetteCommandEnabled();
        }

        public void PlateTemplateChanged()
        {
            // Reapplies the plate and cuvette group visibility from the layout's current ShowGrid
            // and IsLocked values.
            UpdatePlateAndCuvetteGroupVisibility();
        }

    
        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            // Work runs only on the first dispose with disposing true, while base.Dispose is
            // always called.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources
                    _plateLayoutCategory.Pages.SelectMany(e => e.Groups).SelectMany(e => e.Commands).ToList().ForEach(e => e.ClearDelegates());
                    _plateLayout.PropertyChanged -=PlateLayout_PropertyChanged;
                    // The undo manager, clipboard and plate collection are each checked for null
                    // before detaching, while the layout itself is not.
                    if (_plateLayout.UndoManager != null)
                    {
                        _plateLayout.UndoManager.PropertyChanged -= UndoManager_PropertyChanged;
                    }
                    if (_plateLayout.Clipboard != null)
                    {
                        _plateLayout.Clipboard.PropertyChanged -= Clipboard_PropertyChanged;
                    }
                    if(_plateLayout.Plates != null)
                    {
                        _plateLayout.Plates.CollectionChanged -= Plates_CollectionChanged;
                    }
                }
            }
            base.Dispose(disposing);
        }


        #endregion

        #region Private Methods
        private void UndoManager_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Each of HasRedos and HasUndos refreshes only its own command; the names are taken
            // from the property expressions, not written out as strings.
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.UndoManager.HasRedos))
            {
                _redoCommand.Enabled = IsRedoCommandEnabled();
            }
            if (args.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.UndoManager.HasUndos))
            {
                _undoCommand.Enabled = IsUndoCommandEnabled();
            }
        }

        private void PlateLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Plate/Cuvette contet was changed
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.ShowGrid))
            {
                UpdateEditability();
            }            

            // Cut and clear follow HasSelectionContent, while copy and edit follow the variant
            // without the blank, so the two pairs can differ for the same selection.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.HasSelectionContent))
            {
                _cutCommand.Enabled = IsCutCommandEnabled();
                _clearCommand.Enabled = IsClearCommandEnabled();
            }
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.HasSelectionContentWithoutSpesificBlank))
            {
                _copyCommand.Enabled = IsCopyCommandEnabled();
                _editSamplesCommand.Enabled = IsEditCommandEnabled();
            }
            // Locking or unlocking touches every command except print, and then reapplies group
            // visibility.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => _plateLayout.IsLocked))
            {
                _clearAllCommand.Enabled = IsClearAllCommandEnabled();
                _copyCommand.Enabled = IsCopyCommandEnabled();
                _cutCommand.Enabled = IsCutCommandEnabled();
                _editSamplesCommand.Enabled = IsEditCommandEnabled();
                _clearCommand.Enabled = IsClearCommandEnabled();
                _addPlateCommand.Enabled = IsAddPlateCommandEnabled();
                _addCuvetteCommand.Enabled = IsAddCuvetteCommandEnabled();                
                _redoCommand.Enabled = IsRedoCommandEnabled();
                _undoCommand.Enabled = IsUndoCommandEnabled();

                UpdatePlateAndCuvetteGroupVisibility();
            }
        }

        private void Clipboard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is used only to name the HasContent property for the comparison.
            var clipboard = sender as ClipboardViewModel;

            // Clipboard content blocks copy, cut, edit, clear and redo, so all five are rechecked;
            // undo does not depend on the clipboard and is left unchanged.
            if (e.PropertyName == PropertyHelper.GetPropertyName(() => clipboard.HasContent))
            {
                _copyCommand.Enabled = IsCopyCommandEnabled();
                _cutCommand.Enabled = IsCutCommandEnabled();
                _editSamplesCommand.Enabled = IsEditCommandEnabled();
                _clearCommand.Enabled = IsClearCommandEnabled();
                _redoCommand.Enabled = IsRedoCommandEnabled();
            }
        }

        private void Plates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any change to the plate collection, whether an add, remove or reset, rechecks
            // whether another plate or cuvette can be added.
            UpdateEditability();
        }

        private bool IsCutCommandEnabled()
        {
            // For example, a selection with content, an empty clipboard and an unlocked layout
            // enable cut; filling the clipboard disables it again.
            return _plateLayout.HasSelectionContent && !_plateLayout.Clipboard.HasContent && !_plateLayout.IsLocked;
        }

        private bool IsCopyCommandEnabled()
        {
            // Uses HasSelectionContentWithoutSpesificBlank, unlike cut and clear, which use
            // HasSelectionContent.
            return _plateLayout.HasSelectionContentWithoutSpesificBlank && !_plateLayout.Clipboard.HasContent && !_plateLayout.IsLocked;
        }
        private bool IsClearAllCommandEnabled()
        {
            // Depends only on the lock, so clear all stays enabled on an empty unlocked layout.
            return !_plateLayout.IsLocked;
        }

        private bool IsClearCommandEnabled()
        {
            return _plateLayout.HasSelectionContent && !_plateLayout.Clipboard.HasContent && !_plateLayout.IsLocked;
        }

        private bool IsEditCommandEnabled()
        {
            return _plateLayout.HasSelectionContentWithoutSpesificBlank && !_plateLayout.Clipboard.HasContent && !_plateLayout.IsLocked;
        }

        private bool IsUndoCommandEnabled()
        {
            // Undo is not blocked by clipboard content, while redo is.
            return _plateLayout.UndoManager.HasUndos && !_plateLayout.IsLocked;
        }

        private bool IsRedoCommandEnabled()
        {
            return _plateLayout.UndoManager.HasRedos && !_plateLayout.Clipboard.HasContent && !_plateLayout.IsLocked;
        }

        private bool IsAddPlateCommandEnabled()
        {
            // The layout's checks are called with a null parameter, as if from a parameterless
            // command.
            return _plateLayout.CanAddPlate(null) && !_plateLayout.IsLocked;
        }

        private bool IsAddCuvetteCommandEnabled()
        {
            return _plateLayout.CanAddCuvette(null) && !_plateLayout.IsLocked;
        }

        private bool IsPrintLayoutCommandEnabled()
        {
            // Not combined with IsLocked, unlike the other checks.
            return _plateLayout.CanPrintLayout();
        }

        private void UpdatePlateAndCuvetteGroupVisibility()
        {
            // With the grid shown, the plate group is offered and the cuvette group hidden;
            // without it, the reverse. IsLocked is consulted only when a group goes from hidden to
            // shown, so a group that is already visible stays visible here.
            if (_plateLayout.ShowGrid)
            {
                if (!_plateGroup.IsVisible)
                {
                    _plateGroup.IsVisible = !_plateLayout.IsLocked;
                }

                if (_cuvetteGroup.IsVisible)
                {
                    _cuvetteGroup.IsVisible = false;
                }
            }
            else
            {
                if (_plateGroup.IsVisible)
                {
                    _plateGroup.IsVisible = false;
                }

                if (!_cuvetteGroup.IsVisible)
                {
                    _cuvetteGroup.IsVisible = !_plateLayout.IsLocked;
                }
            }
        }
        #endregion
    }
}
