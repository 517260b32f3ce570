using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The protocol of a session: its protocol steps, its result steps and the run settings.
    /// </summary>
    [Serializable]
    public class Protocol : Entity
    {
        /// <summary>Initializes a new instance of the <see cref="Protocol"/> class.</summary>
        public Protocol()
        {
            this.ProtocolSteps = new List<ProtocolStep>();
            this.ResultSteps = new List<ResultStep>();
        }

        /// <summary>Gets or sets the protocol steps.</summary>
        public List<ProtocolStep> ProtocolSteps { get; set; }

        /// <summary>Gets or sets the result steps.</summary>
        public List<ResultStep> ResultSteps { get; set; }

        /// <summary>Gets all steps, protocol steps first.</summary>
        [XmlIgnore]
        public IEnumerable<Step> Steps
        {
            get { return this.ProtocolSteps.Cast<Step>().Concat(this.ResultSteps); }
        }

        /// <summary>Gets or sets whether the gas atmosphere is checked before the run.</summary>
        public bool CheckGasAtmosphere { get; set; }

        /// <summary>Gets or sets the measurement order.</summary>
        public int? MeasurementOrder { get; set; }

        /// <summary>Gets or sets the monitoring temperature (tenths of a degree Celsius, as the protocol settings write it); null when not monitored.</summary>
        public int? MonitoringTemperature { get; set; }

        /// <summary>Gets or sets whether a settle delay is used.</summary>
        public bool UseSettleDelay { get; set; }

        /// <summary>Gets or sets the interval between wells.</summary>
        [XmlIgnore]
        public TimeSpan? WellInterval { get; set; }

        /// <summary>Gets or sets <see cref="WellInterval"/> as written in the file.</summary>
        [XmlElement("WellInterval")]
        public string WellIntervalText
        {
            get { return this.WellInterval.HasValue ? XmlConvert.ToString(this.WellInterval.Value) : null; }
            set { this.WellInterval = string.IsNullOrEmpty(value) ? (TimeSpan?)null : XmlConvert.ToTimeSpan(value); }
        }

        /// <summary>Returns the protocol step with the given id, or null.</summary>
        public ProtocolStep GetProtocolStep(Guid id)
        {
            return this.ProtocolSteps.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Collects the children of a step into <paramref name="children"/>.
        /// </summary>
        /// <param name="parent">The step whose children are collected.</param>
        /// <param name="children">The list that receives the steps.</param>
        /// <param name="includeParent">Whether the parent itself is added first.</param>
        /// <param name="recursive">Whether all descendants are collected, not only direct children.</param>
        /// <param name="includeResultSteps">Whether result steps are collected too.</param>
        public void GetChildren(Step parent, List<Step> children, bool includeParent, bool recursive, bool includeResultSteps)
        {
            if (includeParent)
            {
                children.Add(parent);
            }

            var steps = includeResultSteps ? this.Steps : this.ProtocolSteps;
            foreach (var child in steps.Where(s => s.Parent == parent).OrderBy(s => s.OrderNumber).ToList())
            {
                if (recursive)
                {
                    this.GetChildren(child, children, true, true, includeResultSteps);
                }
                else
                {
                    children.Add(child);
                }
            }
        }
    }
}
