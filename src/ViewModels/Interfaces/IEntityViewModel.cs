using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces
{
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.UI.App.WpfUI.Common;

    /// <summary>
    /// A tree node backed by a domain entity, with validation errors kept by property name.
    /// </summary>
    public interface IEntityViewModel : IBaseTreeViewModel
    {
        event EventHandler<ValidationErrorsSetEventArgs> ValidationErrorsSet;

        event EventHandler<EventArgs> ModelChanged;

        /// <summary>
        /// Maps a property name to its validation errors.
        /// </summary>
        IDictionary<string, List<ValidationError>> ValidationErrors { get; set; }

        /// <summary>
        /// Returns the model stored in this view model or a dummy object when the model became null.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <returns>Model entity instance.</returns>
        T GetModel<T>() where T : Entity;

        /// <summary>
        /// Updates the model for this view model
        /// </summary>
        /// <param name="model">The model.</param>
        void UpdateModel(Entity model);
    }
}
