/*
 * Wraps the current protocol rules to answer which shake options may be chosen, and still answers
 * when no rules are set. With null rules both selectability flags are false, the speed list is
 * empty, and the force query enables all three forces and keeps the current force. Update swaps in
 * new rules, so an owner can keep one instance while the rules change.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;


namespace Brimerel.MIP.UI.SessionModule.Protocol.ViewModels.Controls
{
    public class ShakeSpeedHelper
    {
        private IProtocolRules _rules;

        public ShakeSpeedHelper(IProtocolRules rules)
        {
            _rules = rules;
        }

        public bool IsShakeSpeedPresetSelectable
        {
            get { return _rules != null && _rules.CapabilityKnowledge.AreShakeSpeedPresetsAvailable; }
        }

        public bool AreShakeRpmAndForceSelectable
        {
            get { return _rules != null && _rules.CapabilityKnowledge.IsShakeFrequencySelectable; }
        }

        public IList<int> GetShakingSpeedAvailability(ShakingForce? force)
        {
            return _rules == null ? new List<int>() : _rules.GetAvailableShakeSpeedsRpm((int?)force);
        }

        public void Update(IProtocolRules rules)
        {
            _rules = rules;
        }

        /// <summary>
        /// The out flags come from the rules for the given rpm. The result is the current force if
        /// it is still enabled, or if no force is enabled at all. Otherwise it is the last enabled
        /// entry of d, which is filled Low, Medium, High. For example, a request for Low with only
        /// Medium and High enabled returns High.
        /// </summary>
        public ShakingForce GetShakingForceAvailability(int rpm, ShakingForce force, out bool low, out bool med, out bool high)
        {
            low = true;
            med = true;
            high = true;

            if (_rules == null)
            {
                return force;
            }

            _rules.GetAvailableShakeForceSelections(rpm, out low, out med, out high);

            var d = new Dictionary<ShakingForce, bool>
            {
                {ShakingForce.Low, low},
                {ShakingForce.Medium, med},
                {ShakingForce.High, high}
            };

            // The force must be one of the three keys above, or the indexer throws.
            var currentForceEnabled = d[force];
            var hasForcesEnabled = d.Any(x => x.Value);

            if (currentForceEnabled || !hasForcesEnabled)
            {
                return force;
            }

            return d.Last(x => x.Value).Key;
        }
    }
}
