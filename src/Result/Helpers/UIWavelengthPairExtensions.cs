/*
 * Compares two UIWavelengthPair lists index by index. It returns true only when both lists have
 * the same count and each pair at the same position has equal excitation and emission wavelengths.
 * Order matters, so the same pairs in a different order compare unequal.
 */
using System.Collections.Generic;
using Brimerel.MIP.UI.SessionModule.Result.ViewModels;

namespace Brimerel.MIP.UI.SessionModule.Result.Helpers
{
    public static class UIWavelengthPairExtensions
    {
        public static bool AreEqual(this List<UIWavelengthPair> list1, List<UIWavelengthPair> list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                UIWavelengthPair pair1 = list1[i];
                UIWavelengthPair pair2 = list2[i];

                if (pair1.ExcitationWavelength != pair2.ExcitationWavelength || pair1.EmissionWavelength != pair2.EmissionWavelength)
                {
                    return false;
                }
            }

            return true;
        } 
    }
}
