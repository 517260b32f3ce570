using System;
using Microsoft.Practices.Prism.Events;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.Commands;
using Brimerel.MIP.UI.App.WpfUI.Common.Interfaces;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.Layout;
using Brimerel.MIP.UI.SessionModule.Layout.Model;
using Plate = Brimerel.MIP.UI.SessionModule.Layout.Model.Plate;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    /// <summary>
    /// Base class for a session plate view model.
    /// </summary>
    public abstract class SessionPlateViewModelBase : SessionWellSelectorViewModelBase, IPlateInfo
    {
        private Plate _plate;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionPlateViewModelBase"/> class.
        /// </summary>
        /// <param name="plate">Plate associated to this view model.</param>
        /// <param name="viewId">Id of the view associated to this view model.</param>
        /// <param name="eventAggregator">Event aggregator.</param>
        /// <param name="useHeaders">if set to <c>true</c> headers will be shown on the plate.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="plate"/> is null.</exception>
        protected SessionPlateViewModelBase(Plate plate, Guid viewId, IEventAggregator eventAggregator, bool useHeaders = true)
            : base(viewId, eventAggregator, useHeaders)
        {
            if (null == plate)
            {
                throw new ArgumentNullException("plate");
            }
            // The plate is never null after construction; UpdatePlate replaces it only with
            // another plate that has the same id.
            _plate = plate;
        }

        /// <summary>
        /// The plate associated to this view model. 
        /// </summary>
        public Plate Plate { get { return _plate; } }

        /// <summary>
        /// Gets plate ID.
        /// </summary>
        public Guid PlateId { get { return _plate.Id; } }

        /// <summary>
        /// Gets plate name.
        /// </summary>
        public string PlateName { get { return _plate.Name; } }

        /// <summary>
        /// Gets plate number.
        /// </summary>
        public int PlateNumber { get { return _plate.PlateNumber; } }

        /// <summary>
        /// Updates the view model with a new plate object.
        /// </summary>
        /// <param name="domPlate">The new plate domain object. This must have the same Id as the current plate ID.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="domPlate"/> is null.</exception>
        /// <exception cref="System.ArgumentException">Thrown if the new <paramref name="domPlate"/> has a different plate ID.</exception>
        internal void UpdatePlate(Platform.Domain.Plate domPlate)
        {
            if (null == domPlate)
            {
                throw new ArgumentNullException("domPlate");
            }
            // A plate with a different id is rejected, so the view model always stays bound to one
            // plate.
            if (domPlate.Id != PlateId)
            {
                throw new ArgumentException("Invalid plate id.", "domPlate");
            }

            // The domain plate is mapped to a new layout model and replaces the stored reference;
            // change notifications are raised only for name and number.
            _plate = ModelMapper.Map<Platform.Domain.Plate, Plate>(domPlate);
            OnPropertyChanged(() => PlateName);
            OnPropertyChanged(() => PlateNumber);
        }

        /// <summary>
        /// Determine if a well can be selected in the plate viewer.
        /// </summary>
        /// <param name="item">The well to test.</param>
        /// <returns>True if the well can be selected.</returns>
        protected override bool CanSelect(ISelectableItem item)
        {
            // Only wells that hold data can be selected.
            return (item.HasData);
        }
    }
}
