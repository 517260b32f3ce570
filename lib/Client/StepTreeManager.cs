using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// Edits one kind of steps of a protocol (protocol steps or result steps) as a tree: every step is
    /// placed by its parent and its <see cref="Step.OrderNumber"/>, which runs 0, 1, 2, ... among the
    /// siblings of its kind, as the step trees insert their nodes by it.
    /// </summary>
    /// <typeparam name="T">The kind of steps edited.</typeparam>
    public abstract class StepTreeManager<T> where T : Step
    {
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The parts a step owns, copied with it; everything else it refers to (plates, wells, samples, other steps) is shared.</summary>
        private static readonly Type[] OwnedTypes =
        {
            typeof(MeasurementFilter), typeof(FluorometricFilterPair), typeof(TRFFilterPair), typeof(PhotometricWavelength), typeof(LuminometricWavelength),
            typeof(FluorometricWavelengthPair), typeof(WellGridPoint), typeof(WellLocation), typeof(CutoffLimit), typeof(FormulaVariable), typeof(QCItem),
            typeof(CurveFitGraphSetting), typeof(EDValue),
        };

        private Guid copiedStepId;
        private Guid cutStepId;

        /// <summary>Initializes a new instance of the <see cref="StepTreeManager{T}"/> class.</summary>
        /// <param name="protocol">The protocol edited.</param>
        protected StepTreeManager(Protocol protocol)
        {
            this.Protocol = protocol;
        }

        #region Properties

        /// <summary>Gets the protocol edited.</summary>
        public Protocol Protocol { get; private set; }

        /// <summary>Gets the list of the steps edited.</summary>
        protected abstract List<T> Steps { get; }

        #endregion

        #region Tree editing

        /// <summary>Returns whether a step of the type can be a child of the parent.</summary>
        public abstract bool CanHaveAsChild(StepType type, Guid parentId);

        /// <summary>Adds a step under the parent, after the sibling or last when the sibling is empty; returns its id.</summary>
        public Guid AddStep(StepType type, string name, Guid parentId, Guid previousSiblingId)
        {
            if (!this.CanHaveAsChild(type, parentId))
            {
                throw new InvalidOperationException(string.Format("A step of type '{0}' cannot be added there.", type));
            }

            var step = this.CreateStep(type);
            step.Id = Guid.NewGuid();
            step.Type = type;
            step.Name = name;
            step.Parent = this.FindParent(parentId);
            var siblings = this.GetChildren(step.Parent);
            var index = previousSiblingId == Guid.Empty ? siblings.Count : siblings.FindIndex(s => s.Id == previousSiblingId) + 1;
            this.Insert(step, siblings, index);
            return step.Id;
        }

        /// <summary>Deletes a step with its children (protocol steps take their result steps with them).</summary>
        public void DeleteStep(Guid stepId)
        {
            var step = this.Find(stepId);
            if (step == null)
            {
                return;
            }

            var removed = new List<Step>();
            this.Protocol.GetChildren(step, removed, true, true, true);
            this.Protocol.ProtocolSteps.RemoveAll(s => removed.Contains(s));
            this.Protocol.ResultSteps.RemoveAll(s => removed.Contains(s));
            this.Renumber(this.GetChildren(step.Parent));
        }

        /// <summary>Returns whether the step can move under the parent after the sibling (first when the sibling is empty).</summary>
        public bool CanMoveStep(Guid stepId, Guid parentId, Guid previousSiblingId)
        {
            var step = this.Find(stepId);
            if (step == null || previousSiblingId == stepId || !this.CanHaveAsChild(step.Type, parentId))
            {
                return false;
            }

            // A step cannot go under itself or its own descendants.
            for (var parent = this.FindParent(parentId); parent != null; parent = parent.Parent)
            {
                if (parent == step)
                {
                    return false;
                }
            }

            var parentStep = this.FindParent(parentId);
            return previousSiblingId == Guid.Empty || this.GetChildren(parentStep).Any(s => s.Id == previousSiblingId);
        }

        /// <summary>Moves the step under the parent after the sibling (first when the sibling is empty).</summary>
        public void MoveStep(Guid stepId, Guid parentId, Guid previousSiblingId)
        {
            if (!this.CanMoveStep(stepId, parentId, previousSiblingId))
            {
                throw new InvalidOperationException("The step cannot be moved there.");
            }

            var step = this.Find(stepId);
            var oldSiblings = this.GetChildren(step.Parent);
            oldSiblings.Remove(step);
            this.Renumber(oldSiblings);
            step.Parent = this.FindParent(parentId);
            var siblings = this.GetChildren(step.Parent).Where(s => s != step).ToList();
            this.Insert(step, siblings, previousSiblingId == Guid.Empty ? 0 : siblings.FindIndex(s => s.Id == previousSiblingId) + 1);
        }

        /// <summary>Returns whether the step has a sibling before it.</summary>
        public bool CanMoveUp(Guid stepId)
        {
            var step = this.Find(stepId);
            return step != null && this.GetChildren(step.Parent).IndexOf(step) > 0;
        }

        /// <summary>Returns whether the step has a sibling after it.</summary>
        public bool CanMoveDown(Guid stepId)
        {
            var step = this.Find(stepId);
            if (step == null)
            {
                return false;
            }

            var siblings = this.GetChildren(step.Parent);
            return siblings.IndexOf(step) < siblings.Count - 1;
        }

        /// <summary>Swaps the step with the sibling before it.</summary>
        public void MoveUp(Guid stepId)
        {
            this.Swap(stepId, -1);
        }

        /// <summary>Swaps the step with the sibling after it.</summary>
        public void MoveDown(Guid stepId)
        {
            this.Swap(stepId, 1);
        }

        /// <summary>Remembers a step to paste a copy of.</summary>
        public void Copy(Guid stepId)
        {
            this.copiedStepId = stepId;
            this.cutStepId = Guid.Empty;
        }

        /// <summary>Remembers a step to move by pasting.</summary>
        public void Cut(Guid stepId)
        {
            this.cutStepId = stepId;
            this.copiedStepId = Guid.Empty;
        }

        /// <summary>Pastes a copy of the copied step and its children, with new ids, under the parent after the sibling (first when empty); returns its id, or an empty id when it cannot go there.</summary>
        public Guid PasteCopiedStep(Guid parentId, Guid previousSiblingId)
        {
            var original = this.Find(this.copiedStepId);
            if (original == null || !this.CanHaveAsChild(original.Type, parentId))
            {
                return Guid.Empty;
            }

            var copy = this.CopyTree(original, this.FindParent(parentId));
            var siblings = this.GetChildren(copy.Parent).Where(s => s != copy).ToList();
            var index = previousSiblingId == Guid.Empty ? 0 : siblings.FindIndex(s => s.Id == previousSiblingId) + 1;
            this.Insert(copy, siblings, index);
            return copy.Id;
        }

        /// <summary>Moves the cut step under the parent after the sibling (first when empty), when it can go there.</summary>
        public void PasteCutStep(Guid parentId, Guid previousSiblingId)
        {
            if (this.CanMoveStep(this.cutStepId, parentId, previousSiblingId))
            {
                this.MoveStep(this.cutStepId, parentId, previousSiblingId);
                this.cutStepId = Guid.Empty;
            }
        }

        #endregion

        #region Helpers

        /// <summary>Returns a new step of the type with its defaults.</summary>
        protected abstract T CreateStep(StepType type);

        /// <summary>Returns the step of this kind with the id, or null.</summary>
        protected T Find(Guid stepId)
        {
            return this.Steps.FirstOrDefault(s => s.Id == stepId);
        }

        /// <summary>Returns the step (of any kind) that a parent id names, or null for the top of the tree.</summary>
        protected Step FindParent(Guid parentId)
        {
            return this.Protocol.Steps.FirstOrDefault(s => s.Id == parentId);
        }

        /// <summary>Returns the steps of this kind under a parent (null: the top), in order.</summary>
        protected List<T> GetChildren(Step parent)
        {
            return this.Steps.Where(s => s.Parent == parent).OrderBy(s => s.OrderNumber).ToList();
        }

        private void Insert(T step, List<T> siblings, int index)
        {
            siblings.Insert(Math.Max(0, Math.Min(index, siblings.Count)), step);
            if (!this.Steps.Contains(step))
            {
                this.Steps.Add(step);
            }

            this.Renumber(siblings);
        }

        private void Renumber(List<T> siblings)
        {
            for (var i = 0; i < siblings.Count; i++)
            {
                siblings[i].OrderNumber = i;
            }
        }

        private void Swap(Guid stepId, int direction)
        {
            var step = this.Find(stepId);
            if (step == null)
            {
                return;
            }

            var siblings = this.GetChildren(step.Parent);
            var index = siblings.IndexOf(step);
            var other = index + direction;
            if (other < 0 || other >= siblings.Count)
            {
                return;
            }

            siblings[index] = siblings[other];
            siblings[other] = step;
            this.Renumber(siblings);
        }

        /// <summary>Copies a step and its children of this kind under a new parent, adding the children to the protocol.</summary>
        private T CopyTree(T original, Step parent)
        {
            var copy = (T)Clone(original);
            copy.Parent = parent;
            foreach (var child in this.GetChildren(original))
            {
                this.Steps.Add(this.CopyTree(child, copy));
            }

            return copy;
        }

        /// <summary>Copies an object with a new id, copying the parts it owns and sharing what it refers to.</summary>
        private static object Clone(object original)
        {
            var copy = CloneMethod.Invoke(original, null);
            var entity = copy as Entity;
            if (entity != null)
            {
                entity.Id = Guid.NewGuid();
            }

            foreach (var property in copy.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(copy, null);
                var list = value as IList;
                if (list != null && !value.GetType().IsArray && !(value is string))
                {
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(IsOwned(item) ? Clone(item) : item);
                    }

                    property.SetValue(copy, newList, null);
                }
                else if (IsOwned(value))
                {
                    property.SetValue(copy, Clone(value), null);
                }
            }

            return copy;
        }

        private static bool IsOwned(object value)
        {
            return value != null && OwnedTypes.Any(t => t.IsInstanceOfType(value));
        }

        #endregion
    }
}
