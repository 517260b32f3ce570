/*
 * Declares Prism event aggregator events for plate, plate template and sample group changes, plus
 * the payload classes they carry. Each payload pairs its data with a view Guid and exposes it
 * through private setters, so outside code cannot change it after construction. Three of the four
 * payload constructors reject a null object or an empty Guid; SampleGroupsChangedEventParameter
 * stores whatever it is given.
 */
using Microsoft.Practices.Prism.Events;
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Layout.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Events
{
    public class PlatesChangedEvent : CompositePresentationEvent<PlatesChangedEventParameter>
    {
    }

    public class PlateTemplateChangedEvent : CompositePresentationEvent<PlateTemplateChangedEventParameter>
    {
    }

    public class SampleGroupsChangedEvent : CompositePresentationEvent<SampleGroupsChangedEventParameter>
    {

    }

    /// <summary>
    /// Uses the same payload type as SampleGroupsChangedEvent, so publishers of either event build
    /// a SampleGroupsChangedEventParameter.
    /// </summary>
    public class PlateLayoutContentChanged : CompositePresentationEvent<SampleGroupsChangedEventParameter>
    {

    }

    public class PlateTemplateChangedEventParameter
    {
        /// <summary>
        /// platesChanged is optional and stays false unless the caller passes true.
        /// </summary>
        public PlateTemplateChangedEventParameter(PlateTemplate plateTemplate, Guid viewId, bool platesChanged = false)
        {
            if (plateTemplate == null)
            {
                throw new ArgumentNullException(nameof(plateTemplate));
            }
            if (viewId == Guid.Empty)
            {
                // An empty Guid is reported as ArgumentNullException here, whereas
                // ReplicateEventParameter throws ArgumentException for the same case.
                throw new ArgumentNullException(nameof(viewId));
            }

            this.PlateTemplate = plateTemplate;
            this.ViewId = viewId;
            this.PlatesChanged = platesChanged;
        }

        public PlateTemplate PlateTemplate { get; private set; }

        public Guid ViewId { get; private set; }

        public bool PlatesChanged { get; private set; }
    }

    public class PlatesChangedEventParameter
    {
        public PlatesChangedEventParameter(PlateLayout plateLayout, Guid viewId)
        {
            if (plateLayout == null)
            {
                throw new ArgumentNullException(nameof(plateLayout));
            }
            if (viewId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(viewId));
            }

            this.PlateLayout = plateLayout;
            this.ViewId = viewId;
        }

        public PlateLayout PlateLayout { get; private set; }

        public Guid ViewId { get; private set; }
    }

    /// <summary>
    /// No event in this file carries this type; it wraps a ReplicatesViewModel with a view Guid.
    /// </summary>
    public class ReplicateEventParameter
    {
        public ReplicateEventParameter(ReplicatesViewModel replicateInfo, Guid viewId)
        {
            if (replicateInfo == null)
            {
                throw new ArgumentNullException(nameof(replicateInfo));
            }
            if (viewId == Guid.Empty)
            {
                throw new ArgumentException("Guid is empty.", nameof(viewId));
            }

            this.ReplicateInformation = replicateInfo;
            this.ViewId = viewId;
        }
        public ReplicatesViewModel ReplicateInformation { get; private set; }

        public Guid ViewId { get; private set; }
    }

    public class SampleGroupsChangedEventParameter
    {
        /// <summary>
        /// No checks: a null layout or Guid.Empty is stored as given, so subscribers must allow for
        /// both.
        /// </summary>
        public SampleGroupsChangedEventParameter(Guid viewId, PlateLayout plateLayout)
        {
            this.ViewId = viewId;
            this.PlateLayout = plateLayout;
        }
        public Guid ViewId { get; private set; }
        public PlateLayout PlateLayout { get; private set; }
    }
}
