/*
 * Provides shared support for curve-fit parameter view models: a delay constant, a fixed list of
 * fit types, and helpers that pair each ScaleType value with display text from the SessionModule
 * resources. LocalizedScaleType does the lookup and its fallback, and GetOtherTransformations
 * applies it to every ScaleType except LOGARITHMIC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.UI.App.WpfUI.Common;
using Brimerel.MIP.UI.SessionModule.Resources;

namespace Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps
{
    using SessionModule = Brimerel.MIP.UI.SessionModule.Resources.SessionModule;

    public abstract class CurveFitParametersModel : ViewModelBase
    {
        protected const int RecalculationDelay = 2500;
        protected static readonly List<CurveFitTypes> OnlyLogarithmicTranformationAllowedFitTypes = new List<CurveFitTypes>
        {
            CurveFitTypes.EXPONENTIAL,
            CurveFitTypes.MICHAELIS,
        };

        protected CurveFitParametersModel()
            : base(Guid.NewGuid())
        {
        }

        protected static Tuple<ScaleType, string> LocalizedScaleType(ScaleType scaleType)
        {
            // The resource key is the prefix plus the enum name, so ScaleType.LOGARITHMIC is
            // looked up under "ScaleType.LOGARITHMIC".
            var description = SessionModule.ResourceManager.GetString("ScaleType." + scaleType);
            if (string.IsNullOrEmpty(description))
            {
                // A missing or empty resource still yields visible text, so every returned pair
                // has a non-empty description.
                description = "Not localized: " + scaleType;
            }

            return new Tuple<ScaleType, string>(scaleType, description);
        }

        private static List<Tuple<ScaleType, string>> GetOtherTransformations()
        {
            // Enum.GetValues returns the values sorted by value, and that order survives the
            // removal of LOGARITHMIC.
            var otherScaleTypeTransformations = Enum.GetValues(typeof(ScaleType)).Cast<ScaleType>().ToList();
            otherScaleTypeTransformations.Remove(ScaleType.LOGARITHMIC);

            var scaleTypeDictionary = new List<Tuple<ScaleType, string>>();
            foreach (var scaleType in otherScaleTypeTransformations)
            {
                scaleTypeDictionary.Add(LocalizedScaleType(scaleType));
            }

            return scaleTypeDictionary;
        }
    }
}
