using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
using Brimerel.MIP.UI.SessionModule.ViewModels.Layout;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    /// <summary>
    /// Interface for Replicate ViewModels.
    /// </summary>
    public interface IReplicatesViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the number of rows used.
        /// </summary>
        int Rows { get; }

        /// <summary>
        /// Gets the number of columns used.
        /// </summary>
        int Columns { get; }

        /// <summary>
        /// Gets or sets the wells used in X direction.
        /// </summary>
        int XWells { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the binding has an error.
        /// </summary>
        bool XWellsHasBindingError { get; set; }

        /// <summary>
        /// Gets or sets the wells used in Y direction.
        /// </summary>
        int YWells { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the binding has an error.
        /// </summary>
        bool YWellsHasBindingError { get; set; }

        /// <summary>
        /// Gets or sets the replicate size x.
        /// </summary>
        int ReplicateSizeX { get; }

        /// <summary>
        /// Gets or sets the replicate size y.
        /// </summary>
        int ReplicateSizeY { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [X wells editable].
        /// </summary>
        bool XWellsEditable { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [Y wells editable].
        /// </summary>
        bool YWellsEditable { get; }

        /// <summary>
        /// Gets the sample color.
        /// </summary>
        Color SampleColor { get; }

        /// <summary>
        /// Gets the replicate model.
        /// </summary>
        IList<IReplicateWellViewModel> ReplicateModel { get; }
    }
}
