namespace Brimerel.MIP.UI.App.WpfUI.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Property change notification with a backing store keyed by property name.
    /// </summary>
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the stored value of a property, or its default.
        /// </summary>
        protected T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            return this.values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// Stores a property value and notifies when it changed; returns whether it changed.
        /// </summary>
        protected bool Set<T>(T value, [CallerMemberName] string name = null)
        {
            object old;
            if (this.values.TryGetValue(name, out old) ? Equals(old, value) : Equals(value, default(T)))
            {
                return false;
            }

            this.values[name] = value;
            this.OnPropertyChanged(name);
            return true;
        }

        /// <summary>
        /// Stores a property value and notifies, even when it is unchanged.
        /// </summary>
        protected void BrutalForceSet<T>(T value, [CallerMemberName] string name = null)
        {
            this.values[name] = value;
            this.OnPropertyChanged(name);
        }

        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the property the expression names.
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            this.OnPropertyChanged(PropertyName(property));
        }

        /// <summary>
        /// Sets a field and notifies when it changed.
        /// </summary>
        protected bool SetAndNotifyPropertyValue<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(property);
            return true;
        }

        /// <summary>
        /// The member name an expression such as <c>() => Name</c> names.
        /// </summary>
        internal static string PropertyName(LambdaExpression property)
        {
            var body = property.Body as UnaryExpression;
            var member = (body != null ? body.Operand : property.Body) as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression does not name a property.", "property");
            }

            return member.Member.Name;
        }
    }
}
