namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Brimerel.MIP.Platform.Common;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;

    /// <summary>Builds and copies result rows and computes the statistics the calculators share.</summary>
    public static class ResultRows
    {
        /// <summary>Returns a copy of the row's well, sample, point, iteration and wavelengths with a new value.</summary>
        public static T Copy<T>(ResultRow source, double value) where T : ResultRow, new()
        {
            return new T
            {
                Id = Guid.NewGuid(),
                ResultId = source.ResultId,
                Plate = source.Plate,
                Well = source.Well,
                Sample = source.Sample,
                Replicate = source.Replicate,
                SampleGroups = source.SampleGroups,
                WellPointX = source.WellPointX,
                WellPointY = source.WellPointY,
                Iteration = source.Iteration,
                MeasurementTime = source.MeasurementTime,
                ExcitationWavelength = source.ExcitationWavelength,
                EmissionWavelength = source.EmissionWavelength,
                DilutionFactor = source.DilutionFactor,
                Disabled = source.Disabled,
                Saturated = source.Saturated,
                Value = new ResultValue { Value = value, ResultValueType = ResultValueTypes.Value, Unit = source.Value != null ? source.Value.Unit : null }
            };
        }

        /// <summary>Returns a plain copy of the row with a new value.</summary>
        public static ResultRow Copy(ResultRow source, double value)
        {
            return Copy<ResultRow>(source, value);
        }

        /// <summary>Returns the row's value, NaN when it has none.</summary>
        public static double ValueOf(ResultRow row)
        {
            return row.Value != null ? row.Value.Value : double.NaN;
        }

        /// <summary>Returns whether the row takes part in means and fits: enabled and with a number.</summary>
        public static bool IsUsable(ResultRow row)
        {
            var value = ValueOf(row);
            return !row.Disabled && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>Returns the key of the row's well and point on its plate.</summary>
        public static string WellKey(ResultRow row)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}|{1}|{2}|{3}|{4}",
                row.Plate != null ? row.Plate.Id : Guid.Empty,
                row.Well != null ? row.Well.WellLocationX : -1,
                row.Well != null ? row.Well.WellLocationY : -1,
                row.WellPointX,
                row.WellPointY);
        }

        /// <summary>Returns the key of the row's wavelength pair.</summary>
        public static string WavelengthKey(ResultRow row)
        {
            return row.ExcitationWavelength.ToString(CultureInfo.InvariantCulture) + "/" + row.EmissionWavelength.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Returns the key of one value of a well: well, point, iteration and wavelengths.</summary>
        public static string ValueKey(ResultRow row)
        {
            return WellKey(row) + "|" + row.Iteration.ToString(CultureInfo.InvariantCulture) + "|" + WavelengthKey(row);
        }

        /// <summary>Returns the rows at the given wavelengths; a missing or zero wavelength matches every one.</summary>
        public static IEnumerable<ResultRow> AtWavelength(IEnumerable<ResultRow> rows, int? excitation, int? emission)
        {
            return rows.Where(r => (!excitation.HasValue || excitation.Value == 0 || r.ExcitationWavelength == excitation.Value)
                && (!emission.HasValue || emission.Value == 0 || r.EmissionWavelength == emission.Value));
        }

        /// <summary>Returns the rows of samples in any of the groups; all rows when no group is given.</summary>
        public static IEnumerable<ResultRow> InGroups(IEnumerable<ResultRow> rows, IList<SampleGroup> groups)
        {
            if (groups == null || groups.Count == 0)
            {
                return rows;
            }

            return rows.Where(r => r.Sample != null && r.Sample.Groups.HaveAnyMatching(groups));
        }

        /// <summary>Returns whether the row belongs to the sample.</summary>
        public static bool IsOf(ResultRow row, Sample sample)
        {
            return row.Sample != null && sample != null && row.Sample.Id == sample.Id;
        }

        /// <summary>Returns the mean, NaN for no values.</summary>
        public static double Mean(IEnumerable<double> values)
        {
            var list = values.ToList();
            return list.Count > 0 ? list.Average() : double.NaN;
        }

        /// <summary>Returns the sample standard deviation (n - 1), 0 for one value and NaN for none.</summary>
        public static double StandardDeviation(IEnumerable<double> values)
        {
            var list = values.ToList();
            if (list.Count < 2)
            {
                return list.Count == 1 ? 0 : double.NaN;
            }

            var mean = list.Average();
            return Math.Sqrt(list.Sum(v => (v - mean) * (v - mean)) / (list.Count - 1));
        }

        /// <summary>Returns the coefficient of variation in percent.</summary>
        public static double CoefficientOfVariation(IEnumerable<double> values)
        {
            var list = values.ToList();
            var mean = Mean(list);
            return mean != 0 ? StandardDeviation(list) / Math.Abs(mean) * 100 : double.NaN;
        }

        /// <summary>Returns an identifier that stays the same for the same step and key on every calculation.</summary>
        public static Guid StableId(Guid stepId, string key)
        {
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(stepId.ToString() + "|" + key)));
            }
        }

        /// <summary>Returns the address of a well, A1 for the top left.</summary>
        public static string WellAddress(Well well)
        {
            return well == null ? string.Empty : well.WellLocationY.GetWellAddress(int.MaxValue, well.WellLocationX);
        }

        /// <summary>
        /// Builds the raw rows of a measurement step: each measured value joined to its plate, well,
        /// replicate, sample and sample groups from the plate layout.
        /// </summary>
        public static List<ResultRow> BuildRawRows(Session session, Step step)
        {
            var rows = new List<ResultRow>();
            var photometric = step.GetTechnologyType() == MeasurementSuperTechnologyType.Photometric;
            var plates = session.PlateLayout.Plates.ToDictionary(p => p.Id);
            foreach (var value in session.MeasurementValues.Where(v => v.StepID == step.Id))
            {
                Plate plate;
                plates.TryGetValue(value.PlateId, out plate);
                var well = plate != null ? plate.Wells.FirstOrDefault(w => w.WellLocationX == value.WellX && w.WellLocationY == value.WellY) : null;
                var replicate = well != null ? well.Replicate : null;
                var sample = replicate != null ? replicate.Sample : null;
                var row = photometric ? new PhotometricResultRow { Transmittance = 100 * Math.Pow(10, -value.MeasurementValue) } : new ResultRow();
                row.Id = Guid.NewGuid();
                row.ResultId = value.ResultId;
                row.Plate = plate;
                row.Well = well ?? new Well { Id = Guid.Empty, WellLocationX = value.WellX, WellLocationY = value.WellY };
                row.Replicate = replicate;
                row.Sample = sample;
                row.SampleGroups = sample != null ? sample.Groups : new List<SampleGroup>();
                row.WellPointX = value.WellPointX;
                row.WellPointY = value.WellPointY;
                row.Iteration = value.Iteration;
                row.MeasurementTime = value.RelativeMeasurementTime;
                row.ExcitationWavelength = value.ExcitationWavelength;
                row.EmissionWavelength = value.EmissionWavelength;
                row.Value = new ResultValue { Value = value.MeasurementValue, ResultValueType = ResultValueTypes.Value };
                row.Saturated = value.Saturation;
                row.Disabled = value.Disabled;
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>Builds the data description of a measurement step: technology, wavelengths and the kinetic, spectral and multipoint flags.</summary>
        public static ResultItem BuildRawItem(Step step, List<ResultRow> rows)
        {
            var technology = step.GetTechnologyType();
            var spectrum = step.Type == StepType.AbsorbanceSpectrum || step.Type == StepType.FluorescenceSpectrum || step.Type == StepType.LuminescenceSpectrum
                || step.Type == StepType.TResolvedFluorescenceSpectrum || step.Type == StepType.ExcitationWavelengthScanningMeasurement
                || step.Type == StepType.EmissionWavelengthScanningMeasurement || step.Type == StepType.LuminescenceScanning;
            var measurementStep = step as MeasurementStep;
            var protocolStep = step as ProtocolStep;
            var item = new ResultItem
            {
                ResultDataType = ResultDataType.Result,
                TechnologyType = technology,
                IsKinetic = (protocolStep != null && protocolStep.IsInsideKineticLoop()) || rows.Select(r => r.Iteration).Distinct().Count() > 1,
                IsMultipoint = measurementStep != null && (measurementStep.IsMultipoint || measurementStep.IsFluoroSpotEquivalentMeasurement == true),
                ResultData = rows
            };
            item.WavelengthInfo = BuildWavelengthInfo(step, technology, spectrum, rows);
            return item;
        }

        /// <summary>Describes the wavelengths of rows (the step, if any, tells the fixed side of a spectrum).</summary>
        public static WavelengthInfo BuildWavelengthInfo(Step step, MeasurementSuperTechnologyType technology, bool spectrum, List<ResultRow> rows)
        {
            var info = new WavelengthInfo { IsSpectrum = spectrum, WavelengthFormat = (WavelengthFormat)(int)technology };
            var pairs = rows.Select(r => new WavelengthPair(r.ExcitationWavelength, r.EmissionWavelength)).Distinct().OrderBy(p => p.Ex).ThenBy(p => p.Em).ToList();
            var usesExcitation = pairs.Any(p => p.Ex != 0);
            var usesEmission = pairs.Any(p => p.Em != 0);
            if (usesExcitation && usesEmission)
            {
                info.WavelengthPairs = pairs;
                if (spectrum)
                {
                    var fixedType = step is FluorometricSpectrumMeasurementStep ? ((FluorometricSpectrumMeasurementStep)step).FixedWavelengthType
                        : step is TRFSpectrumMeasurementStep ? ((TRFSpectrumMeasurementStep)step).FixedWavelengthType : null;
                    info.FixedWavelengthType = fixedType ?? (pairs.Select(p => p.Ex).Distinct().Count() == 1 ? WavelengthType.Excitation : WavelengthType.Emission);
                }
            }
            else
            {
                var side = usesEmission || technology == MeasurementSuperTechnologyType.Luminescence ? WavelengthType.Emission : WavelengthType.Excitation;
                info.Wavelengths = pairs.Select(p => side == WavelengthType.Emission ? p.Em : p.Ex).Where(w => w != 0).Distinct().OrderBy(w => w).ToList();
                if (info.Wavelengths.Count > 1 || spectrum)
                {
                    info.MultiWavelengthType = side;
                }
                else
                {
                    info.SingleWavelengthType = side;
                }
            }

            return info;
        }
    }
}
