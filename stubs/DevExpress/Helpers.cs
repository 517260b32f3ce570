// Stand-in for DevExpress.Mvvm.Native (LinqExtensions.ForEach), DevExpress.Utils (DefaultBoolean) and DevExpress.Data
// (CustomSummaryEventArgs, CustomSummaryProcess, SummaryItemType), plus the member reader the grid and chart share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.Mvvm.Native
{
    /// <summary>
    /// Sequence helpers.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Runs an action on every element.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}

namespace DevExpress.Utils
{
    /// <summary>
    /// A three-state switch: on, off or the control's default.
    /// </summary>
    public enum DefaultBoolean
    {
        /// <summary>Use the default.</summary>
        Default,

        /// <summary>On.</summary>
        True,

        /// <summary>Off.</summary>
        False
    }
}

namespace DevExpress.Data
{
    /// <summary>
    /// How a summary is computed.
    /// </summary>
    public enum SummaryItemType
    {
        /// <summary>By the CustomSummary event.</summary>
        Custom
    }

    /// <summary>
    /// The stage of a custom summary.
    /// </summary>
    public enum CustomSummaryProcess
    {
        /// <summary>Before the first row.</summary>
        Start,

        /// <summary>Once for each row.</summary>
        Calculate,

        /// <summary>After the last row.</summary>
        Finalize
    }

    /// <summary>
    /// Arguments of a custom summary step.
    /// </summary>
    public class CustomSummaryEventArgs : EventArgs
    {
        /// <summary>The summary item being computed.</summary>
        public object Item { get; set; }

        /// <summary>The current stage.</summary>
        public CustomSummaryProcess SummaryProcess { get; set; }

        /// <summary>The current row's value (Calculate only).</summary>
        public object FieldValue { get; set; }

        /// <summary>The running or final total.</summary>
        public object TotalValue { get; set; }

        /// <summary>True when TotalValue holds the result.</summary>
        public bool TotalValueReady { get; set; }
    }

    /// <summary>
    /// Reads a member path ("Name", "Sample.Name", "[key]") from an object.
    /// </summary>
    internal static class Members
    {
        internal static object Get(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }

            foreach (var part in path.Replace("[", ".[").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (item == null)
                {
                    return null;
                }

                if (part.StartsWith("["))
                {
                    var dictionary = item as IDictionary;
                    var key = part.Trim('[', ']');
                    item = dictionary != null && dictionary.Contains(key) ? dictionary[key] : null;
                }
                else
                {
                    var property = TypeDescriptor.GetProperties(item)[part];
                    item = property == null ? null : property.GetValue(item);
                }
            }

            return item;
        }
    }
}
