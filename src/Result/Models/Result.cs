/*
 * Represents one result row as a dictionary from calculation type to BaseData cell, with named
 * properties that each read one cell. Static helpers pick seconds, minutes or hours for a set of
 * rows from the spread of their measurement times. Instance helpers turn a row's stored time into
 * ticks and into a number in the chosen unit. Equality and hashing rely on Id only, and toggling
 * IsDisabled recolors every cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
using Brimerel.MIP.UI.SessionModule.ViewModels.Results;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class Result : NotifyBaseClassNoBackingDictionary, IEquatable<Result>
    {
        private bool _isDisabled = false;

        private bool _isSaturated = false;

        public Result()
        {
            Data = new Dictionary<object, BaseData>();
        }
       
        /// <summary>
        /// Entries are keyed by boxed CalculationDataType values, which GetData looks up. The
        /// setter allows the whole dictionary to be swapped, as FinalizeDataSet does.
        /// </summary>
        public IDictionary<object, BaseData> Data { get; set; }

        /// <summary>
        /// Cells are recolored before the field changes and the notification is raised, so
        /// IsDisabled listeners already see the new colors.
        /// </summary>
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                if (_isDisabled != value)
                {
                    SetDisabledColors(value);
                    _isDisabled = value;
                    OnPropertyChanged("IsDisabled");
                }
            }
        }

        public bool IsSaturated
        {
            get { return _isSaturated; }
            set
            {
                if (_isSaturated != value)
                {
                    _isSaturated = value;
                    OnPropertyChanged("IsSaturated");
                }
            }
        }

        public int Iteration { get; set; }

        public Guid SampleId { get; set; }
        public Guid ReplicaId { get; set; }
        public Guid PlateId { get; set; }
        public Guid Id { get; set; }
        public WellCoordinate WellCoordinate { get; set; }
        public int WellPointX { get; set; }
        public uint WellGridPointX { get; set; }
        public int WellPointY { get; set; }
        public uint WellGridPointY { get; set; }

        public WavelengthPair WavelengthPair { get; set; }

        /// <summary>
        /// Each of these cell properties calls GetData with its own type and returns null when the
        /// row has no such cell, so callers must check for null before reading Data.
        /// </summary>
        public BaseData Plate
        {
            get { return GetData(CalculationDataType.Plate); }
        }

        public BaseData Well
        {
            get { return GetData(CalculationDataType.Well); }
        }

        public BaseData TopLeftWell
        {
            get { return GetData(CalculationDataType.TopLeftWell); }
        }

        public BaseData Group
        {
            get { return GetData(CalculationDataType.Group); }
        }

        public BaseData Type
        {
            get { return GetData(CalculationDataType.Type); }
        }

        public BaseData Sample
        {
            get { return GetData(CalculationDataType.Sample); }
        }

        public BaseData Wavelength
        {
            get { return GetData(CalculationDataType.Wavelength); }
        }

        public BaseData WavelengthEm
        {
            get { return GetData(CalculationDataType.WavelengthEm); }
        }

        public BaseData Average
        {
            get { return GetData(CalculationDataType.Average); }
        }

        public BaseData SD
        {
            get { return GetData(CalculationDataType.SD); }
        }

        public BaseData CV
        {
            get { return GetData(CalculationDataType.CV); }
        }

        public BaseData Category
        {
            get { return GetData(CalculationDataType.Category); }
        }

        public BaseData MeasurementTime
        {
            get { return GetData(CalculationDataType.MeasurementTime); }
        }

        public BaseData MeasurementValue
        {
            get { return GetData(CalculationDataType.MeasurementValue); }
        }

        public BaseData Transmittance
        {
            get { return GetData(CalculationDataType.Transmittance); }
        }

        public BaseData CustomCol
        {
            get { return GetData(CalculationDataType.CustomCol); }
        }

        public BaseData QCRule
        {
            get { return GetData(CalculationDataType.QCRule); }
        }

        public BaseData QCResult
        {
            get { return GetData(CalculationDataType.QCResult); }
        }

        public BaseData KineticReading
        {
            get { return GetData(CalculationDataType.KineticReading); }
        }

        public BaseData BlankedAbs
        {
            get { return GetData(CalculationDataType.BlankedAbs); }
        }

        public BaseData CorrectedAbs
        {
             get { return GetData(CalculationDataType.CorrectedAbs); }
        }

        public BaseData CalculatedConcentration
        {
            get { return GetData(CalculationDataType.CalcConcentration); }
        }

        /// <summary>
        /// The concentration a path length correction, dose response or standard curve row
        /// carries, which the grids' Concentration column shows.
        /// </summary>
        public BaseData Concentration
        {
            get { return GetData(CalculationDataType.Concentration); }
        }

        public BaseData KineticRate
        {
            get { return GetData(CalculationDataType.KineticRate); }
        }
        public BaseData KineticTime
        {
            get { return GetData(CalculationDataType.KineticTime); }
        }
        public BaseData DilutionFactor
        {
            get { return GetData(CalculationDataType.DilutionFactor); }
        }
        /// <summary>
        /// Compares the latest and earliest times across all rows. A spread over one hour gives
        /// Hours, over one minute gives Minutes, and anything else gives Seconds. For example,
        /// times of 0 s and 90 s give 1.5 minutes and so Minutes, while exactly 60 minutes still
        /// gives Minutes. Rows without a time count as 0 ticks, which can widen the spread. An
        /// empty set gives Seconds.
        /// </summary>
        public static MeasurementTimeRange GetMeasurementTimeRange(IEnumerable<Result> results)
        {
            if (!results.Any())
            {
                return MeasurementTimeRange.Seconds;
            }

            var min = results.Min(r => r.GetMeasurementTimeTicks());
            var max = results.Max(r => r.GetMeasurementTimeTicks());
            var timeSpan = new TimeSpan(max - min);

            if (timeSpan.TotalHours > 1)
            {
                return MeasurementTimeRange.Hours;
            }

            if (timeSpan.TotalMinutes > 1)
            {
                return MeasurementTimeRange.Minutes;
            }

            return MeasurementTimeRange.Seconds;
        }

        /// <summary>
        /// Keeps running bounds across calls through min and max, widening them with each batch.
        /// For example, stored bounds of 0 s to 30 s plus a batch spanning 40 s to 100 s make max
        /// 100 s, and the 100 s spread yields Minutes. An empty batch with both bounds set uses
        /// them unchanged.
        /// </summary>
        public static MeasurementTimeRange GetMeasurementTimeRange(IEnumerable<Result> results, ref long? min, ref long? max)
        {
            var resultsArray = results as IList<Result> ?? results.ToList();

            // With no rows and no complete stored bounds, there is nothing to measure, and min and
            // max are left untouched.
            if (!resultsArray.Any() && (!min.HasValue || !max.HasValue))
            {
                return MeasurementTimeRange.Seconds;
            }

            if (resultsArray.Any())
            {
                var localMin = resultsArray.Min(r => r.GetMeasurementTimeTicks());
                var localMax = resultsArray.Max(r => r.GetMeasurementTimeTicks());

                // The smaller of the stored and batch minimum is kept, and likewise the larger
                // maximum on the next line, so the bounds only widen.
                min = (min.HasValue && min.Value < localMin) ? min : localMin;
                max = (max.HasValue && max.Value > localMax) ? max : localMax;
            }

            if (!min.HasValue || !max.HasValue)
            {
                return MeasurementTimeRange.Seconds;
            }

            return GetTimeRange(new TimeSpan(max.Value - min.Value));
        }

        /// <summary>
        /// Uses the same strict thresholds as the first overload: more than one hour, then more
        /// than one minute.
        /// </summary>
        public static MeasurementTimeRange GetTimeRange(TimeSpan duration)
        {
            if (duration.TotalHours > 1)
            {
                return MeasurementTimeRange.Hours;
            }

            if (duration.TotalMinutes > 1)
            {
                return MeasurementTimeRange.Minutes;
            }

            return MeasurementTimeRange.Seconds;
        }

        /// <summary>
        /// Expresses the span as a fractional count of the chosen unit. For example, 90 s with
        /// Minutes gives 1.5. Any unknown range gives 0.
        /// </summary>
        public static double GetMeasurementTime(MeasurementTimeRange range, TimeSpan timeSpan)
        {
            switch (range)
            {
                case MeasurementTimeRange.Seconds:
                    return timeSpan.TotalSeconds;
                case MeasurementTimeRange.Minutes:
                    return timeSpan.TotalMinutes;
                case MeasurementTimeRange.Hours:
                    return timeSpan.TotalHours;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The stored value is read as hundredths of a second, since TicksPerMillisecond times 10
        /// equals 100,000 ticks. For example, 150 becomes 15,000,000 ticks, which is 1.5 s. A
        /// missing cell, null data or NaN all give 0.
        /// </summary>
        public long GetMeasurementTimeTicks()
        {
            var data = MeasurementTime != null ? MeasurementTime.Data : null;
            if (data == null)
            {
                return 0;
            }

            if (data is double && double.IsNaN((double)data))
            {
                return 0;
            }

            return Convert.ToInt64(data)*TimeSpan.TicksPerMillisecond*10;
        }

        /// <summary>
        /// Convenience function for GetMeasurementTime(GetMeasurementTimeRange(), GetMeasurementTimeTicks())
        /// </summary>
        public double GetMeasurementTime(MeasurementTimeRange range)
        {
            var timeSpan = new TimeSpan(GetMeasurementTimeTicks());
            return GetMeasurementTime(range, timeSpan);
        }

        /// <summary>
        /// Convenience function for GetMeasurementTime(GetMeasurementTimeRange(), GetMeasurementTimeTicks())
        /// </summary>
        public TimeSpan GetMeasurementTime()
        {
            return new TimeSpan(GetMeasurementTimeTicks());
        }

        /// <summary>
        /// Replaces Data with a fresh Dictionary holding the same entries, so the row no longer
        /// shares the dictionary instance it was filled through. The BaseData cells themselves are
        /// still shared.
        /// </summary>
        public void FinalizeDataSet()
        {
            var newData = new Dictionary<object, BaseData>(Data);

            Data = newData;
        }

        /// <summary>
        /// Reads the excitation and emission cells, using 0 for any missing one. The Wavelength
        /// constructor then keeps only the parts that the given type calls for.
        /// </summary>
        public Wavelength GetWavelength(WavelengthType type)
        {
            var first = Wavelength;
            var second = WavelengthEm;
            var data = first != null ? first.Data : null;
            var data2 = second != null ? second.Data : null;
            return new Wavelength(type, data != null ? Convert.ToInt32(data) : 0, data2 != null ? Convert.ToInt32(data2) : 0);
        }

        /// <summary>
        /// Returns 0 if unknown so that we always have an AscIint32
        /// </summary>
        /// <returns>The EM wavelength, or 0 if none available</returns>
        public int GetEmWavelength()
        {
            // Convert.ToInt32 rounds a fractional stored value to the nearest integer.
            return WavelengthEm == null || WavelengthEm.Data == null ? 0 : Convert.ToInt32(WavelengthEm.Data);
        }

        /// <summary>
        /// Returns 0 if unknown so that we always have an AscIint32
        /// </summary>
        /// <returns>The EX wavelength, or 0 if none available</returns>
        public int GetExWavelength()
        {
            return Wavelength == null || Wavelength.Data == null ? 0 : Convert.ToInt32(Wavelength.Data);
        }

        public bool Equals(Result other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two distinct rows are equal only when both have the same non-empty Id. Rows whose Id
            // is Guid.Empty are equal only to themselves.
            return !Guid.Empty.Equals(Id) && !Guid.Empty.Equals(other.Id) && Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as Result;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because equal rows share an Id. Rows with an empty Id share
            // a hash code but stay unequal.
            return Id.GetHashCode();
        }

        /// <summary>
        /// The boxed enum key matches stored keys by value through Equals. A missing type gives
        /// null rather than an exception.
        /// </summary>
        public BaseData GetData(CalculationDataType dataType)
        {
            BaseData data = null;
            if (!Data.TryGetValue(dataType, out data))
            {
                return null;
            }

            return data;
        }

        /// <summary>
        /// Disabling changes only the foreground, to gray, and keeps any background. Enabling
        /// resets both background and foreground to Transparent and Black, which overwrites any
        /// custom cell colors set earlier.
        /// </summary>
        private void SetDisabledColors(bool disabled)
        {
            if (disabled)
            {
                foreach (var item in Data)
                {
                    item.Value.Foreground = "Gray";
                    OnPropertyChanged(() => Plate);
                }
            }
            else
            {
                foreach (var item in Data)
                {
                    item.Value.Background = "Transparent";
                    item.Value.Foreground = "Black";
                }
            }
        }
    }
}
