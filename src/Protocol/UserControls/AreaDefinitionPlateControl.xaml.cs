/*
 * Code-behind for a plate view that tracks which well, row header or column header is under the
 * user's finger and routes Ctrl+A to the parent's SelectAll command. The constructor hooks the
 * three lists (PlateGrid, RowSelector, ColumnSelector) to two kinds of handlers. The touch
 * handlers map the touched item container back to its data item through ItemContainerGenerator.
 * They then mirror that item into TouchOverWell, TouchOverRowHeader or TouchOverColumnHeader so
 * markup can bind to it. Each handler clears its property when nothing is touched and writes it
 * only when the item changes. Each throws InvalidCastException when the item is not of the
 * expected view model type.
 */
namespace Brimerel.MIP.UI.SessionModule.Protocol.UserControls
{
    #region Namespace Inclusions

    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using Brimerel.MIP.UI.App.WpfUI.Common.ViewModels.Selection;
    using Brimerel.MIP.UI.SessionModule.Layout.Model;
    using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls.AreaDefinition;
    using Brimerel.MIP.UI.SessionModule.ViewModels;

    #endregion

    /// <summary>
    /// Interaction logic for AreaDefinitionPlateControl.xaml
    /// </summary>
    public partial class AreaDefinitionPlateControl
    {
        #region Static Fields

