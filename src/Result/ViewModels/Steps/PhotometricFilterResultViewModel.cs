/*
 * Binds the shared photometric result view model to filter measurement steps; all of its
 * behaviour, including the transmittance switch, comes from PhotometricMeasurementResultViewModel.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class PhotometricFilterResultViewModel : PhotometricMeasurementResultViewModel<PhotometricFilterMeasurementStep>
    {
        /// <summary>
        /// Passes every argument through unchanged, so construction follows the generic base, which
        /// also keeps setSessionDirty for the transmittance setter.
        /// </summary>
        public PhotometricFilterResultViewModel(ProtocolStep step,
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
