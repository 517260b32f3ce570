/*
 * Builds a sorted list of selection labels for a plate layout and maps quality-control formulas to
 * localized wildcard text. A rack template yields plate names. Otherwise wells that have a
 * replicate are grouped by sample, optionally limited to the given sample groups, and each sample
 * contributes its name plus the replicate symbols of its wells.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.Domain.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimerel.MIP.UI.SessionModule.Result.Utilities
{
    public static class SampleSelectionUtilities
    {
        public static List<string> GetSampleAndReplicateSymbols(this PlateLayout plateLayout,
            List<SampleGroup> sampleGroups = null)
        {
            var labels = new List<string>();

            // Rack layouts return plate names only and ignore the sampleGroups filter.
            if (plateLayout.DefaultPlateTemplate.Type == PlateTemplateType.Rack)
            {
                return plateLayout.Plates.Select(x => x.Name).ToList();
            }

            var wells = plateLayout.Plates.SelectMany(x => x.Wells).Where(x => x.Replicate != null);
            if (sampleGroups != null)
            {
                // Group matching uses only the first sample of each well.
                wells = wells.Where(x => x.GetFirstSample().Groups.HaveAnyMatching(sampleGroups));
            }

            foreach (var wellGroupBySample in wells.GroupBy(x => x.Replicate.Sample))
            {
                string name = wellGroupBySample.Key.Name;
                labels.Add(name);
                var replicateSymbols = GetReplicateSymbols(plateLayout,wellGroupBySample.Key, wellGroupBySample);
                labels.AddRange(replicateSymbols);
            }
            // Names and symbols are sorted together as one ordinal-free string list.
            labels.Sort();
            return labels;
        }

        private static Dictionary<string, string> _expressionMap = new Dictionary<string, string>()
        {
            {QualityControlExtensionMethods.ExpressionAllSamples,Reader_Domain.EachSample},
        };

        public static bool GetLocalizedWildcard(string formula,out string localized)
        {
            localized = string.Empty;
            if (!string.IsNullOrEmpty(formula)&&new Regex(@"\bSET\b\]$").Match(formula).Success)
            {
                localized = formula.Replace(" SET]", " *]");
                return true;
            }
            // On a failed lookup TryGetValue leaves localized null, while null or empty input
            // keeps string.Empty.
            return !string.IsNullOrEmpty(formula) && _expressionMap.TryGetValue(formula, out localized);
        }

        private static List<string> GetReplicateSymbols(PlateLayout layout,Sample sample,IEnumerable<Well> wells)
        {
            // A sample in fewer than two wells gets no replicate symbols, only its name.
            if (wells.Count() < 2)
            {
                return new List<string>();
            }
            var replicateSymbols = new Dictionary<string, string>();
            foreach (var well in wells)
            {
                var wellCoordinate = well.GetCoordinate();
                var wellCountY = layout.DefaultPlateTemplate.WellCountY;
                var replicateSymbol = ReaderCommonHelpers.ToSymbol(sample.Name, wellCoordinate.X, wellCoordinate.Y, wellCountY, ' ');
                // A symbol seen a second time is set to null, so duplicated symbols are dropped
                // entirely rather than listed once.
                string replicateValue = replicateSymbols.ContainsKey(replicateSymbol) ? null : replicateSymbol;
                replicateSymbols[replicateSymbol] = replicateValue;
            }
            return replicateSymbols.Values.Where(x=>x != null).ToList();
        }
    }
}
