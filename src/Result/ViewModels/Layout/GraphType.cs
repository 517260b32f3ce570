/*
 * Kinds of result graph: kinetic wavelength, kinetic iteration wavelength, kinetic spectrum and
 * spectrum.
 */
namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public enum GraphType
    {
        KineticWavelength,
        KineticIterationWavelength,
        KineticSpectrum,
        Spectrum
    }
}
