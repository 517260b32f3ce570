// Stand-in for System.Windows.Interactivity (Blend SDK): behaviors and the Interaction.Behaviors attached collection.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]

namespace System.Windows.Interactivity
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Reusable piece of behaviour attached to one element.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        #region Fields

        private readonly Type associatedType;

        private DependencyObject associatedObject;

        #endregion

        /// <summary>
        /// Creates a behavior that attaches only to elements of the type given.
        /// </summary>
        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        #region Properties

        /// <summary>
        /// Gets the element this behavior is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject
        {
            get { return this.associatedObject; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the behavior to an element.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.associatedObject)
            {
                return;
            }

            if (this.associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }

            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException("The behavior cannot be attached to a " + dependencyObject.GetType().Name + ".");
            }

            this.associatedObject = dependencyObject;
            if (dependencyObject != null)
            {
                this.OnAttached();
            }
        }

        /// <summary>
        /// Detaches the behavior from its element.
        /// </summary>
        public void Detach()
        {
            if (this.associatedObject != null)
            {
                this.OnDetaching();
                this.associatedObject = null;
            }
        }

        /// <summary>
        /// Called after the behavior is attached.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        #endregion
    }

    /// <summary>
    /// A behavior for elements of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        /// <summary>
        /// Creates the behavior.
        /// </summary>
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Gets the element this behavior is attached to, or null.
        /// </summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    /// <summary>
    /// The behaviors of one element; attaches each item to the element as it is added and detaches it as it is removed.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject owner;

        /// <summary>
        /// Creates the collection of the element given.
        /// </summary>
        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Inserts and attaches a behavior.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(this.owner);
        }

        /// <summary>
        /// Replaces a behavior, detaching the old one.
        /// </summary>
        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(this.owner);
        }

        /// <summary>
        /// Removes and detaches a behavior.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        /// <summary>
        /// Removes and detaches every behavior.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                item.Detach();
            }

            base.ClearItems();
        }
    }

    /// <summary>
    /// Holds the attached behavior collection.
    /// </summary>
    public static class Interaction
    {
        private static readonly DependencyPropertyKey BehaviorsPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "Behaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the Behaviors attached property.
        /// </summary>
        public static readonly DependencyProperty BehaviorsProperty = BehaviorsPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the behaviors of an element, creating the collection on first request.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsPropertyKey, behaviors);
            }

            return behaviors;
        }
    }
}
