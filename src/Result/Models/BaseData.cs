/*
 * Holds one cell of a result row: the calculation type it belongs to, its raw Data value, and
 * display styling as strings for background, foreground, font and icon. Equality, hashing and
 * ordering all depend on Data alone, so cells of different types with equal values compare equal.
 * Background starts as "Transparent" and Foreground as "Black".
 */
using System;
using System.Diagnostics;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.UI.SessionModule.Result.Models
{
    [DebuggerDisplay("Type = {DataType}, Value = {Data}")]
    public class BaseData : IComparable
    {
        public BaseData(CalculationDataType dataType)
        {
            DataType = dataType;
        }

        public CalculationDataType DataType { get; private set; }
        public object Data { get; set; }
        public string HeaderUnit { get; set; }

        private string _background = "Transparent";

        public string Background
        {
            get { return _background; }
            set { _background = value; }
        }
        public string FontStyle { get; set; }
        public string FontWeight { get; set; }

        private string _foreground = "Black";

        public string Foreground
        {
            get { return _foreground; }
            set { _foreground = value;}
        }
        public string Icon { get; set; }

        public bool HasIcon
        {
            get { return !string.IsNullOrEmpty(Icon); }
        }

        /// <summary>
        /// A side counts as missing when its Data is null or, for this cell, not IComparable; a
        /// non-BaseData argument also counts as missing. If both sides are missing the result is 0,
        /// if only this one is missing the result is -1, and if only the other is missing the
        /// result is 1. Missing values therefore sort first.
        /// </summary>
        public int CompareTo(object obj)
        {
            var otherBaseData = obj as BaseData;
            var myComparable = Data as IComparable;
            var otherData = otherBaseData != null ? otherBaseData.Data : null;
            if (myComparable == null && otherData == null)
            {
                return 0;
            }
            if (myComparable == null)
            {
                return -1;
            }
            if (otherData == null)
            {
                return 1;
            }
            
            var retVal = 0;
            // Comparing values of different types, such as an int with a string, makes
            // IComparable.CompareTo throw ArgumentException. In that case the text forms are
            // compared instead, so 5 against "abc" compares "5" with "abc".
            try { retVal = myComparable.CompareTo(otherData); }
            catch (ArgumentException){ retVal = myComparable.ToString().CompareTo(otherData.ToString()); }
            return retVal;
        }

        public override string ToString()
        {
            return Data == null ? string.Empty : Data.ToString();
        }

        public override bool Equals(object obj)
        {
            var otherBaseData = obj as BaseData;
            if (otherBaseData == null)
            {
                return false;
            }

            return (Data == null)
                ? otherBaseData.Data == null
                : Data.Equals(otherBaseData.Data);
        }

        public override int GetHashCode()
        {
            return Data == null ? 0 : Data.GetHashCode();
        }
    }
}
