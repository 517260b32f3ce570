using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// View model class for <see cref="PlateInStep"/>.
    /// </summary>
    public class PlateInViewModel : ProtocolStepViewModel<PlateInStep>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlateInViewModel"/> class.
        /// </summary>
        public PlateInViewModel()
            : this(null, System.Guid.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlateInViewModel"/> class.
        /// </summary>
        /// <param name="step">The underlying model of this protocol step.</param>
        /// <param name="viewId">The view identifier.</param>
        /// <exception cref="System.ArgumentNullException">step</exception>
        public PlateInViewModel(ProtocolStep step, System.Guid viewId)
            : base(step, viewId)
        {
        }
    }
}
