using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// View model class for <see cref="PlateOutStep"/>.
    /// </summary>
    public class PlateOutViewModel : ProtocolStepViewModel<PlateOutStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlateOutViewModel"/> class.
        /// </summary>
        public PlateOutViewModel()
            : this(null, System.Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateOutViewModel"/> class.
        /// </summary>
        /// <param name="step">The underlying model of this protocol step.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="System.ArgumentNullException">step</exception>
        public PlateOutViewModel(ProtocolStep step, System.Guid viewId)
            : base(step, viewId)
        {
        }
    }
}
