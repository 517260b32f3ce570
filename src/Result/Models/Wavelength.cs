/*
 * An immutable value holding an excitation wavelength, an emission wavelength, or both, according
 * to its type. The constructor keeps only the parts the type calls for and sets the rest to null.
 * Equality compares both parts and the type. ToString renders whole numbers in the current culture
 * and uses "excitation/emission" for a pair.
 */
using System;
using System.Threading;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    public struct Wavelength : IEquatable<Wavelength>
    {
        private readonly double? _emission;
        private readonly double? _excitation;
        private readonly WavelengthType _wavelengthType;

        /// <summary>
        /// Both numbers are always supplied, but the type decides which ones are kept. For example,
        /// (Emission, 340, 520) stores emission 520 and no excitation, while None or an unknown
        /// type keeps neither.
        /// </summary>
        public Wavelength(WavelengthType type, int excitation, int emission)
        {
            switch (type)
            {
                case WavelengthType.Excitation:
                    _emission = null;
                    _excitation = excitation;
                    break;
                case WavelengthType.Emission:
                    _emission = emission;
                    _excitation = null;
                    break;
                case WavelengthType.Pair:
                    _emission = emission;
                    _excitation = excitation;
                    break;
                case WavelengthType.None:
                default:
                    _emission = null;
                    _excitation = null;
                    break;
            }
            _wavelengthType = type;
        }

        public bool IsEmission
        {
            get { return WavelengthType == WavelengthType.Emission; } 
        }

        public bool IsExcitation
        {
            get { return WavelengthType == WavelengthType.Excitation; }
        }

        public bool IsPair
        {
            get { return WavelengthType == WavelengthType.Pair; }
        }

        public double? Excitation
        {
            get { return _excitation; }
        }

        public double? Emission
        {
            get { return _emission; }
        }

        /// <summary>
        /// An Excitation type returns the excitation. Every other type returns the emission, or 0
        /// when there is none, so a Pair gives its emission and None gives 0.
        /// </summary>
        public double Value
        {
            get { return WavelengthType == WavelengthType.Excitation ? Excitation.Value : Emission == null ? 0.0 : Emission.Value; }
        }

        public WavelengthType WavelengthType
        {
            get { return _wavelengthType; }
        }

        public bool Equals(Wavelength other)
        {
            // The static object.Equals boxes the nullable parts, so two nulls compare equal and a
            // null never equals a number.
            return Equals(Emission, other.Emission) && Equals(Excitation, other.Excitation) &&
                   Equals(WavelengthType, other.WavelengthType);
        }

        public override bool Equals(object obj)
        {
            return obj is Wavelength && Equals((Wavelength)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the joined text of emission, excitation and type, with nulls shown as empty.
            // For example, a pair of 340/520 hashes "520-340-Pair". Equal values produce equal
            // text and therefore equal hashes.
            return string.Join("-", Emission, Excitation, WavelengthType).GetHashCode();
        }

        public override string ToString()
        {
            if (WavelengthType == WavelengthType.Emission)
            {
                return Convert.ToInt32(Emission).ToString(Thread.CurrentThread.CurrentCulture);
            }
            if (WavelengthType == WavelengthType.Excitation)
            {
                return Convert.ToInt32(Excitation).ToString(Thread.CurrentThread.CurrentCulture);
            }
            if (WavelengthType == WavelengthType.Pair)
            {
                // For example, a pair built from 340 and 520 renders as "340/520".
                return string.Format(Thread.CurrentThread.CurrentCulture, "{0}/{1}", Convert.ToInt32(Excitation), Convert.ToInt32(Emission));
            }
            return string.Empty;
        }
    }
}
