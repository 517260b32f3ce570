/*
 * Shake speed settings for a protocol step: a preset speed, or an rpm value with a shaking force,
 * each gated by its own selectable flag. Per-level flags say which forces are enabled, rpm choices
 * come as an observable list, and the owner signals plate template updates.
 */
using Brimerel.MIP.Reader.Domain;
using System.Collections.ObjectModel;

namespace Brimerel.MIP.UI.SessionModule.ViewModels.Interfaces.Protocols
{
    using System.Collections.ObjectModel;
    using Brimerel.MIP.Reader.Domain;

    public interface IShakeSpeedViewModel
    {
        bool IsShakeSpeedPresetSelectable { get; }

        bool AreShakeRpmAndForceSelectable { get; }

        ShakeSpeed ShakeSpeedPreset { get; set; }

        ShakingForce ShakeForce { get; set; }
        bool IsShakingForceLowEnabled { get; }
        bool IsShakingForceMediumEnabled { get; }
        bool IsShakingForceHighEnabled { get; }

        /// <summary>
        /// Gets or sets the shake speed rpm.
        /// </summary>
        int ShakeSpeedRpm { get; set; }

        /// <summary>
        /// Gets the available shake speeds Rpm.
        /// </summary>
        ObservableCollection<int> AvailableShakeSpeedsRpm { get; }

        void OnPlateTemplateUpdated();
    }
}
