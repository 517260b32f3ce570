/*
 * Base contract for every node in the session tree: identity, a parent and a child collection, UI
 * state flags, and edit operations. Each edit action, namely stop, copy, cut, delete, select all,
 * undo and redo, has a matching Can method that a caller can check before invoking it. Nodes also
 * take plate template, plate, sample group, instrument and signing updates pushed from outside.
 * They raise events around a parent change and when their removal is requested.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using System.ComponentModel;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;
    using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;

    /// <summary>
    /// The tree node interface.
    /// </summary>
    public interface IBaseTreeViewModel : IViewModelBase, INotifyPropertyChanged, IDisposable, INamedSelectableItem
    {
        event EventHandler<EventArgs> AboutToChangeParent;

        event EventHandler<EventArgs> ParentChanged;

        event EventHandler<EventArgs> RemoveRequested;

        Guid Id { get; set; }

        bool IsRemovable { get; }

        bool IsEnabled { get; set; }

        bool IsVerificationEnabled { get; set; }

        bool IsExpanded { get; set; }

        bool IsExecuting { get; set; }

        bool IsUpDownVisible { get; set; }

        bool IsDeleteVisible { get; set; }

        bool IsCut { get; set; }

        SummaryNodeType SummaryType { get; set; }

        CategoryModel Ribbon { get; set; }

        /// <summary>
        /// The callback is held in a settable property rather than in an event, so assigning a new
        /// delegate replaces the earlier one.
        /// </summary>
        Action<IBaseTreeViewModel> OnSelected { get; set; }

        /// <summary>
        /// Children and Parent are both settable, so whoever changes one must keep the other
        /// consistent.
        /// </summary>
        ObservableCollection<IBaseTreeViewModel> Children { get; set; }

        IBaseTreeViewModel Parent { get; set; }

        RelayCommand RemoveCommand { get; }

        /// <summary>
        /// The flag tells the node whether the plates changed along with the template.
        /// </summary>
        void UpdatePlateTemplate(PlateTemplate plateTemplate, bool platesChanged);

        void PlatesChanged(PlateLayout plateLayout);

        void SampleGroupsChanged(PlateLayout plateLayout);

        void ChildrenChanged();

        void NodeMoved();

        void Stop();

        bool CanStop();

        /// <summary>
        /// Copy the data that is selected to the clip board.
        /// </summary>
        void Copy();

        bool CanCopy();

        /// <summary>
        /// Cut the data that is selected to the clip board.
        /// </summary>
        void Cut();

        bool CanCut();

        /// <summary>
        /// This view model deletes itself from its datasource and parent.
        /// </summary>
        void Delete();

        bool CanDelete();

        void SelectAll();

        bool CanSelectAll();

        void Undo();

        bool CanUndo();

        void Redo();

        bool CanRedo();

        void UpdateInstrument(Instrument instrument);

        void SessionSigned(Session session);
    }
}
