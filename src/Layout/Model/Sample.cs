using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    using Domain = Brimerel.MIP.Platform.Domain;

    /// <summary>
    /// Represents a sample in the session layout
    /// </summary>
    [Serializable]
    public class Sample : NotifyBaseClass, IIdentifiable, IEquatable<Sample>, IEquatable<object>, ICloneable
    {
        #region Properties

        /// <summary>
        /// _sampleGroups
        /// </summary>
        private ObservableCollection<ISampleGroup> _sampleGroups;

        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;
        private Sample _specificBlank;
        private bool _isSpecificBlank;
        private SampleType _sampleType;
        private string _name;
        private decimal _concentration;
        private decimal _dilution;
        private string _unit;

        /// <summary>
        /// Id of the sample
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (object.Equals(value, _id))
                {
                    return;
                }
                _id = value;
                this.OnPropertyChanged("Id");
            }
        }


        /// <summary>
        /// The sample groups this sample is part of
        /// </summary>
        public virtual ObservableCollection<ISampleGroup> SampleGroups
        {
            get
            {
                return _sampleGroups;
            }
            // Unlike the Plate and PlateLayout lists, a non-null value is stored as it is, not
            // copied. The sample then shares that collection with the caller. Null becomes an
            // empty collection.
            set
            {
                if (value != null)
                {
                    _sampleGroups = value;
                }
                else
                {
                    _sampleGroups = new ObservableCollection<ISampleGroup>();
                }
                OnPropertyChanged("SampleGroups");
            }
        }

        /// <summary>
        /// The sample specific blank of this sample
        /// </summary>
        public Sample SpecificBlank
        {
            get
            {
                return _specificBlank;
            }
            // HasSpesificBlank is computed from this property, so both notifications have to be
            // raised here or bindings to it go stale.
            set
            {
                _specificBlank = value;
                OnPropertyChanged("SpecificBlank");
                OnPropertyChanged(() => HasSpesificBlank);
            }
        }

        public bool HasSpesificBlank
        {
            get
            {
                return this.SpecificBlank != null;
            }
        }

        /// <summary>
        /// Flags the specific blank
        /// </summary>
        public bool IsSpecificBlank
        {
            get
            {
                return _isSpecificBlank;
            }
            set
            {
                if (object.Equals(value, _isSpecificBlank))
                {
                    return;
                }
                _isSpecificBlank = value;
                OnPropertyChanged("IsSpecificBlank");
            }
        }

        /// <summary>
        /// Type of the sample
        /// </summary>
        public SampleType SampleType
        {
            get
            {
                return _sampleType;
            }
            set
            {
                if (object.Equals(value, _sampleType))
                {
                    return;
                }
                _sampleType = value;
                OnPropertyChanged("SampleType");
            }
        }

        /// <summary>
        /// Name of the sample
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (object.Equals(value, _name))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Concentration of the sample
        /// </summary>
        public decimal Concentration
        {
            get
            {
                return _concentration;
            }
            set
            {
                if (object.Equals(value, _concentration))
                {
                    return;
                }
                _concentration = value;
                OnPropertyChanged("Concentration");
            }
        }

        /// <summary>
        /// Dilution of the sample
        /// </summary>
        public decimal Dilution
        {
            get
            {
                return _dilution;
            }
            set
            {
                if (object.Equals(value, _dilution))
                {
                    return;
                }
                _dilution = value;
                OnPropertyChanged("Dilution");
            }
        }

        /// <summary>
        /// Unit of the concentration
        /// </summary>
        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (object.Equals(value, _unit))
                {
                    return;
                }
                _unit = value;
                OnPropertyChanged("Unit");
            }
        }

        #endregion

        #region Constructors

        public Sample()
        {
            this._sampleGroups = new ObservableCollection<ISampleGroup>();
        }

        #endregion

        #region Implementation of IEquatable<Sample>

        /// <summary>
        /// IEquatable<Sample>
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(Sample other)
        {
            if (other == null)
            {
                return false; //this object is never null here
            }
            if (this == other)
            {
                return true;
            }
            return object.Equals(this.Id, other.Id);
        }

        /// <summary>
        ///     Determines whether this instance and a specified object, which must also be a Sample object, have the same value.
        ///     This is interpreted as matching the type of item.
        /// </summary>
        /// <returns>
        ///     true if obj is a Sample and its IDs are equal; otherwise, false.
        /// </returns>
        /// <param name="obj">
        ///     An object to compare to this instance.
        /// </param>
        public override bool Equals(object obj)
        {

            // Also used by hashed collections together with GetHashCode, which uses only Id as
            // well, so the two stay consistent.
            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            // Objects of any other type, including domain samples, are never equal here.
            var otherWell = obj as Sample;
            return otherWell != null && this.Equals(otherWell);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Changing Id while the sample is in a hash set or used as a dictionary key makes it
            // impossible to find there.
            return Id.GetHashCode();
        }

        #endregion

        #region -SampleValueComparer class-

        /// <summary>
        /// The sample value comparer.
        /// </summary>
        internal class SampleValueComparer : System.Collections.IEqualityComparer, IEqualityComparer<Sample>
        {
            /// <summary>
            /// Compares two sample values and returns true if they equal (by comparing all its values
            /// and two values ​​are considered identical if they have the same name of the value
            /// and the same value of each field that implements IComparable (for example string types or TDynamicValue
            /// 
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public new bool Equals(object x, object y)
            {
                // Reference equality covers both arguments being null, which counts as equal.
                if (x == y)
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                // If neither argument is a sample of either kind, fall back to default object
                // equality.
                if ((!(x is Sample) && !(x is Domain.Sample)) && (!(y is Sample) && !(y is Domain.Sample)))
                {
                    return object.Equals(x, y);
                }

                // A sample is never equal to a non-sample.
                if ((!(x is Sample)) && (!(x is Domain.Sample)))
                {
                    return false;
                }

                if ((!(y is Sample)) && (!(y is Domain.Sample)))
                {
                    return false;
                }

                // Domain samples are first mapped to layout samples, so a domain and a layout
                // sample can compare equal when their values match.
                var valueX = x is Sample ? (Sample)x : ModelMapper.Map<Domain.Sample, Sample>((Domain.Sample)x);
                var valueY = y is Sample ? (Sample)y : ModelMapper.Map<Domain.Sample, Sample>((Domain.Sample)y);

                return this.Equals(valueX, valueY);
            }

            /// <summary>
            /// Compares two sample values and returns true if they equal (by comparing all its values
            /// and two values ​​are considered identical if they have the same name of the value
            /// and the same value of each field that implements IComparable (for example string types or TDynamicValue)
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public bool Equals(Sample x, Sample y)
            {
                // Compares values, not just identity. SpecificBlank is compared with this same
                // value comparer, so blanks are compared recursively.
                if (x == y)
                {
                    return true;
                }

                if (x == null)
                {
                    return false;
                }

                if (y == null)
                {
                    return false;
                }

                // Compare sample groups. 
                if (object.Equals(x.Id, y.Id) &&
                    object.Equals(x.Name, y.Name) &&
                    object.Equals(x.SampleType, y.SampleType) &&
                    object.Equals(x.Concentration, y.Concentration) &&
                    object.Equals(x.Dilution, y.Dilution) &&
                    object.Equals(x.Unit, y.Unit) &&
                    object.Equals(x.IsSpecificBlank, y.IsSpecificBlank) &&
                    Equals(x.SpecificBlank, y.SpecificBlank)
                    )
                {
                    // Two missing group lists count as equal, but a missing list and an empty list
                    // do not.
                    if (x.SampleGroups == null
                        && y.SampleGroups == null)
                    {
                        return true;
                    }

                    if (x.SampleGroups == null
                        || y.SampleGroups == null)
                    {
                        return false;
                    }

                    // ToDictionary throws if one sample lists the same group Id twice. Groups are
                    // matched by Id only, and their order and names are ignored.
                    var xSGroupsDix = x.SampleGroups.ToDictionary(g => g.Id);
                    var ySGroupsDix = y.SampleGroups.ToDictionary(g => g.Id);

                    // Same count plus every x Id found in y means the two Id sets are equal.
                    if (this.Equals(xSGroupsDix.Count, ySGroupsDix.Count)
                        && xSGroupsDix.Values.All(g => ySGroupsDix.ContainsKey(g.Id)))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Servers as hashing object
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(object obj)
            {
                // Uses the same rule as Equals(object, object), so a domain sample and its mapped
                // twin hash alike.
                if ((!(obj is Sample)) && (!(obj is Domain.Sample)))
                {
                    return obj.GetHashCode();
                }
                var value = obj is Sample ? (Sample)obj : ModelMapper.Map<Domain.Sample, Sample>((Domain.Sample)obj);

                return GetHashCode(value);
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
            /// </returns>
            public int GetHashCode(Sample obj)
            {
                //currently only returns the sampleValue.Id.GetHashCode() which ensures each sample will have its own hashcode 
                return obj.Id.GetHashCode();
            }
        }
        #endregion

        #region IClonable implementation

        /// <summary>
        /// Creates a copy of this sample.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The copy is made by the mapper configuration. How deep it goes, for example whether
            // the group collection is shared, depends on that mapping.
            return ModelMapper.Map<Sample, Sample>(this);
        }

        #endregion
    }
}
