/*
 * Checks a sample name for any of four reserved characters and reports the first one found.
 */
using System;
using Brimerel.MIP.Platform.Domain;

namespace Brimerel.MIP.UI.SessionModule.Layout.Utilities {
    public class SampleNameValidator {
        private static readonly char[] IllegalSampleNameCharacters = new[] { '[', ']', '@', '*' };

        public bool ValidateSampleNameCharacters(string name, out char invalidCharacter) {
            invalidCharacter = '\0';

            // Null or empty names pass and leave invalidCharacter as '\0'.
            if (string.IsNullOrEmpty(name)) {
                return true;
            }

            // IndexOfAny gives the earliest illegal character, so "S*1[" reports '*'.
            int indexOf = name.IndexOfAny(IllegalSampleNameCharacters);
            if (indexOf != -1) {
                invalidCharacter = name[indexOf];
                return false;
            }
            return true;
        }
    }
}