        /// <summary>
        /// Typed as object with a null default, so bindings see null whenever no well is under the
        /// finger; only PlateGrid_TouchOverItemChanged writes it.
        /// </summary>
        public static readonly DependencyProperty TouchOverWellProperty =
            DependencyProperty.Register(
                "TouchOverWell", 
                typeof(object), 
                typeof(AreaDefinitionPlateControl), 
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TouchOverRowHeaderProperty =
            DependencyProperty.Register(
                "TouchOverRowHeader", 
                typeof(object), 
                typeof(AreaDefinitionPlateControl), 
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TouchOverColumnHeaderProperty =
            DependencyProperty.Register(
                "TouchOverColumnHeader", 
                typeof(object), 
                typeof(AreaDefinitionPlateControl),
                new FrameworkPropertyMetadata(null));

        #endregion

        #region Constructors and Finalizer

        public AreaDefinitionPlateControl()
        {
            this.InitializeComponent();

            // Subscriptions must follow InitializeComponent, because the named lists are only
            // created when the XAML is loaded.
            this.PlateGrid.TouchOverItemChanged += this.PlateGrid_TouchOverItemChanged;
            this.ColumnSelector.TouchOverItemChanged += this.ColumnSelector_TouchOverItemChanged;
            this.RowSelector.TouchOverItemChanged += this.RowSelector_TouchOverItemChanged;

            // All three lists share one key handler, so Ctrl+A in any of them selects on the
            // parent instead of inside that single list.
            this.PlateGrid.PreviewKeyDown += this.MultiSelectableListView_PreviewKeyDown;
            this.ColumnSelector.PreviewKeyDown += this.MultiSelectableListView_PreviewKeyDown;
            this.RowSelector.PreviewKeyDown += this.MultiSelectableListView_PreviewKeyDown;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the well touched by the finger of the user (if any).
        /// The datatype is the <see cref="AreaDefinitionWellViewModel"/>.
        /// </summary>
        public object TouchOverWell
        {
            get
            {
                return this.GetValue(TouchOverWellProperty);
            }

            set
            {
                this.SetValue(TouchOverWellProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the row header touched by the finger of the user (if any).
        /// The datatype is the <see cref="HeaderViewModel"/>.
        /// </summary>
        public object TouchOverRowHeader
        {
            get
            {
                return this.GetValue(TouchOverRowHeaderProperty);
            }

            set
            {
                this.SetValue(TouchOverRowHeaderProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the column header touched by the finger of the user (if any).
        /// The datatype is the <see cref="HeaderViewModel"/>.
        /// </summary>
        public object TouchOverColumnHeader
        {
            get
            {
                return this.GetValue(TouchOverColumnHeaderProperty);
            }

            set
            {
                this.SetValue(TouchOverColumnHeaderProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Matches only when Control is the sole modifier, so Ctrl+Shift+A or Ctrl+Alt+A pass
        /// through to the list unchanged.
        /// </summary>
        protected void MultiSelectableListView_PreviewKeyDown(object sender, KeyEventArgs e) 
        {
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control) 
            {
                // Executing the SelectAll command on the parent element.
                ApplicationCommands.SelectAll.Execute(null, (IInputElement)this.Parent);
                // Marking the event handled keeps the list's own Ctrl+A selection from also
                // running after the parent command.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resolves the row header under the finger: the touched container is turned back into its
        /// bound item, or null when no container is touched.
        /// </summary>
        private void RowSelector_TouchOverItemChanged(object sender, Brimerel.MIP.UI.App.WpfUI.Common.Controls.MultiSelectableListViewItem e)
        {
            var touchOverModel = this.RowSelector.TouchOverItem != null
                 ? this.RowSelector.ItemContainerGenerator.ItemFromContainer(this.RowSelector.TouchOverItem)
                 : null;

            // Together with the next check, a null touch item always clears the property and ends
            // the handler, so nothing is cast.
            if (touchOverModel == null && this.TouchOverRowHeader != null)
            {
                this.TouchOverRowHeader = null;
            }

            if (touchOverModel == null && this.TouchOverRowHeader == null)
            {
                return;
            }

            var headerModel = touchOverModel as HeaderViewModel;

            if (headerModel != null)
            {
                // Writing only on a real change avoids raising property-change notifications for
                // repeated events over the same header.
                if (!Object.Equals(this.TouchOverRowHeader, headerModel))
                {
                    this.TouchOverRowHeader = headerModel;
                }    
            }
            else
            {
                // Any non-null item that is not a HeaderViewModel is treated as a configuration
                // error in the row list's items.
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        /// <summary>
        /// Same flow as the row handler, applied to the column list and TouchOverColumnHeader.
        /// </summary>
        private void ColumnSelector_TouchOverItemChanged(object sender, Brimerel.MIP.UI.App.WpfUI.Common.Controls.MultiSelectableListViewItem e)
        {
            var touchOverModel = this.ColumnSelector.TouchOverItem != null
               ? this.ColumnSelector.ItemContainerGenerator.ItemFromContainer(this.ColumnSelector.TouchOverItem)
               : null;

            if (touchOverModel == null && this.TouchOverColumnHeader != null)
            {
                this.TouchOverColumnHeader = null;
            }

            if (touchOverModel == null && this.TouchOverColumnHeader == null)
            {
                return;
            }

            var headerModel = touchOverModel as HeaderViewModel;

            if (headerModel != null)
            {
                if (!Object.Equals(this.TouchOverColumnHeader, headerModel))
                {
                    this.TouchOverColumnHeader = headerModel;
                }
            }
            else
            {
                throw new InvalidCastException("Item type is invalid.");
            }
        }

        /// <summary>
        /// Same flow as the header handlers, applied to the plate grid and TouchOverWell.
        /// </summary>
        private void PlateGrid_TouchOverItemChanged(object sender, Brimerel.MIP.UI.App.WpfUI.Common.Controls.MultiSelectableListViewItem e)
        {
            var touchOverModel = this.PlateGrid.TouchOverItem != null
                ? this.PlateGrid.ItemContainerGenerator.ItemFromContainer(this.PlateGrid.TouchOverItem)
                : null;

            if (touchOverModel == null && this.TouchOverWell != null)
            {
                this.TouchOverWell = null;
            }

            if(touchOverModel == null && this.TouchOverWell == null)
            {
                return;
            }

            // The cast is to the WellViewModel base type, so any derived well view model, such as
            // AreaDefinitionWellViewModel, is accepted.
            var wellModel = touchOverModel as WellViewModel;

            if (wellModel != null)
            {
                if (!Object.Equals(this.TouchOverWell, wellModel))
                {
                    this.TouchOverWell = wellModel;
                }
            }
            else
            {
                throw new InvalidCastException("Item type is invalid.");
            }
        }
    }
}
