/*
 * Groups the plates of a layout with its default plate template and its sample groups, raising
 * change notifications so views can bind to them. Plates and SampleGroups are never null after
 * construction: the constructor creates empty collections, and each setter copies its input into a
 * new ObservableCollection or makes an empty one for null. The template stays null until it is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using System.Xml.Serialization;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    /// <summary>
    /// Represents a sample layout of a plate (mainly for graphical representation)
    /// </summary>
    [Serializable]
    public class PlateLayout : NotifyBaseClass, IIdentifiable
    {
        /// <summary>
        /// The id
        /// </summary>
        private Guid _id;

        private PlateTemplate _plateTemplate;

        private ObservableCollection<Plate> _plates;

        private ObservableCollection<SampleGroup> _sampleGroups;

        /// <summary>
        /// Id of the plate layout
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                // object.Equals boxes both Guids and compares them by value, so an equal id
                // returns early without a notification.
                if (object.Equals(value, _id))
                {
                    return;
                }
                _id = value;
                this.OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Plate template of the plate layout (this is the default plate template)
        /// </summary>
        public virtual PlateTemplate DefaultPlateTemplate
        {
            get
            {
                return _plateTemplate;
            }
            set
            {
                // Unlike Id, there is no equality check here, so assigning the same template still
                // raises the notification.
                _plateTemplate = value;
                OnPropertyChanged("DefaultPlateTemplate");
            }
        }

        public virtual IList<Plate> Plates
        {
            get { return _plates; }
            set
            {

                if (value != null)
                {
                    // Because the list is copied, edits to the caller's list after assignment do
                    // not reach Plates, and the previous collection is dropped.
                    _plates = new ObservableCollection<Plate>(value);
                }
                else
                {
                    _plates = new ObservableCollection<Plate>();
                }
                OnPropertyChanged("Plates");
            }
        }

        public virtual IList<SampleGroup> SampleGroups
        {
            get
            {
                return _sampleGroups;

            }
            set
            {
                if (value != null)
                {
                    _sampleGroups = new ObservableCollection<SampleGroup>(value);
                }
                else
                {
                    // Null becomes an empty list, so callers can enumerate SampleGroups without a
                    // null check.
                    _sampleGroups = new ObservableCollection<SampleGroup>();
                }
                this.OnPropertyChanged("SampleGroups");
            }
        }

        public PlateLayout()
        {
            this._plates = new ObservableCollection<Plate>();
            _sampleGroups = new ObservableCollection<SampleGroup>();
        }
    }
}
