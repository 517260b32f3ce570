namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    using System;

    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Panels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols;
    using Platform.Domain;
    using Reader.Domain;

    /// <summary>
    /// Photometric view model.
    /// </summary>
    /// <seealso cref="PhotometricMultiWavelengthMeasurementViewModel" />
    public class PLCMeasurementViewModel : PhotometricMultiWavelengthMeasurementViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PLCMeasurementViewModel"/> class.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="viewId">The view identifier.</param>
        public PLCMeasurementViewModel(ProtocolStep step, Guid viewId)
            : base(step, viewId)
        {

        }

        #endregion Constructor
    }
}
