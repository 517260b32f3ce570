/*
 * Code-behind for a DevExpress grid of plate templates, with custom grouping, group captions and
 * sorting for the WellCount column. In all three handlers, a General template counts as its
 * WellCount and any other type as int.MaxValue. Non-General templates therefore form one group
 * that sorts after every General count, and sorting breaks ties by Name.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.UserControls
{
    /// <summary>
    /// Interaction logic for PlateTemplateSelectionControl.xaml
    /// </summary>
    public partial class PlateTemplateSelectionControl : UserControl
    {
        #region --- Constructor ---

        public PlateTemplateSelectionControl()
        {
            InitializeComponent();
        }

        #endregion


        #region --- Private Methods ---

        /// <summary>
        /// Handles only the WellCount column; for other columns the event stays unhandled and the
        /// grid groups by its default rule.
        /// </summary>
        private void PART_GridControl_OnCustomColumnGroup(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column == null || e.Column.FieldName != "WellCount")
                return;

            // The indices refer to the underlying list source, so rows are fetched by list index.
            int row1 = e.ListSourceRowIndex1;
            int row2 = e.ListSourceRowIndex2;
            GridControl grid = e.Source;
            object obj1 = grid.GetRowByListIndex(row1);
            object obj2 = grid.GetRowByListIndex(row2);
            var template1 = obj1 as PlateTemplate;
            var template2 = obj2 as PlateTemplate;
            if (template1 != null && template2 != null)
            {
                // For example, a 96-well General template against a non-General one compares 96
                // with int.MaxValue, giving a negative result, so the 96 group comes first. Two
                // non-General templates compare equal and share one group.
                int count1 = template1.Type == PlateTemplateType.General ? template1.WellCount : int.MaxValue;
                int count2 = template2.Type == PlateTemplateType.General ? template2.WellCount : int.MaxValue;
                e.Result = System.Collections.Comparer.Default.Compare(count1, count2);
                // The grid takes Result only when Handled is set; if either row is not a
                // PlateTemplate, the default comparison applies.
                e.Handled = true;
            }
        }

        private void PART_GridControl_OnCustomGroupDisplayText(object sender, CustomGroupDisplayTextEventArgs e)
        {
            if ((e.Column == null))
            {
                return;
            }

            // The group caption comes from the group's row: the localized Special text for
            // non-General templates, otherwise the well count formatted for the current thread's
            // culture.
            if (e.Column.FieldName == "WellCount")
            {
                //Change the display of Column "WellCount" in group level.
                var plateTemplate = e.Row as PlateTemplate;

                if (plateTemplate != null)
                {
                    int count = plateTemplate.Type == PlateTemplateType.General
                        ? plateTemplate.WellCount
                        : int.MaxValue;

                    if (plateTemplate.Type != PlateTemplateType.General)
                    {
                        e.DisplayText = global::Brimerel.MIP.UI.SessionModule.Resources.SessionModule.Special;
                    }
                    else
                    {
                        e.DisplayText =
                            count.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat);
                    }
                }
            }
        }

        private void PART_GridControl_OnCustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column == null || e.Column.FieldName != "WellCount")
                return;

            int row1 = e.ListSourceRowIndex1;
            int row2 = e.ListSourceRowIndex2;
            GridControl grid = e.Source;
            object obj1 = grid.GetRowByListIndex(row1);
            object obj2 = grid.GetRowByListIndex(row2);
            var template1 = obj1 as PlateTemplate;
            var template2 = obj2 as PlateTemplate;
            if (template1 != null && template2 != null)
            {
                int count1 = template1.Type == PlateTemplateType.General ? template1.WellCount : int.MaxValue;
                int count2 = template2.Type == PlateTemplateType.General ? template2.WellCount : int.MaxValue;
                // Uses the same mapping as grouping, so rows sort in group order. A tie, such as
                // two 384-well General templates or any two non-General ones, is then settled by
                // Name.
                e.Result = System.Collections.Comparer.Default.Compare(count1, count2);

                //Sort the final named templates
                if (e.Result == 0)
                    e.Result = System.Collections.Comparer.Default.Compare(template1.Name, template2.Name);
                e.Handled = true;
            }
        }
        #endregion

    }
}
