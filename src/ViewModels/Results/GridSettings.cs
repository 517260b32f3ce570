/*
 * Serializable container for a results grid's column list and its group panel, indicator, menu and
 * column moving switches. The column menu, row cell menu and column moving start enabled. Reset
 * restores the default order and visibility of every column, and NotifyColumns lets code in the
 * same assembly announce changes made inside the list.
 */
using System.Collections.ObjectModel;
using System;
using System.Linq.Expressions;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    [Serializable]
    public class GridSettings : NotifyBaseClass
    {
        private ObservableCollection<ColumnSettings> _cols;

        public GridSettings()
        {
            _cols = new ObservableCollection<ColumnSettings>();
            IsColumnMenuEnabled = true;
            IsRowCellMenuEnabled = true;
            AllowColumnMoving = true;
        }

        /// <summary>
        /// Replacing the whole collection raises Columns; edits inside it raise only the
        /// collection's own events.
        /// </summary>
        public ObservableCollection<ColumnSettings> Columns
        {
            get { return _cols; }
            set
            {
                _cols = value;
                OnPropertyChanged("Columns");
            }
        }

        public bool ShowGroupPanel
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool ShowIndicator
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsColumnMenuEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool AllowColumnMoving
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public bool IsRowCellMenuEnabled
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Each column keeps its width and fixed style; only order, grouping and visibility are
        /// reset.
        /// </summary>
        public void Reset()
        {
            foreach (var col in Columns)
            {
                col.Reset();
            }
        }

        internal void NotifyColumns()
        {
            OnPropertyChanged(() => Columns);
        }
    }
}
