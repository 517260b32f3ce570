using System;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// A sample replicate, also inculdes a sample value mapped to the replicate for easy access in the view
    /// </summary>
    [Serializable]
    public class Replicate : NotifyBaseClass, IIdentifiable
    {
        #region Properties

        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;

        private Sample _sample;

        /// <summary>
        /// Id of the replicate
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
        /// Mapping of the sample replicate to it's sample
        /// </summary>
        public Sample Sample
        {
            get
            {
                return _sample;
            }
            // No equality check, so assigning the same sample still raises a change notification.
            set
            {
                _sample = value;
                OnPropertyChanged("Sample");
            }
        }

        #endregion
    }
}
