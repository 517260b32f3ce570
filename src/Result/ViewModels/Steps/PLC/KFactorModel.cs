/*
 * Wraps a KFactor so it can be shown and compared in lists. Its text joins name, description and
 * value, and two wrappers count as equal when their factors share the same Id.
 */
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps.PLC
{
    /// <summary>
    /// Maps a <see cref="KFactor"/>.
    /// </summary>
    public class KFactorModel
    {
        #region Constructors

        public KFactorModel(KFactor kFactor)
        {
            KFactor = kFactor;
        }

        #endregion Constructors

        #region Properties

        public KFactor KFactor { get; private set; }

        #endregion Properties

        #region Object Overrides

        public override string ToString()
        {
            return string.Format("{0} - {1} - {2}", KFactor.Name, KFactor.Description, KFactor.Value);
        }

        public override bool Equals(object obj)
        {
            var other = obj as KFactorModel;
            return other != null && KFactor.Id == other.KFactor.Id;
        }

        public override int GetHashCode()
        {
            // Hashes the same Id that Equals compares, so equal wrappers always produce equal hash
            // codes.
            return KFactor.Id.GetHashCode();
        }

        #endregion Object Overrides
    }
}
