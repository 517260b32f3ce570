namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Brimerel.MIP.UI.SessionModule.Resources;

    /// <summary>
    /// The sample group view model.
    /// </summary>
    public class SampleGroupViewModel : PlateLayoutViewModelBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// The sample groups.
        /// </summary>
        private readonly SampleGroupsViewModel _sampleGroups;

        /// <summary>
        /// The sample group.
        /// </summary>
        private SampleGroup _sampleGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleGroupViewModel"/> class.
        /// </summary>
        public SampleGroupViewModel()
            : base(Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleGroupViewModel"/> class.
        /// </summary>
        /// <param name="viewId">
        /// The view id.
        /// </param>
        /// <param name="sampleGroup">
        /// The sample group.
        /// </param>
        /// <param name="sampleGroups">
        /// The sample groups.
        /// </param>
        public SampleGroupViewModel(Guid viewId, SampleGroup sampleGroup, SampleGroupsViewModel sampleGroups)
            : base(viewId)
        {
            if (sampleGroup == null)
            {
                throw new ArgumentNullException(nameof(sampleGroup));
            }

            if (sampleGroups == null)
            {
                throw new ArgumentNullException(nameof(sampleGroups));
            }

            this._sampleGroup = sampleGroup;
            this._sampleGroups = sampleGroups;
        }

        /// <summary>
        /// The errors changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets a value indicating whether has errors.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                // Validates every property at once; with Name as the only rule, errors exist
                // exactly when the current name is empty, over 100 characters or already used by a
                // group.
                return this.GetErrorsList(null).Any();
            }
        }

        /// <summary>
        /// Gets or sets the sample group.
        /// </summary>
        public SampleGroup SampleGroup
        {
            get
            {
                return this._sampleGroup;
            }

            set
            {
                // No equality check and no ErrorsChanged here, so swapping the wrapped group
                // always notifies even for the same instance and leaves error state unrefreshed.
                this._sampleGroup = value;
                this.OnPropertyChanged("SampleGroup");
            }
        }

        /// <summary>
        /// The sample group Id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this._sampleGroup.Id;
            }
        }

        /// <summary>
        /// The name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._sampleGroup.Name;
            }

            set
            {
                // Skipping an unchanged name avoids raising PropertyChanged and ErrorsChanged
                // twice for one edit.
                if (this._sampleGroup.Name == value)
                {
                    return;
                }

                this._sampleGroup.Name = value;
                this.OnPropertyChanged("Name");
                // Raised after the name is stored so a binding that re-queries GetErrors sees the
                // new name.
                this.NotifyErrorChanged("Name");
            }
        }

        /// <summary>
        /// The end edit.
        /// </summary>
        public void EndEdit()
        {
            // Hands only the name to the parent command; the group instance held here is not
            // passed on.
            this._sampleGroups.AddSampleGroupCommand.Execute(this._sampleGroup.Name);
        }

        /// <summary>
        /// The cancel.
        /// </summary>
        public void Cancel()
        {
            this._sampleGroups.CancelSampleGroupAddCommand.Execute(this._sampleGroups);
        }

        /// <summary>
        /// The get errors.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="ICollection"/>.
        /// </returns>
        public IEnumerable GetErrors(string propertyName)
        {
            return this.GetErrorsList(propertyName);
        }

        /// <summary>
        /// The get errors list.
        /// </summary>
        /// <param name="propertyName">
        /// The property name.
        /// </param>
        /// <returns>
        /// The <see cref="IList"/>.
        /// </returns>
        protected IList<string> GetErrorsList(string propertyName)
        {
            var errors = new List<string>();

            // A null or empty property name means "all properties", as INotifyDataErrorInfo
            // expects for entity-level errors.
            if (string.IsNullOrEmpty(propertyName) || PropertyHelper.GetPropertyName(() => this.Name) == propertyName)
            {
                // The checks are exclusive: an empty name reports only the empty error, and a name
                // of 101 characters reports only the length error, never also a duplicate.
                if (string.IsNullOrEmpty(this.Name))
                {
                    errors.Add(SessionModule.SampleGroupNameEmpty);
                }
                else if (this.Name.Length > 100)
                {
                    errors.Add(SessionModule.SampleGroupNameTooLong);
                }
                else if (this._sampleGroups.SampleGroups.Any(g => string.Equals(g.Name, this.Name)))
                {
                    errors.Add(SessionModule.SampleGroupNameExists);
                }
            }

            return errors;
        }

        /// <summary>
        /// The notify error changed.
        /// </summary>
        /// <param name="viewModelPropertyName">
        /// The view model property name.
        /// </param>
        private void NotifyErrorChanged([CallerMemberName] string viewModelPropertyName = null)
        {
            // Copy-free null check; handlers are raised on the caller's thread.
            if (this.ErrorsChanged != null)
            {
                this.ErrorsChanged(this, new DataErrorsChangedEventArgs(viewModelPropertyName));
            }
        }
    }
}
