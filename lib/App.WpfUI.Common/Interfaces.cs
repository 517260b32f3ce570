namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// A grid whose column sorting can be read and restored.
    /// </summary>
    public interface IColumnSortInfoProvider
    {
        /// <summary>Raised when the user changed the sorting.</summary>
        event EventHandler SortInfoChanged;

        /// <summary>Gets the current sorting.</summary>
        List<ColumnSortInfo> SortInfo { get; }

        /// <summary>Applies a saved sorting.</summary>
        void RestoreSortInfo(List<ColumnSortInfo> sortInfo);
    }
}

namespace Brimerel.MIP.UI.App.WpfUI.Common.Interfaces
{
    /// <summary>
    /// A plate shown in a plate list.
    /// </summary>
    public interface IPlateInfo
    {
    }
}

namespace Brimerel.MIP.UI.App.WpfUI.Common.Behaviours
{
    using System;

    /// <summary>
    /// A point of a three-dimensional chart, seen in the X-Y plane.
    /// </summary>
    public interface I3DData
    {
        /// <summary>Gets or sets the X value.</summary>
        double XValue { get; set; }

        /// <summary>Gets or sets the Y value.</summary>
        double YValue { get; set; }
    }

    /// <summary>
    /// A text selection that a behaviour applies to a text box.
    /// </summary>
    public interface ITextSelection
    {
        /// <summary>Raised when the selection changes.</summary>
        event EventHandler<EventArgs> TextSelectionChanged;

        /// <summary>Gets the start of the selection.</summary>
        int SelectionStart { get; }

        /// <summary>Gets the length of the selection.</summary>
        int SelectionLength { get; }
    }
}
