/*
 * Models one well on a plate: its id, its grid position as X and Y integers, and the replicate
 * placed in it, with change notifications for binding. Id and both coordinates notify only when
 * the value actually changes, while Replicate notifies on every assignment.
 */
using System;
using Brimerel.MIP.Platform.Common;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// Represents a well in a session plate layout
    /// </summary>
    [Serializable]
    public class Well : NotifyBaseClass, IIdentifiable
    {
        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Null until assigned, so a new well holds no replicate.
        /// </summary>
        private Replicate _replicate;

        private int _wellLocationX;

        private int _wellLocationY;

        /// <summary>
        /// Id of the well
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

        public Replicate Replicate
        {
            get { return _replicate; }
            set
            {
                // Assigning the same replicate, or null, still raises the notification.
                _replicate = value;
                OnPropertyChanged("Replicate");
            }
        }

        public int WellLocationX
        {
            get { return _wellLocationX; }
            set
            {
                // There is no range check, so any int, including a negative one, is stored as
                // given.
                if (object.Equals(value, _wellLocationX))
                {
                    return;
                }
                _wellLocationX = value;
                OnPropertyChanged("WellLocationX");
            }
        }

        public int WellLocationY
        {
            get { return _wellLocationY; }
            set
            {
                if (object.Equals(value, _wellLocationY))
                {
                    return;
                }
                _wellLocationY = value;
                OnPropertyChanged("WellLocationY");
            }
        }
    }
}
