namespace Brimerel.MIP.Reader.Domain
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain.Resources;

    /// <summary>An item of the order a monotone order rule checks.</summary>
    public class QCOrderItem : Entity
    {
        /// <summary>Gets or sets the sample or expression.</summary>
        public string Item { get; set; }

        /// <summary>Gets or sets the position in the order.</summary>
        public int OrderNumber { get; set; }
    }

    /// <summary>A quality control rule: a subject compared with limits, with the texts and colors of the verdicts.</summary>
    public class QCItem : Entity
    {
        private const string Unset = "...";

        /// <summary>Initializes a new instance of the <see cref="QCItem"/> class.</summary>
        public QCItem()
        {
            this.OrderItems = new List<QCOrderItem>();
        }

        /// <summary>Gets or sets what the rule tests.</summary>
        public QCSubject QCSubject { get; set; }

        /// <summary>Gets or sets the comparison.</summary>
        public QCComparison Comparison { get; set; }

        /// <summary>Gets or sets the X factor expression.</summary>
        public string XFactor { get; set; }

        /// <summary>Gets or sets the Y factor expression.</summary>
        public string YFactor { get; set; }

        /// <summary>Gets or sets the lower (or only) limit.</summary>
        public string LowerLimit { get; set; }

        /// <summary>Gets or sets the upper limit.</summary>
        public string UpperLimit { get; set; }

        /// <summary>Gets or sets the maximum deviation.</summary>
        public string MaxDeviation { get; set; }

        /// <summary>Gets or sets the center point.</summary>
        public string CenterPoint { get; set; }

        /// <summary>Gets or sets the R squared limit.</summary>
        public string R2Limit { get; set; }

        /// <summary>Gets or sets the order a monotone order rule checks.</summary>
        public List<QCOrderItem> OrderItems { get; set; }

        /// <summary>Gets or sets the text shown when the rule passes.</summary>
        public string TextPassed { get; set; }

        /// <summary>Gets or sets the text shown when the rule fails.</summary>
        public string TextFailed { get; set; }

        /// <summary>Gets or sets the color (ARGB) when the rule passes.</summary>
        public int ColorPassed { get; set; }

        /// <summary>Gets or sets the color (ARGB) when the rule fails.</summary>
        public int ColorFailed { get; set; }

        /// <summary>Returns the rule sentence as '|' separated parts; digits stand for the editable values
        /// (0 subject, 1 X factor, 2 comparison, 3 lower limit, 4 upper limit, 5 Y factor, 6 maximum deviation, 7 order, 8 center point, 9 R squared limit).</summary>
        public string GetQCRuleTemplate()
        {
            var parts = new List<string> { "0" };
            if (this.QCSubject != QCSubject.MonotoneOrder)
            {
                // Every subject but the order of items is checked on the values that its X factor names.
                parts.Add("1");
            }

            switch (this.QCSubject)
            {
                case QCSubject.MonotoneOrder:
                    parts.Add("7");
                    return string.Join("|", parts);
                case QCSubject.RatioBetweenOrders:
                    parts.Add("7");
                    break;
                case QCSubject.PlusMinus:
                    parts.AddRange(new[] { "8", "±", "6" });
                    return string.Join("|", parts);
                case QCSubject.MaxDeviation:
                case QCSubject.AbsoluteDeviation:
                    parts.AddRange(new[] { "≤", "6" });
                    return string.Join("|", parts);
                case QCSubject.Range:
                    parts.AddRange(new[] { "R²", "≥", "9" });
                    break;
            }

            parts.Add("2");
            switch (this.Comparison)
            {
                case QCComparison.Between:
                case QCComparison.NotBetween:
                case QCComparison.Inbetween:
                case QCComparison.NotInbetween:
                    parts.AddRange(new[] { "3", "-", "4" });
                    break;
                case QCComparison.LessOrGreaterThan:
                    parts.AddRange(new[] { "3", "/", "4" });
                    break;
                case QCComparison.PercentOfRange:
                case QCComparison.SdOfRange:
                    parts.AddRange(new[] { "3", "×", "5" });
                    break;
                default:
                    parts.Add("3");
                    break;
            }

            return string.Join("|", parts);
        }

        /// <summary>Returns the X factor for display.</summary>
        public string GetXFactorString()
        {
            return Show(this.XFactor);
        }

        /// <summary>Returns the Y factor for display.</summary>
        public string GetYFactorString()
        {
            return Show(this.YFactor);
        }

        /// <summary>Returns the lower limit for display.</summary>
        public string GetLowerLimitString()
        {
            return Show(this.LowerLimit);
        }

        /// <summary>Returns the upper limit for display.</summary>
        public string GetUpperLimitString()
        {
            return Show(this.UpperLimit);
        }

        /// <summary>Returns the maximum deviation for display.</summary>
        public string GetMaxDeviationString()
        {
            return Show(this.MaxDeviation);
        }

        /// <summary>Returns the center point for display.</summary>
        public string GetCenterString()
        {
            return Show(this.CenterPoint);
        }

        /// <summary>Returns the R squared limit for display.</summary>
        public string GetR2LimitString()
        {
            return Show(this.R2Limit);
        }

        /// <summary>Returns the order items for display, in order.</summary>
        public string GetOrderString()
        {
            var items = (this.OrderItems ?? new List<QCOrderItem>()).OrderBy(i => i.OrderNumber).Select(i => i.Item).ToList();
            return items.Count > 0 ? string.Join(" < ", items) : Unset;
        }

        private static string Show(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? Unset : value;
        }
    }

    /// <summary>Quality control helpers.</summary>
    public static class QualityControlExtensionMethods
    {
        /// <summary>The expression that stands for each sample.</summary>
        public const string ExpressionAllSamples = "[SET]";

        /// <summary>Returns the display text of a comparison.</summary>
        public static string Translate(this QCComparison comparison)
        {
            return Reader_Domain.ResourceManager.GetString(comparison.ToString()) ?? comparison.ToString();
        }

        /// <summary>Returns the display text of a subject.</summary>
        public static string Translate(this QCSubject subject)
        {
            return Reader_Domain.ResourceManager.GetString(subject.ToString()) ?? subject.ToString();
        }

        /// <summary>Returns whether the groups share a group (by identifier) with the others.</summary>
        public static bool HaveAnyMatching(this IEnumerable<SampleGroup> groups, IEnumerable<SampleGroup> others)
        {
            return groups != null && others != null && groups.Any(g => others.Any(o => o.Id == g.Id));
        }
    }
}
