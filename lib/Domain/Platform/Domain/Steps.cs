using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// Base of every identified object of the domain model.
    /// </summary>
    [Serializable]
    public abstract class Entity
    {
        /// <summary>Gets or sets the identifier.</summary>
        public Guid Id { get; set; }
    }

    /// <summary>
    /// A step of a protocol: a protocol (instrument) step or a result (calculation) step.
    /// </summary>
    [Serializable]
    public abstract class Step : Entity
    {
        private Step parent;

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the position among the siblings.</summary>
        public int OrderNumber { get; set; }

        /// <summary>Gets or sets the step type.</summary>
        public StepType Type { get; set; }

        /// <summary>Gets or sets the identifier of the parent step (kept in the file for <see cref="Parent"/>).</summary>
        public Guid? ParentId { get; set; }

        /// <summary>Gets or sets the parent step; null for a root step.</summary>
        [XmlIgnore]
        public Step Parent
        {
            get
            {
                return this.parent;
            }
            set
            {
                this.parent = value;
                this.ParentId = value != null ? value.Id : (Guid?)null;
            }
        }

        /// <summary>Gets the result fields that this step produces: its value, and the statistics or concentration of the steps that compute them.</summary>
        [XmlIgnore]
        public List<ResultField> ResultFields
        {
            get
            {
                var fields = new List<ResultField> { ResultField.NoField };
                if (this.Type == StepType.ResultStatistics)
                {
                    fields.AddRange(new[] { ResultField.Average, ResultField.SD, ResultField.CV });
                }
                else if (this.Type == StepType.ResultStandardCurve || this.Type == StepType.ResultDoseResponse)
                {
                    fields.Add(ResultField.Concentration);
                }

                return fields;
            }
        }

        /// <summary>Returns whether this is a protocol step.</summary>
        public bool IsProtocolStep()
        {
            return this is ProtocolStep;
        }

        /// <summary>Returns whether this is a result step.</summary>
        public bool IsResultStep()
        {
            return this is ResultStep;
        }

        /// <summary>Returns the topmost ancestor (this step when it has no parent).</summary>
        public Step GetRootStep()
        {
            var step = this;
            while (step.Parent != null)
            {
                step = step.Parent;
            }

            return step;
        }

        /// <summary>Returns the nearest ancestor of the given type, optionally this step itself.</summary>
        public Step GetAncestor(StepType type, bool includeSelf)
        {
            for (var step = includeSelf ? this : this.Parent; step != null; step = step.Parent)
            {
                if (step.Type == type)
                {
                    return step;
                }
            }

            return null;
        }

        /// <summary>Returns this step or the nearest ancestor that is a measurement step.</summary>
        public Step GetMeasurementStepTypeAncestor()
        {
            for (var step = this; step != null; step = step.Parent)
            {
                if (step.Type.IsMeasurementStepType())
                {
                    return step;
                }
            }

            return null;
        }

        /// <summary>Returns the measurement technology of this step or of its measurement ancestor.</summary>
        public MeasurementSuperTechnologyType GetTechnologyType()
        {
            var step = this.GetMeasurementStepTypeAncestor();
            return step != null ? step.Type.GetTechnologyType() : MeasurementSuperTechnologyType.None;
        }

        /// <summary>Resolves references to other objects after the session was read from a file.</summary>
        protected internal virtual void OnDeserialized(Session session)
        {
            this.parent = this.ParentId.HasValue ? session.Protocol.Steps.FirstOrDefault(s => s.Id == this.ParentId.Value) : null;
        }
    }

    /// <summary>
    /// A step that the instrument executes.
    /// </summary>
    [Serializable]
    public class ProtocolStep : Step
    {
        /// <summary>Gets or sets the time the step lasts at least, or null when it takes only as long as it needs.</summary>
        [XmlIgnore]
        public TimeSpan? Duration { get; set; }

        /// <summary>Gets or sets <see cref="Duration"/> as written in the file.</summary>
        [XmlElement("Duration")]
        public string DurationText { get { return XmlTime.Write(this.Duration); } set { this.Duration = XmlTime.Read(value); } }

        /// <summary>Returns whether this is a measurement step.</summary>
        public bool IsMeasurementStep()
        {
            return this.Type.IsMeasurementStepType();
        }

        /// <summary>Returns whether a kinetic loop encloses this step.</summary>
        public bool IsInsideKineticLoop()
        {
            return this.Parent != null && this.Parent.GetAncestor(StepType.KineticLoop, true) != null;
        }

        /// <summary>Returns the nearest ancestor of type T.</summary>
        public T GetNearestAncestor<T>() where T : Step
        {
            for (var step = this.Parent; step != null; step = step.Parent)
            {
                var found = step as T;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Extension methods of protocol steps.
    /// </summary>
    public static class ProtocolStepExtensionMethods
    {
        /// <summary>Returns whether the step produces measured data, so that results can hang under it.</summary>
        public static bool CanHaveResults(this ProtocolStep step)
        {
            return step.IsMeasurementStep() || step.Type == StepType.DispenseMeasurement;
        }
    }

    /// <summary>
    /// A step that calculates results from measured data or from other results.
    /// </summary>
    [Serializable]
    public class ResultStep : Step
    {
    }
}
