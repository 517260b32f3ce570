using System.Collections.Generic;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    /// <summary>
    /// Provides functionality for managing instances of a filter entity
    /// in a multiple or single filter selection mode.
    /// </summary>
    /// <typeparam name="TStep">The measurement step in which the entity resides.</typeparam>
    /// <typeparam name="TFilter">The entity whose instances are managed by this ViewModel.</typeparam>
    public abstract class MultiFilterViewModel<TStep, TFilter> : MultiEntityViewModel<TStep, TFilter>,
                                                                 IMultiFilterViewModel<TStep, TFilter>
        where TStep : MeasurementStep
        where TFilter : Entity
    {
        /// <summary>
        /// Filter variant of the entity manager: the single filter is chosen from
        /// AvailableFilterItems, and in multiple mode FilterItemToBeAdded feeds the add command.
        /// </summary>
        public MultiFilterViewModel(ProtocolStepViewModel<TStep> stepViewModel)
            : base(stepViewModel)
        {

        }

        /// <summary>
        /// Returns a list of all available items that can be selected in the client's UI.
        /// </summary>
        public List<TFilter> AvailableFilterItems
        {
            get
            {
                return Get<List<TFilter>>();
            }
            protected set
            {
                Set(value);
                // Both selections resolve through the available list, so they must refresh when it
                // changes.
                OnPropertyChanged(() => FilterItemToBeAdded);
                OnPropertyChanged(() => SelectedSingleFilter);
            }
        }

        /// <summary>
        /// The filter item to be added, as supplied in the client's UI
        /// when multiple filter selection is enabled.
        /// </summary>
        public TFilter FilterItemToBeAdded
        {
            get
            {
                return Get<TFilter>();
            }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Sets the filter of the step ViewModel to the item selected in the client's UI.
        /// </summary>
        public TFilter SelectedSingleFilter
        {
            get
            {
                // Returns the matching item from the available list rather than the step's own
                // instance, so the selector finds an equal reference; it returns null when no
                // match exists.
                var index = FindAvailableFilterIndex(SingleEntity);
                return index >= 0 ? AvailableFilterItems[index] : null;
            }
            set
            {
                // Null is ignored so that clearing the list in the UI does not wipe the step's
                // filter.
                if (value == null)
                {
                    return;
                }

                SingleEntity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies the client's UI that the currently selected filter items
        /// should be refreshed from the current Step ViewModel.
        /// </summary>
        protected override void NotifyEditableEntityChanged()
        {
            OnPropertyChanged(() => FilterItemToBeAdded);
            OnPropertyChanged(() => SelectedSingleFilter);
        }

        /// <summary>
        /// Updates the settings of the client's UI with the supplied filter.
        /// </summary>
        protected override void UpdateEditableEntity(TFilter filter)
        {
            var index = FindAvailableFilterIndex(filter);
            // A filter not offered by the current rules is not copied into the editor.
            var newFilter = index >= 0 ? AvailableFilterItems[index] as TFilter : null;
            if (newFilter == null)
            {
                return;
            }

            if (IsMultipleEntitiesMode)
            {
                FilterItemToBeAdded = newFilter;
            }
            else
            {
                SelectedSingleFilter = newFilter;
            }
        }

        protected override void OnProtocolRulesSet()
        {
            base.OnProtocolRulesSet();
            // Runs after the base so the available list reflects the newly set rules.
            UpdateAvailableFilters();
        }

        /// <summary>
        /// Returns the index of the supplied filter in the list AvailableFilterItems.
        /// </summary>
        /// <param name="filter"> The filter whose index will be retreived.</param>
        /// <returns>Non-negative number if the item can be found in the list, -1 otherwise.</returns>
        protected abstract int FindAvailableFilterIndex(TFilter filter);

        /// <summary>
        /// Updates the AvailableFilterItems property based off the current state of the client's UI.
        /// Called each time the client's UI protocol rules change.
        /// </summary>
        protected abstract void UpdateAvailableFilters();
    }
}
