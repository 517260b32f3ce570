/*
 * Dose-response version of the curve-fit group layout model. It shows every row it receives, and
 * counts as valid only the rows that are neither disabled nor saturated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.SessionModule.Result.Models;
using Brimerel.MIP.UI.SessionModule.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    #region Dose Response

    public class DoseResponseGroupModel : CurveFitGroupLayoutModel<DoseResponseStepViewModel, DoseResponseStep, DoseResponseResultRow>
    {
        public DoseResponseGroupModel(DoseResponseStepViewModel ownerModele, Action<List<Guid>, bool> disableAction, IAuthorization authorization) 
            : base(ownerModele, disableAction, authorization)
        {
        }

        /// <summary>
        /// No filtering takes place: the same list instance is returned unchanged.
        /// </summary>
        protected override List<DoseResponseResultRow> GetFilteredResults(List<DoseResponseResultRow> targetRows)
        {
            return targetRows;
        }
        /// <summary>
        /// Given row A that is normal, row B that is disabled and row C that is saturated, only A
        /// is valid.
        /// </summary>
        protected override List<DoseResponseResultRow> GetValidResults(List<DoseResponseResultRow> targetRows)
        {
            return targetRows.Where(x => !x.Disabled && !x.Saturated).ToList();
        }
    }

    #endregion
}
