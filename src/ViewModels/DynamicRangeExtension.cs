/*
 * Turns dynamic range enum values into display items that pair each value with a localized name
 * from the Reader_Domain resources. It covers both the general and the luminometric range types.
 * The list converters call the single-item converters, which call GetLocalizedDescription, so one
 * unmapped enum value in a list makes the whole conversion throw.
 */
using System;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;

namespace Brimerel.MIP.UI.SessionModule.ViewModels
{
    public static class DynamicRangeExtension
    {
        #region localized names

        /// <summary>
        /// Maps each of the five DynamicRangeType members to its resource string. Any other value,
        /// such as an integer cast to the enum, falls to the default and throws a plain Exception.
        /// </summary>
        public static string GetLocalizedDescription(this DynamicRangeType type)
        {
            switch (type)
            {
                case DynamicRangeType.Automatic:
                    return Reader_Domain.DynamicRangeAutomatic;
                case DynamicRangeType.High:
                    return Reader_Domain.DynamicRangeHigh;
                case DynamicRangeType.Low:
                    return Reader_Domain.DynamicRangeLow;
                case DynamicRangeType.MediumHigh:
                    return Reader_Domain.DynamicRangeMediumHigh;
                case DynamicRangeType.MediumLow:
                    return Reader_Domain.DynamicRangeMediumLow;
                default:
                    throw new Exception("Invalid dynamic range type");
            }
        }
        /// <summary>
        /// The luminometric type shares the Automatic, High and Low strings with DynamicRangeType
        /// but has a single Medium level instead of MediumHigh and MediumLow; unmapped values
        /// throw.
        /// </summary>
        public static string GetLocalizedDescription(this LuminometricDynamicRangeType type)
        {
            switch (type)
            {
                case LuminometricDynamicRangeType.Automatic:
                    return Reader_Domain.DynamicRangeAutomatic;
                case LuminometricDynamicRangeType.High:
                    return Reader_Domain.DynamicRangeHigh;
                case LuminometricDynamicRangeType.Low:
                    return Reader_Domain.DynamicRangeLow;
                case LuminometricDynamicRangeType.Medium:
                    return Reader_Domain.DynamicRangeMedium;
                default:
                    throw new Exception("Invalid dynamic range type");
            }
        }

        public static DynamicRangeItem ToDynamicRangeItem(this DynamicRangeType type)
        {
            return new DynamicRangeItem
            {
                Value = type,
                DisplayedName = type.GetLocalizedDescription()
            };
        }

        public static LuminoDynamicRangeItem ToDynamicRangeItem(this LuminometricDynamicRangeType type)
        {
            return new LuminoDynamicRangeItem
            {
                Value = type,
                DisplayedName = type.GetLocalizedDescription()
            };
        }

        /// <summary>
        /// Keeps the input order and builds the list at once with ToList, so an element that throws
        /// fails here and not on a later enumeration. A null list makes Select throw
        /// ArgumentNullException.
        /// </summary>
        public static System.Collections.Generic.List<DynamicRangeItem> ToDynamicRangeItems(this System.Collections.Generic.IList<DynamicRangeType> types)
        {
            return types.Select(x => x.ToDynamicRangeItem()).ToList();
        }

        public static System.Collections.Generic.List<LuminoDynamicRangeItem> ToDynamicRangeItems(this System.Collections.Generic.IList<LuminometricDynamicRangeType> types)
        {
            return types.Select(x => x.ToDynamicRangeItem()).ToList();
        }
        #endregion
    }

    /// <summary>
    /// Pairs an enum value with the text shown for it; both properties are settable and raise no
    /// change notifications.
    /// </summary>
    public class DynamicRangeItem
    {
        public string DisplayedName { get; set; }
        public DynamicRangeType Value { get; set; }
    }

    public class LuminoDynamicRangeItem
    {
        public string DisplayedName { get; set; }
        public LuminometricDynamicRangeType Value { get; set; }
    }


}
