using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Brimerel.MIP.Platform.Common
{
    /// <summary>
    /// Base class raising <see cref="INotifyPropertyChanged"/>, without a backing store of its own.
    /// </summary>
    [Serializable]
    public class NotifyBaseClassNoBackingDictionary : INotifyPropertyChanged
    {
        /// <summary>Raised when a property value changes.</summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises <see cref="PropertyChanged"/> for the named property.</summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Raises <see cref="PropertyChanged"/> for the property named by the expression.</summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            this.OnPropertyChanged(PropertyHelper.GetPropertyName(property));
        }
    }

    /// <summary>
    /// Base class raising <see cref="INotifyPropertyChanged"/> that keeps property values in a dictionary.
    /// </summary>
    [Serializable]
    public class NotifyBaseClass : NotifyBaseClassNoBackingDictionary
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>Gets the stored value of the property, or the default of T.</summary>
        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            object value;
            return this.values.TryGetValue(propertyName, out value) ? (T)value : default(T);
        }

        /// <summary>Stores the value of the property and notifies when it changed.</summary>
        protected bool Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            object old;
            if (this.values.TryGetValue(propertyName, out old) && Equals(old, value))
            {
                return false;
            }

            this.values[propertyName] = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Helpers for property names.
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>Returns the name of the property read by the expression.</summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body as MemberExpression;
            if (body == null)
            {
                var unary = property.Body as UnaryExpression;
                body = unary != null ? unary.Operand as MemberExpression : null;
            }

            if (body == null)
            {
                throw new ArgumentException("The expression does not read a property.", "property");
            }

            return body.Member.Name;
        }
    }
}
