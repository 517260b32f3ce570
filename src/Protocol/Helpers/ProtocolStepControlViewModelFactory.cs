/*
 * Lazily creates and caches the control view models of one protocol step, with one instance per
 * supported interface type of `_interfaceToGenericTypeMap`. A caller asks by interface or by
 * concrete class. `GetInterfaceType` turns that request into a map key, and `AddViewModel` builds
 * the instance from that key on the first request. Later requests return the cached instance.
 * Every created view model has its `ModelChanged` relayed to the step view model until `Dispose`
 * detaches the handlers and disposes the disposable ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols;
using Brimerel.MIP.UI.SessionModule.ViewModels.Protocols.Controls;

namespace Brimerel.MIP.UI.SessionModule.Protocol.Helpers
{
    public class ProtocolStepControlViewModelFactory<T> where T : ProtocolStep
    {
        private readonly ProtocolStepViewModel<T> _stepViewModel;
        /// <summary>
        /// Cache of created control view models keyed by the interface type from the map, so each
        /// control exists at most once per factory.
        /// </summary>
        private readonly Dictionary<Type, IProtocolControlViewModel> _controlViewModels = new Dictionary<Type, IProtocolControlViewModel>();
        /// <summary>
        /// Keys are the request types; values are what gets instantiated. Open generic values such
        /// as `LagTimeViewModel&lt;&gt;` are closed over `T` on creation, while self-mapped
        /// concrete classes are created as they are.
        /// </summary>
        private readonly Dictionary<Type, Type> _interfaceToGenericTypeMap = new Dictionary<Type, Type>
        {
            { typeof(ILagTimeViewModel), typeof(LagTimeViewModel<>) },
            { typeof(SessionModule.ViewModels.Interfaces.Protocols.IStepDurationViewModel), typeof(StepDurationViewModel<>) },
            { typeof(IDynamicRangeViewModel), typeof(DynamicRangeViewModel<>) },
            { typeof(IMeasurementTimeViewModel), typeof(MeasurementTimeViewModel<>) },
            { typeof(IPathLengthCorrectionViewModel), typeof(PathLengthCorrectionViewModel<>) },
            { typeof(SessionModule.ViewModels.Interfaces.Protocols.IWavelengthScanningViewModel), typeof(WavelengthScanningViewModel<>) },
            { typeof(IPhotometricMultiWavelengthSelectionViewModel), typeof(PhotometricMultiWavelengthSelectionViewModel<>) },
            { typeof(IFluorometricMultiWavelengthSelectionViewModel), typeof(FluorometricMultiWavelengthSelectionViewModel<>) },
            { typeof(ITrfMultiWavelengthSelectionViewModel), typeof(TrfMultiWavelengthSelectionViewModel<>) },
            { typeof(ILuminometricMultiFilterSelectionViewModel), typeof(LuminometricMultiFilterSelectionViewModel<>) },
            { typeof(ITrfMultiFilterSelectionViewModel), typeof(TrfMultiFilterSelectionViewModel<>) },
            { typeof(IAlphaMultiFilterSelectionViewModel), typeof(AlphaMultiFilterSelectionViewModel<>) },
            { typeof(IMeasurementModeViewModel), typeof(MeasurementModeViewModel<>) },
            { typeof(IShakeVisualizerViewModel), typeof(ShakeVisualizerViewModel<>) },
            { typeof(IMeasurementIntervalViewModel), typeof(MeasurementIntervalViewModel<>) },

            { typeof(LuminoDynamicRangeViewModel), typeof(LuminoDynamicRangeViewModel) },
            { typeof(FluorometricWavelengthScanningViewModel), typeof(FluorometricWavelengthScanningViewModel) },
            { typeof(TrfWavelengthScanningViewModel), typeof(TrfWavelengthScanningViewModel) },
            { typeof(ShakeStepShakeSpeedViewModel), typeof(ShakeStepShakeSpeedViewModel) },
            { typeof(KineticLoopShakeSpeedViewModel), typeof(KineticLoopShakeSpeedViewModel) },
            { typeof(IFluorometricFilterSelectionViewModel), typeof(FluorometricFilterSelectionViewModel<>) }
        };

        public ProtocolStepControlViewModelFactory(ProtocolStepViewModel<T> stepViewModel)
        {
            _stepViewModel = stepViewModel;
        }

        /// <summary>
        /// Reports only whether the control was already created, without creating it; an
        /// unsupported `TControl` still throws from `GetInterfaceType`.
        /// </summary>
        public bool HasControlViewModel<TControl>() where TControl : IProtocolControlViewModel
        {
            var interfaceType = GetInterfaceType<TControl>();
            return _controlViewModels.ContainsKey(interfaceType);
        }

        /// <summary>
        /// First call creates, initializes and caches the view model; later calls for the same key
        /// return that same instance.
        /// </summary>
        public TControl GetControlViewModel<TControl>() where TControl : IProtocolControlViewModel
        {
            var interfaceType = GetInterfaceType<TControl>();
            if (!_controlViewModels.ContainsKey(interfaceType))
            {
                AddViewModel(interfaceType);
            }

            return (TControl)_controlViewModels[interfaceType];
        }

        /// <summary>
        /// Detaches the relay handler and disposes each cached view model that implements
        /// `IDisposable`; the cache itself is left filled.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _controlViewModels)
            {
                item.Value.ModelChanged -= ViewModel_ModelChanged;
                if (item.Value is IDisposable)
                {
                    ((IDisposable)item.Value).Dispose();
                }
            }
        }

        private Type GetInterfaceType<TControl>() where TControl : IProtocolControlViewModel
        {
            var type = typeof(TControl);
            // An interface is returned unchecked, so an interface missing from the map only fails
            // later, in `AddViewModel`.
            if (type.IsInterface)
            {
                return type;
            }

            // Check if the type is a viewmodel that was passed directly.
            var interfaceType = _interfaceToGenericTypeMap.FirstOrDefault(x => x.Value == type);
            // `FirstOrDefault` on a dictionary yields a pair of two nulls when nothing matches, so
            // comparing with the default pair detects a miss. Only self-mapped concrete classes
            // match here, since open generic values never equal a closed type.
            if (!interfaceType.Equals(default(KeyValuePair<Type, Type>)))
            {
                return interfaceType.Key;
            }

            // Fallback - check if the type implements a valid interface
            foreach (var key in _interfaceToGenericTypeMap.Keys)
            {
                // Example: a request for a closed class like `LagTimeViewModel<T>` misses the
                // exact value match and resolves here to a key interface it implements, such as
                // `ILagTimeViewModel`.
                if (key.IsAssignableFrom(type))
                {
                    return key;
                }
            }

            throw new Exception("Protocol view model of type '" + type + "' is not supported");
        }

        private void AddViewModel(Type interfaceType)
        {
            Type concreteType;
            if (!_interfaceToGenericTypeMap.TryGetValue(interfaceType, out concreteType))
            {
                throw new Exception("Protocol view model of type '" + interfaceType + "' is not supported");
            }

            // Closes open generic view models over the step type, e.g.
            // `MeasurementTimeViewModel<>` becomes `MeasurementTimeViewModel<T>`.
            if (concreteType.IsGenericType)
            {
                concreteType = concreteType.MakeGenericType(new[] { typeof(T) });
            }

            // Needs a public constructor on the concrete type that accepts the step view model;
            // `Initialize` runs before the handler is attached, so changes raised during setup are
            // not relayed.
            var viewMode = (IProtocolControlViewModel)Activator.CreateInstance(concreteType, _stepViewModel);
            viewMode.Initialize();
            viewMode.ModelChanged += ViewModel_ModelChanged;
            _controlViewModels.Add(interfaceType, viewMode);
        }

        /// <summary>
        /// Relays every control change to the owning step view model, so it learns of edits made
        /// through any of its controls.
        /// </summary>
        private void ViewModel_ModelChanged(object sender, EventArgs e)
        {
            _stepViewModel.OnModelChanged();
        }
    }
}
