/*
 * Immutable pair of emission and excitation wavelengths with value equality and a matching hash,
 * so it can serve as a dictionary or set key.
 */
namespace Brimerel.MIP.UI.SessionModule.ViewModels.Results
{
    public class WavelengthPair : System.IEquatable<WavelengthPair>
    {
        public WavelengthPair(int emissionWavelength, int excitationWavelength)
        {
            EmissionWavelength = emissionWavelength;
            ExcitationWavelength = excitationWavelength;
        }

        public int EmissionWavelength { get; private set; }

        public int ExcitationWavelength { get; private set; }

        /// <summary>
        /// Null compares unequal; otherwise both wavelengths must match.
        /// </summary>
        public bool Equals(WavelengthPair other)
        {
            return other != null && EmissionWavelength == other.EmissionWavelength && ExcitationWavelength == other.ExcitationWavelength;

        }

        public override bool Equals(object obj)
        {
            var y = obj as WavelengthPair;
            if (y == null)
            {
                return false;
            }

            return Equals(y);
        }

        /// <summary>
        /// Combines both wavelengths with seed 23 and multiplier 31, unchecked so that overflow
        /// wraps. For example, (1, 2) gives (23*31+1)*31+2 = 22136.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 23;
                hash = (hash * 31) + EmissionWavelength.GetHashCode();
                hash = (hash * 31) + ExcitationWavelength.GetHashCode();
                return hash;
            }
        }
    }
}
