/*
 * Wraps a reader wavelength pair for display and comparison, treating 0 as no wavelength; ToString
 * joins excitation and emission with a slash only when both are set.
 */
using Brimerel.MIP.Reader.ResultDataStructures;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels
{
	public class UIWavelengthPair
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UIWavelengthPair" /> class.
		/// </summary>
		/// <param name="pair">A pair of wavelengths.</param>
		public UIWavelengthPair(WavelengthPair pair)
		{
			EmissionWavelength = pair.Em;
			ExcitationWavelength = pair.Ex;
		}

		public int EmissionWavelength { get; private set; }

		public int ExcitationWavelength { get; private set; }

		public override string ToString()
		{
			var stringExcitation = (ExcitationWavelength != 0) ? ExcitationWavelength.ToString() : string.Empty;
			var stringEmission = (EmissionWavelength != 0) ? EmissionWavelength.ToString() : string.Empty;
			// For example, excitation 485 with emission 0 gives "485", and 485 with 520 gives
			// "485/520".
			var slash = (string.IsNullOrEmpty(stringEmission) || string.IsNullOrEmpty(stringExcitation)) ? string.Empty : "/";
			return stringExcitation + slash + stringEmission;
		}

		public bool IsEqual(int? excitationWavelength, int? emissionWavelength = null)
		{
			// A null argument counts as 0, so IsEqual(485) matches only a pair whose emission
			// wavelength is 0.
			return (excitationWavelength ?? 0) == ExcitationWavelength && (emissionWavelength ?? 0) == EmissionWavelength;
		}
	}
}
