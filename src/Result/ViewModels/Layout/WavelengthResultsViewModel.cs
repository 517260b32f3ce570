/*
 * Groups the results measured at one wavelength and rejects any result whose wavelength of the
 * given type differs. Two instances are equal when their wavelengths are equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Result.Models;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Layout
{
    public class WavelengthResultsViewModel : ViewModelBase, IEquatable<WavelengthResultsViewModel>
    {
        public WavelengthResultsViewModel(Wavelength wavelength, IEnumerable<Models.Result> results, Guid viewId)
            : base(viewId)
        {
            // A null results list throws here, before the wavelength check, which would otherwise
            // fail inside Any.
            if (results == null)
            {
                throw new ArgumentNullException(nameof(results));
            }
            // Each result is asked for its wavelength of this wavelength's type and compared with
            // object.Equals. One mismatch throws, and no properties are set. An empty results list
            // passes because Any returns false.
            if (results.Any(r => !Equals(r.GetWavelength(wavelength.WavelengthType), wavelength)))
            {
                throw new ArgumentException("Result with wrong wavelength.", nameof(results));
            }

            Wavelength = wavelength;
            Results = results.ToObservable();
        }

        public Wavelength Wavelength { get; private set; }
        public IEnumerable<Models.Result> Results { get; private set; }

        public bool Equals(WavelengthResultsViewModel other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            // Results are ignored, so equality matches GetHashCode, which hashes only Wavelength.
            return ReferenceEquals(this, other) || object.Equals(Wavelength, other.Wavelength);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            var other = obj as WavelengthResultsViewModel;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            return Wavelength.GetHashCode();
        }
    }
}
