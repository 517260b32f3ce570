/*
 * Binds the shared photometric result view model to multi-wavelength measurement steps; the
 * transmittance flag and the column handling all come from PhotometricMeasurementResultViewModel.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class PhotometricMultiWavelengthResultViewModel : PhotometricMeasurementResultViewModel<PhotometricMultiWavelengthMeasurementStep>
    {
        /// <summary>
        /// Forwards all arguments unchanged; the generic base keeps setSessionDirty for use when
        /// transmittance is toggled, and this class adds nothing on top.
        /// </summary>
        public PhotometricMultiWavelengthResultViewModel(ProtocolStep step,
                                                         PlateTemplate plateTemplate,
                                                         Guid viewId,
                                                         Action<List<Guid>, bool> resultDisableAction,
                                                         Action<bool> updateSessionXmlDataAction,
                                                         IAuthorization authorization,
                                                         Action setSessionDirty) :
            base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        }
    }
}
