/*
 * Holds one plate of a layout as a bindable object: its id, number, name, template and the wells
 * on it. Each scalar setter compares the new value with the stored one and raises a change
 * notification only when they differ, so assigning the same value again is silent. The well list
 * is an ObservableCollection that the constructor creates and the Wells setter replaces with a
 * fresh copy rather than sharing the caller's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using System.Xml.Serialization;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// Representation of a plate in a layout
    /// </summary>
    [Serializable]
    public class Plate : NotifyBaseClass, IIdentifiable
    {
        #region Region: (properties)

        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Never null once constructed, because the constructor and the Wells setter both assign a
        /// new collection.
        /// </summary>
        private ObservableCollection<Well> _wells;

        private int _plateNumber;

        /// <summary>
        /// The name
        /// </summary>
        private string _name;

        /// <summary>
        /// Id of the plate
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
        /// Plate template of the plate layout
        /// </summary>
        public PlateTemplate PlateTemplate
        {
            get
            {
                // Stored through the base class's Get and Set rather than in a field of this
                // class.
                return this.Get<PlateTemplate>();
            }
            set
            {
                this.Set(value);
            }
        }

        public IList<Well> Wells
        {
            get
            {
                return _wells;
            }
            set
            {
                if (value != null)
                {
                    // The items are copied into a new collection, so later edits to the passed
                    // list are not seen here, and listeners on the old collection must rebind
                    // after the Wells notification.
                    _wells = new ObservableCollection<Well>(value);
                }
                else
                {
                    // A null assignment yields an empty list rather than null.
                    _wells = new ObservableCollection<Well>();
                }
                this.OnPropertyChanged("Wells");
            }
        }

        /// <summary>
        /// Number of the plate
        /// </summary>
        public int PlateNumber
        {
            get
            {
                return _plateNumber;
            }
            set
            {
                if (object.Equals(value, _plateNumber))
                {
                    return;
                }
                _plateNumber = value;
                this.OnPropertyChanged("PlateNumber");
            }
        }

        /// <summary>
        /// Name of the plate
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
                this.OnPropertyChanged("Name");
            }
        }

        #endregion

        public Plate()
        {
            _wells = new ObservableCollection<Well>();
        }
    }
}
