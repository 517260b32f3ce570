/*
 * Exposes the calculation type of a multipoint reduction step to the UI. The value is read and
 * written through ModelOrDummy, and a recalculation is triggered whenever the user picks a
 * different type.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public class MultipointReductionViewModel : ResultStepViewModel<MultipointReductionStep>
    {
        #region Constructors

        public MultipointReductionViewModel(ResultStep step,
                                            PlateTemplate plateTemplate,
                                            Guid viewId,
                                            Action<List<Guid>, bool> resultDisableAction,
                                            Action<bool> updateSessionXmlDataAction,
                                            IAuthorization authorization,
                                            Action setSessionDirty) :
            base(step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty)
        {
        } 
        #endregion

        #region Properties

        public CalculationType SelectedCalculationType
        {
            get { return ModelOrDummy.CalculationType; }
            set
            {
                // Setting the same type again returns early, so no change notification or
                // recalculation is raised for a repeated choice.
                if (value == ModelOrDummy.CalculationType) return;
                ModelOrDummy.CalculationType = value;
                OnPropertyChanged();
                RequestRecalculation();
            }
        } 
        #endregion
    }
}
