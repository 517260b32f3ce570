/*
 * View model for invalid data whose only real action is closing. Close runs the delegate given at
 * construction, saving is reported as unavailable, and selection changes are ignored.
 */
using System;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public class InvalidDataViewModel : ViewModelBase
    {
        #region non-public members 

        private Action _close;

        #endregion

        #region Constructor

        public InvalidDataViewModel(Guid viewId, Action close) : base(viewId)
        {
            _close = close;
        }

        #endregion

        #region Public Functions

        public override void Close()
        {
            _close();
        }

        /// <summary>
        /// Save and SaveAs defer to the base, while CanSave and CanSaveAs return false, so callers
        /// that check those first won't reach them.
        /// </summary>
        public override void Save()
        {
            base.Save();
        }

        public override void SaveAs()
        {
            base.SaveAs();
        }

        public override void SetViewModelIsSelected(bool selected)
        {
        }

        public override bool CanSave()
        {
            return false;
        }

        public override bool CanSaveAs()
        {
            return false;
        }

        #endregion
    }
}
