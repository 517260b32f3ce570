/*
 * Base view model for controls that edit one part of a protocol step of type T through a step view
 * model. The constructor subscribes to the step view model's ModelSet and ProtocolRulesSet events
 * and routes them to the OnProtocolStepSet and OnProtocolRulesSet hooks. Initialize calls the same
 * hooks once for a model or rules that already exist, and Dispose removes the subscriptions.
 * Derived classes read and write step properties by name through reflection on T. The
 * Corresponding variants use the calling member's name, so a wrapper property must have the same
 * name as the step property it wraps.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public abstract class ProtocolStepControlViewModel<T> : EntityControlViewModel<ProtocolStepViewModel<T>, T>, IProtocolControlViewModel
        where T : ProtocolStep
    {
        public ProtocolStepControlViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
            // These handler delegates hold a reference to this instance until Dispose removes
            // them.
            EntityViewModel.ModelSet += EntityViewModel_ModelSet;
            EntityViewModel.ProtocolRulesSet += EntityViewModel_ProtocolRulesSet;
        }

        protected IProtocolRules ProtocolRules
        {
            get { return EntityViewModel.ProtocolRules; }
        }

        public override void Initialize()
        {
            
            // A model or rules set before the constructor subscribed raised no event here, so
            // Initialize replays the hooks for whatever exists now; a null model or null rules
            // skips its hook.
            if (Model != null)
            {
                OnProtocolStepSet();
            }

            if (ProtocolRules != null)
            {
                OnProtocolRulesSet();
            }
            
            base.Initialize();
        }

        protected virtual void OnProtocolRulesSet()
        {
            NotifyErrorsChanged();
        }

        protected abstract void OnProtocolStepSet();
        
        /// <summary>
        /// CallerMemberName passes the calling property's name. For example, the getter of a
        /// wrapper property named Delay reads T.Delay and casts the value to K.
        /// </summary>
        protected K GetCorrespondingMeasurementStepProperty<K>([CallerMemberName] string caller = null)
        {
            return GetMeasurementStepProperty<K>(caller);
        }

        protected K GetMeasurementStepProperty<K>(string propertyName)
        {
            var pi = GetPropertyInfo(propertyName);
            var value = pi.GetValue(ModelOrDummy);
            // A null value, or one that is not a K, yields default(K) instead of an invalid cast
            // exception.
            var result = value is K ? (K)value : default(K);
            return result;
        }

        protected void SetCorrespondingMeasurementStepProperty(object value, [CallerMemberName] string caller = null)
        {
            SetMeasurementStepProperty(caller, value);
        }

        protected void SetMeasurementStepProperty(string propertyName, object value)
        {
            var pi = GetPropertyInfo(propertyName);
            pi.SetValue(ModelOrDummy, value);
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                EntityViewModel.ModelSet -= EntityViewModel_ModelSet;
                EntityViewModel.ProtocolRulesSet -= EntityViewModel_ProtocolRulesSet;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// VerifyPropertyInfo throws first when the property is missing or cannot be read, so the
        /// PropertyInfo returned here is never null.
        /// </summary>
        private PropertyInfo GetPropertyInfo(string propertyName)
        {
            VerifyPropertyInfo(propertyName);
            var t = typeof(T);
            var pi = t.GetProperty(propertyName);
            return pi;
        }

        private void VerifyPropertyInfo(string propertyName)
        {
            var t = typeof(T);
            var pi = t.GetProperty(propertyName);
            var canRead = pi != null && pi.CanRead;
            if (!canRead)
                throw new Exception("Property '" + propertyName + "' doesn't exist for measurement type '" + t.ToString() + "'");
        }
        
        private void EntityViewModel_ModelSet(object sender, EventArgs e)
        {
            OnProtocolStepSet();
        }

        private void EntityViewModel_ProtocolRulesSet(object sender, EventArgs e)
        {
            OnProtocolRulesSet();
        }

    }
}
