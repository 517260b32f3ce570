/*
 * Wraps a string-keyed dictionary as a DynamicObject so entries can be read and written as dynamic
 * members. Each write raises PropertyChanged with the key as property name. SetValue and GetValue
 * create small binders so that ordinary calls go through the same TrySetMember and TryGetMember
 * logic as dynamic access. Missing keys yield the default value given at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq.Expressions;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public class DynamicDictionary : DynamicObject, INotifyPropertyChanged
    {
        /// <summary>
        /// These binders only carry a member name into TrySetMember and TryGetMember, which are
        /// called directly. Their fallbacks simply return whatever error suggestion they receive.
        /// </summary>
        private class SetMemberValueBinder : SetMemberBinder
        {
            public SetMemberValueBinder(string propertyName)
                : base(propertyName, false)
            {
            }

            public override DynamicMetaObject FallbackSetMember(DynamicMetaObject target, DynamicMetaObject value, DynamicMetaObject errorSuggestion)
            {
                return errorSuggestion;
            }
        }

        private class GetMemberValueBinder : GetMemberBinder
        {
            public GetMemberValueBinder(string propertyName)
                : base(propertyName, false)
            {
            }

            public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject errorSuggestion)
            {
                return errorSuggestion;
            }
        }

        /// <summary>
        /// The chained constructor stores the default value first. The given dictionary is then
        /// kept by reference, so later SetValue calls also change the caller's dictionary.
        /// </summary>
        public DynamicDictionary(IDictionary<string, object> dictionary, object defaultValue = null)
            : this(defaultValue)
        {
            _dictionary = dictionary;
        }

        /// <summary>
        /// Key is plate column name, the corresponding value is a number, string, REaderWell,or another Object
        /// </summary>
        private IDictionary<string, object> _dictionary = new Dictionary<string, object>();

        private object _defaultValue;

        public DynamicDictionary(object defaultValue = null)
        {
            _defaultValue = defaultValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;


        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }
        public string Color{ get; set; }
        public void SetValue(string propertyName, object value)
        {
            TrySetMember(new SetMemberValueBinder(propertyName), value);
        }

        public object GetValue(string propertyName)
        {
            object result = null;
            // When TryGetMember reports failure, the default value is substituted. For example, a
            // key stored as null with default 0 returns 0.
            if (!TryGetMember(new GetMemberValueBinder(propertyName), out result))
            {
                result = _defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Returns false whenever the resulting value is null, whether the key is missing or holds
        /// null with no default set. A dynamic read of such a member therefore fails instead of
        /// yielding null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            string name = binder.Name;
            if (!_dictionary.TryGetValue(name, out result))
            {
                result = _defaultValue;
            }
            return result != null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Indexer assignment adds a new key or overwrites an existing one, so the last write
            // wins. The notification fires even when the value did not change.
            _dictionary[binder.Name] = value;
            NotifyPropertyChanged(binder.Name);
            return true;
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
