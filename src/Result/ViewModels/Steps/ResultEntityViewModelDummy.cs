/*
 * Closes ResultEntityViewModel over the base Step type without adding members. The constructor
 * passes all seven arguments to the base unchanged.
 */
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
  public class ResultEntityViewModelDummy : ResultEntityViewModel<Step>
  {
    public ResultEntityViewModelDummy(Step step, PlateTemplate plateTemplate, Guid viewId, Action<List<Guid>, bool> resultDisableAction, Action<bool> updateSessionXmlDataAction, IAuthorization authorization, Action setSessionDirty)
      : base( step, plateTemplate, viewId, resultDisableAction, updateSessionXmlDataAction, authorization, setSessionDirty )
    {
    }
  }
}
