/*
 * Binds the shared photometric result view model to spectrum measurement steps and adds no members
 * of its own; its behaviour comes entirely from PhotometricMeasurementResultViewModel.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class PhotometricSpectrumResultViewModel : PhotometricMeasurementResultViewModel<PhotometricSpectrumMeasurementStep>
    {
        /// <summary>
        /// Passes all seven arguments straight to the base constructor without checking or changing
        /// them.
        /// </summary>
        public PhotometricSpectrumResultViewModel(ProtocolStep step,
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
