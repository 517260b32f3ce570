/*
 * Serves as a base for grid view models that tell bound views to reload completely, raising
 * CollectionChanged only with the Reset action. It also offers two static helpers: the localized
 * signal column header for a measurement technology, and a test for repeated samples among
 * curve-fit result rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.ResultDataStructures;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    public abstract class GridCollectionBase : ViewModelBase, INotifyCollectionChanged
    {
        #region Ctor & Dtor

        protected GridCollectionBase()
            : base(Guid.NewGuid())
        {
        }

        #endregion Ctor & Dtor

        #region Public Static Methods

        /// <summary>
        /// Maps the technology to a resource key, with both fluorescence types sharing the RFU key.
        /// Any value not listed leaves the key null and throws ArgumentException.
        /// </summary>
        public static string ResolveSignalColumnName(MeasurementSuperTechnologyType technologyType)
        {
            string resourceKey = null;
            switch (technologyType)
            {
                case MeasurementSuperTechnologyType.None:
                    resourceKey = "SignalColumnNameNone";
                    break;
                case MeasurementSuperTechnologyType.Alpha:
                    resourceKey = "SignalColumnNameAlpha";
                    break;
                case MeasurementSuperTechnologyType.FluorescenceIntensity:
                case MeasurementSuperTechnologyType.TimeResolvedFluorescence:
                    resourceKey = "SignalColumnNameRFU";
                    break;
                case MeasurementSuperTechnologyType.Luminescence:
                    resourceKey = "SignalColumnNameRLU";
                    break;
                case MeasurementSuperTechnologyType.Photometry:
                    resourceKey = "SignalColumnNameAbs";
                    break;
            }
            if (resourceKey == null)
            {
                throw new ArgumentException(string.Format("Unknown technology type: {0}", technologyType));
            }
            return Resources.SessionModule.ResourceManager.GetString(resourceKey);
        }

        /// <summary>
        /// Returns true as soon as a sample Id shows up a second time. Null or fewer than two rows
        /// give false. For example, samples X, Y, X give true at the third row, while X, Y give
        /// false.
        /// </summary>
        public static bool HasMoreThanOneReplicate(ICollection<CurveFitResultRow> resultRows)
        {
            if (resultRows == null || resultRows.Count < 2)
            {
                return false;
            }

            var samples = new List<Guid>();
            foreach (var resultRow in resultRows)
            {
                if (!samples.Contains(resultRow.Sample.Id))
                {
                    samples.Add(resultRow.Sample.Id);
                    continue;
                }

                return true;
            }

            return false;
        }

        #endregion Public Static Methods

        /// <summary>
        /// Sends only a Reset with no item details, so listeners must re-read the whole collection.
        /// </summary>
        protected void OnCollectionChanged(IList collection)
        {
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #region INotifyCollectionChanged Members

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion INotifyCollectionChanged Members
    }
}
