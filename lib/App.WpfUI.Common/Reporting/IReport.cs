namespace Brimerel.MIP.UI.App.WpfUI.Common.Reporting
{
    /// <summary>
    /// A report that can be exported.
    /// </summary>
    public interface IReport
    {
        /// <summary>Writes the report to an Excel workbook.</summary>
        void ExportToExcel(string path);
    }
}
