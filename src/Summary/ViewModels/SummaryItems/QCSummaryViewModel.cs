/*
 * Shows a summary item as a list of two-value rows. Update reads the first two step columns,
 * keeping each one's Item1 as a field key. It then builds one tuple per row from those keys. The
 * keys are stored in fields, so columns must be updated before rows. A missing column or cell
 * becomes an empty string, and Refresh notifies bindings only about Rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Summary.Interfaces;
using Brimerel.MIP.UI.SessionModule.Resources;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Summary.ViewModels.SummaryItems
{
    public class QCSummaryViewModel : NotifyBaseClass, ISummaryItemViewModel 
    {
        private string _column1Field;
        private string _column2Field;

        public QCSummaryViewModel()
        {
            Rows = new ObservableCollection<Tuple<object, object>>();
        }

        public ObservableCollection<Tuple<object, object>> Rows { get; private set; }

        public string Title
        {
            // An unset title reads as an empty string instead of null.
            get { return Get<string>() ?? string.Empty; }
            set { Set(value); }
        }

        public bool IsLoading
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        public SummaryItemHandle ItemHandle { get; private set; }

        public IColumnSortInfoProvider SortInfoProvider { get; private set; }

        public void Update(SummaryItem summaryItem, List<ColumnSortInfo> sortInfo)
        {
            Title = summaryItem.Name;

            UpdateColumns(summaryItem.StepColumns);
            UpdateRows(summaryItem.Rows);
        }

        public void Refresh()
        {
            OnPropertyChanged(() => Rows);
        }

        private void UpdateColumns(IList<Tuple<string, string>> columns)
        {
            // Summary grid hard code for two fields only
            var column1 = columns.Count > 0 ? columns[0] : null;
            // Extra columns are ignored; for example a single column ("Conc", x) gives "Conc" as
            // the first key and an empty second key.
            var column2 = columns.Count > 1 ? columns[1] : null;
            // Item1 is the key looked up in each row's dictionary.
            _column1Field = column1 != null ? column1.Item1 : string.Empty;
            _column2Field = column2 != null ? column2.Item1 : string.Empty;
        }

        private void UpdateRows(IList<IDictionary<string, SummaryCell>> rows)
        {
            var newRows = new List<Tuple<object, object>>();
            foreach (var row in rows)
            {
                newRows.Add(CreateRow(row));
            }

            // Rows is replaced, not edited, and the new collection is announced only when Refresh
            // runs.
            Rows = new ObservableCollection<Tuple<object, object>>(newRows);
        }

        private Tuple<object, object> CreateRow(IDictionary<string, SummaryCell> row)
        {
            // Summary grid hard code for two fields only
            SummaryCell column1;
            // When the key is absent, TryGetValue leaves the cell null, and the tuple gets an
            // empty string in its place.
            row.TryGetValue(_column1Field, out column1);
            SummaryCell column2;
            row.TryGetValue(_column2Field, out column2);

            // The tuple holds objects so each DisplayData value keeps its own type for the view.
            return new Tuple<object, object>(
                column1 != null ? (object)column1.DisplayData : string.Empty,
                column2 != null ? (object)column2.DisplayData : string.Empty
            );
        }
    }
}
