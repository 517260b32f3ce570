using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls;
using Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Interfaces;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Protocols
{
    /// <summary>
    /// The view model for the shake visualizer.
    /// </summary>
    [Serializable]
    public class ShakeVisualizerViewModel<T> : ProtocolStepControlViewModel<T>, IShakeVisualizerViewModel where T : ProtocolStep
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShakeVisualizerViewModel{T}"/> class.
        /// </summary>
        public ShakeVisualizerViewModel(ProtocolStepViewModel<T> stepViewModel)
            : base(stepViewModel)
        {
        }

        #endregion // constructors

        #region IShakeVisualizerViewModel Implemented members

        /// <summary>
        /// Gets a value indicating whether [end with shaking off].
        /// </summary>
        /// <value>
        /// <c>true</c> if [end with shaking off]; otherwise, <c>false</c>.
        /// </value>
        public bool EndWithShakingOff
        {
            get
            {
                // For any step that is not a ShakeStep, the getter reports false and the setter
                // ignores the write.
                if (Model is ShakeStep)
                {
                    return ((Model as ShakeStep).ShakeEnd == ShakeEndType.ShakingOff);
                }

                return false;
            }

            set
            {
                if (!(Model is ShakeStep))
                {
                    return;
                }

                (Model as ShakeStep).ShakeEnd = value ? ShakeEndType.ShakingOff : ShakeEndType.ShakingOn;
                OnShakeEndTypeChanged();
            }
        }

        /// <summary>
        /// Gets the off label position left.
        /// </summary>
        /// <value>
        /// The off label position left.
        /// </value>
        public double OffLabelPositionLeft
        {
            get
            {
                // These are fixed horizontal offsets used by the visualizer view; the off label
                // and marker move when shaking ends off.
                return EndWithShakingOff ? 315.595f : 251.543f;
            }
        }

        /// <summary>
        /// Gets the off marker position left.
        /// </summary>
        /// <value>
        /// The off marker position left.
        /// </value>
        public double OffMarkerPositionLeft
        {
            get
            {
                return EndWithShakingOff ? 317.203f : 251.409f;
            }
        }

        /// <summary>
        /// Called when the value of the shake end type was changed.
        /// </summary>
        public void OnShakeEndTypeChanged()
        {
            // The label and marker positions depend on EndWithShakingOff, so all three are
            // notified together.
            OnPropertyChanged(() => EndWithShakingOff);
            OnPropertyChanged(() => OffLabelPositionLeft);
            OnPropertyChanged(() => OffMarkerPositionLeft);
        }
        #endregion // IShakeVisualizerViewModel Implemented members

        #region protected overrides

        /// <summary>
        /// Called after the protocol step was set for this control view model instance.
        /// </summary>
        protected override void OnProtocolStepSet()
        {
            // The properties are refreshed once the step is attached, because the getters read the
            // new model.
            OnShakeEndTypeChanged();
        }
        #endregion // protected overrides
    }
}
