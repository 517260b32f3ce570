/*
 * Shows the protocol's optional monitoring temperature in the UI as a double in Celsius plus an
 * on/off flag. The model stores it as a nullable int scaled by ten. When the flag is switched off,
 * the last stored value is cached so switching it back on restores it; with no cached value, the
 * instrument default is used. OnProtocolRulesSet pulls the default, min and max from the
 * instrument capability. Every edit raises the related property notifications and OnModelChanged.
 */
using System.Linq.Expressions;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;

namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class MonitoringTemperatureViewModel : ProtocolControlViewModel
    {
        /// <summary>
        /// Default in Celsius taken from the instrument limits; it stays 0 until UpdateMinAndMax
        /// finds limits.
        /// </summary>
        private double _defaultTemperatureCelsius;
        /// <summary>
        /// Last non-null model value in scaled units, kept while the model value is null so it can
        /// be restored.
        /// </summary>
        private int? _cachedTemperature;

        public MonitoringTemperatureViewModel(ProtocolRootViewModel rootViewModel)
            : base(rootViewModel)
        {
            // Maps the view model property to the model property of the same name, so validation
            // errors land on this control.
            ValidationManager.PropertyMapper.AddPropertyMapping("MonitoringTemperature", "MonitoringTemperature");
        }

        public bool IsMonitoringTemperatureSet
        {
            get
            {
                return ModelOrDummy.MonitoringTemperature != null;
            }

            set
            {
                // Captures the current value before it may be cleared; if the model is already
                // null, the older cached value is kept.
                _cachedTemperature = ModelOrDummy.MonitoringTemperature ?? _cachedTemperature;
                // Setting true on a value that is already set writes back the same number, because
                // the cache was just refreshed from it.
                ModelOrDummy.MonitoringTemperature = value ? (int?)CachedOrDefaultCentiCelsius : null;
                OnMonitoringTemperatureChanged();
            }
        }

        public double MonitoringTemperature
        {
            get
            {
                // When unset, the value that would apply if switched on is shown, so the UI always
                // has a number to display.
                var centiCelsius = ModelOrDummy.MonitoringTemperature != null
                    ? ModelOrDummy.MonitoringTemperature.Value
                    : CachedOrDefaultCentiCelsius;

                return ConvertFromCentiCelsius(centiCelsius);
            }

            set
            {
                // Example: 37.56 becomes 375. Writing a value also switches the flag on, since the
                // model value becomes non-null.
                ModelOrDummy.MonitoringTemperature = ConvertFromCelsius(value);
                OnMonitoringTemperatureChanged();
            }
        }

        public double MonitoringTemperatureMin
        {
            get
            {
                return Get<double>();
            }

            set
            {
                Set(value);
            }
        }

        public double MonitoringTemperatureMax
        {
            get
            {
                return Get<double>();
            }

            set
            {
                Set(value);
            }
        }

        public bool IsMonitoringTemperatureAdjustable
        {
            get
            {
                var protocolRules = EntityViewModel.ProtocolRules;
                // Without protocol rules the temperature is treated as adjustable.
                if (protocolRules == null)
                {
                    return true;
                }

                return protocolRules.InstrumentCapability.IsMonitoringTemperatureAdjustable();
            }
        }

        private int CachedOrDefaultCentiCelsius
        {
            get
            {
                // Example: no cached value and a default of 37.0 gives 370.
                return !_cachedTemperature.HasValue ? ConvertFromCelsius(_defaultTemperatureCelsius) : _cachedTemperature.Value;
            }
        }

        public void OnProtocolRulesSet()
        {
            OnPropertyChanged(() => IsMonitoringTemperatureAdjustable);
            UpdateMinAndMax();
        }

        private void UpdateMinAndMax()
        {
            var insturmentCapability = EntityViewModel.ProtocolRules != null
                ? EntityViewModel.ProtocolRules.InstrumentCapability
                : null;

            if (insturmentCapability == null)
            {
                return;
            }

            int @default, min, max;
            // If the capability reports no limits, the default, min and max keep their previous
            // values.
            var found = insturmentCapability.GetMonitoringTemperatureCentiCelsiusLimits(out @default, out min, out max);
            if (!found)
            {
                return;
            }

            _defaultTemperatureCelsius = ConvertFromCentiCelsius(@default);
            MonitoringTemperatureMin = ConvertFromCentiCelsius(min);
            MonitoringTemperatureMax = ConvertFromCentiCelsius(max);
            // The displayed fallback may depend on the new default, so the UI is told to reread
            // it.
            OnPropertyChanged(() => MonitoringTemperature);
        }

        private void OnMonitoringTemperatureChanged()
        {
            if (ModelOrDummy.MonitoringTemperature != null)
            {
                _cachedTemperature = ModelOrDummy.MonitoringTemperature.Value;
            }

            OnPropertyChanged(() => MonitoringTemperature);
            OnPropertyChanged(() => IsMonitoringTemperatureSet);
            OnModelChanged();
        }

        /// <summary>
        /// Divides by ten. Example: 375 gives 37.5.
        /// </summary>
        private double ConvertFromCentiCelsius(int centiCelsius)
        {
            return centiCelsius / 10.0;
        }

        private int ConvertFromCelsius(double celsius)
        {
            // The cast truncates toward zero. Example: 37.56 gives 375, and -0.55 gives -5.
            return (int)(10.0 * celsius);
        }
    }
}
