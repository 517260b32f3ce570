/*
 * Well view model for area definition that adds one fact to the base well: whether it belongs to a
 * micro-drop plate. The flag is fixed at construction and exposed through the IsMicroDropWell
 * override. Its three constructors mirror the base ways of building a well: from a layout well,
 * from a layout well plus row and column, or from a grid position alone. Each one stores the flag.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls.AreaDefinition
{
    #region Namespace Inclusions

    using System;

    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Brimerel.MIP.UI.SessionModule.ViewModels;
    using Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces;

    #endregion

    /// <summary>
    /// Provides the ViewModel for the well which exposes the necessary logic for UI presentation
    /// in the AreaDefinitionPlateViewModel.
    /// </summary>
    public class AreaDefinitionWellViewModel : WellViewModel
    {
        #region Fields

        private readonly bool _isMicroDropWell;

        #endregion

        #region Constructors and Finalizer

        public AreaDefinitionWellViewModel(ISelectable container, Well well, int index, bool isMicroDrop, Guid viewId)
            : base(container, well, index, viewId)
        {
            this._isMicroDropWell = isMicroDrop;
        }

        public AreaDefinitionWellViewModel(ISelectable container, Well well, int index, int row, int column, bool isMicroDrop, Guid viewId)
            : base(container, well, index, row, column, viewId)
        {
            this._isMicroDropWell = isMicroDrop;
        }

        public AreaDefinitionWellViewModel(ISelectableGrid container, int row, int column, int index, bool isMicroDrop, Guid viewId)
            : base(container, row, column, index, viewId)
        {
            this._isMicroDropWell = isMicroDrop;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only and never recomputed, so changing the template type later does not affect
        /// wrappers that already exist.
        /// </summary>
        public override bool IsMicroDropWell
        {
            get
            {
                return this._isMicroDropWell;
            }
        }

        #endregion
    }
}
