/*
 * Abstract base for plate layout view models: a view identifier supplied at construction, plus
 * zoom values, a reset-zoom command and an enabled flag.
 */
using System;
using System.Windows.Input;


using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels;
using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;

namespace Brimerel.MIP.UI.SessionModule.Layout.ViewModels
{
    public abstract class PlateLayoutViewModelBase : DisposableViewModelBase, IViewModel
    {
        private Guid _viewId;

        #region Constructors

        protected PlateLayoutViewModelBase(Guid viewId)
        {
            _viewId = viewId;
        }

        #endregion Constructors

        #region Properties

        public Guid ViewId { get { return _viewId; } }

        /// <summary>
        /// Virtual plain auto-property, so derived classes can override it.
        /// </summary>
        public virtual double ZoomValue { get; set; }

        /// <summary>
        /// Unlike ZoomValue, stored through the base class's Get/Set under the name "ZoomValue2".
        /// </summary>
        public double ZoomValue2
        {
            get { return Get<double>("ZoomValue2"); }

            set { Set<double>(value, "ZoomValue2"); }
        }

        public ICommand ResetZoomCommand { get; set; }

        public bool IsEnabled { get; set; }

        #endregion Properties
    }
}
