using System;
using System.ComponentModel;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// Represents a sample group in the session layout
    /// </summary>
    [Serializable]
    public class SampleGroup : NotifyBaseClass, IEquatable<object>, IEquatable<SampleGroup>, IIdentifiable, ISampleGroup, INotifyPropertyChanged
    {
        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;
        private string _name;

        /// <summary>
        /// Id of the sample group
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
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Name of the sample group
        /// </summary>
        public string Name
        {
            get { return _name; }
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

        #region Implementation of IEquatable
        #region Implementation of IEquatable<SampleGroup>

        /// <summary>
        /// Determines whether this instance and the given sample group have the same id.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SampleGroup other)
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

        #endregion

        /// <summary>
        ///     Determines whether this instance and a specified object, which must also be a SampleGroup object, have the same value.
        ///     This is interpreted as matching the type of item.
        /// </summary>
        /// <returns>
        ///     true if obj is a SampleGroup and its IDs are equal; otherwise, false.
        /// </returns>
        /// <param name="obj">
        ///     An object to compare to this instance.
        /// </param>
        public override bool Equals(object obj)
        {

            if (obj == null)
            {
                return false;
            }

            if (this == obj)
            {
                return true;
            }

            var otherSampleGroup = obj as SampleGroup;
            return otherSampleGroup != null && this.Equals(otherSampleGroup);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
        #endregion
    }
}
