namespace Brimerel.MIP.UI.SessionModule.Tests
{
    using System;
    using System.Collections.Generic;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;
    using Brimerel.MIP.Reader.ResultDataStructures;
    using Brimerel.MIP.UI.SessionModule.Result.ViewModels.Steps;
    using Xunit;

    /// <summary>
    /// The standard curve settings the step view binds: the fit type choices and the use of a saved curve.
    /// </summary>
    public class StandardCurveSettingsTests
    {
        [Fact]
        public void FitTypeChoicesAndSavedCurveUseChangeTheStep()
        {
            // As StandardCurveStepViewModel builds its parameters, then hands them the compatible saved curves.
            var step = new StandardCurveStep { Type = StepType.ResultStandardCurve, ExcitationWavelength = 450 };
            var recalculations = 0;
            var parameters = new StandardCurveParametersModel(step, new WavelengthInfo { Wavelengths = new List<int> { 450 }, SingleWavelengthType = WavelengthType.Excitation }, d => recalculations++);
            var curve = new Curve { Id = Guid.NewGuid(), Name = "Saved" };
            Assert.False(parameters.CanReuseSavedCurveFit);
            parameters.ResetSavedCurves(new[] { curve });

            parameters.IsLinearRegressionChecked = true;
            Assert.Equal(CurveFitTypes.Linear, step.FitType);
            Assert.False(parameters.IsFourParameterLogisticChecked);
            parameters.IsFourParameterLogisticChecked = true;
            Assert.Equal(CurveFitTypes.FourPLogistic, step.FitType);
            Assert.True(parameters.CanReuseSavedCurveFit);
            Assert.True(parameters.AreParamsEnabled);

            parameters.UseSavedCurveFit = true;

            Assert.True(step.UseSavedCurve);
            Assert.Same(curve, step.SavedCurve);
            Assert.False(parameters.AreParamsEnabled);
            Assert.Equal(3, recalculations);

            // With the option on before any curve was saved, the first curve picked once curves arrive is fitted against.
            var later = new StandardCurveParametersModel(new StandardCurveStep { Type = StepType.ResultStandardCurve, ExcitationWavelength = 450 }, new WavelengthInfo { Wavelengths = new List<int> { 450 }, SingleWavelengthType = WavelengthType.Excitation }, d => recalculations++);
            later.UseSavedCurveFit = true;
            later.ResetSavedCurves(new[] { curve });
            later.SelectedCurve = curve;
            Assert.Equal(4, recalculations);
        }
    }
}
