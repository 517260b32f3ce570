using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// The rules that the instrument of a session sets on its protocol.
    /// </summary>
    public interface IProtocolRules
    {
        /// <summary>Gets the session.</summary>
        Session CurrentSession { get; }

        /// <summary>Gets what the instrument offers.</summary>
        IInstrumentCapability InstrumentCapability { get; }

        /// <summary>Gets which settings can be changed.</summary>
        ICapabilityKnowledge CapabilityKnowledge { get; }

        /// <summary>Reads the rules again after the protocol or instrument changed.</summary>
        void RefreshRules();

        /// <summary>Returns the step types that can be added.</summary>
        IEnumerable<StepType> GetAvailableStepTypes();

        /// <summary>Validates a step; returns whether it is valid.</summary>
        bool ValidateStep(ProtocolStep step, List<ValidationError> errors);

        /// <summary>Validates the protocol settings; returns whether they are valid.</summary>
        bool ValidateProtocolRoot(Protocol protocol, List<ValidationError> errors);

        /// <summary>Returns the default measurement order.</summary>
        int GetDefaultMeasurementOrder();

        /// <summary>Returns the wavelength limits of a measurement step.</summary>
        void GetWaveLengthLimits(Guid stepId, out int excitationMin, out int excitationMax, out int emissionMin, out int emissionMax, out int stepMin, out int stepMax);

        /// <summary>Returns the delay and integration time limits (µs).</summary>
        void GetDelayIntegrationLimits(out int delayMin, out int delayMax, out int integrationMin, out int integrationMax);

        /// <summary>Returns whether the delay and integration time fit each other.</summary>
        bool AreDelayAndIntegrationValid(Guid stepId, int delay, int integration, List<ValidationError> errors);

        /// <summary>Returns whether an absorbance wavelength of a multi-wavelength step is valid.</summary>
        bool IsPhotometricMultiWLWavelengthValid(Guid stepId, int wavelength, List<ValidationError> errors);

        /// <summary>Returns whether a fluorescence wavelength pair is valid.</summary>
        bool AreFluorometricMultiWLWavelengthsValid(Guid stepId, int excitation, int emission, List<ValidationError> errors);

        /// <summary>Returns whether a time-resolved fluorescence wavelength pair is valid.</summary>
        bool AreTRFMultiWLWavelengthsValid(Guid stepId, int excitation, int emission, List<ValidationError> errors);

        /// <summary>Returns the sampling time limits of a step.</summary>
        void GetSamplingTimeUILimits(out TimeSpan min, out TimeSpan max, Guid stepId);

        /// <summary>Returns the step of the sampling time spinner.</summary>
        bool GetSamplingTimeSpinStepSize(out int stepSize, Guid stepId, bool spinUp);

        /// <summary>Returns the kinetic loop count limits.</summary>
        void GetKineticLoopLimits(out int min, out int max);

        /// <summary>Returns the well count limits of a well loop.</summary>
        void GetWellCountLimits(out int min, out int max);

        /// <summary>Returns the dispense volume limits of a dispenser.</summary>
        void GetDispenseVolumeLimits(uint dispenser, out uint min, out uint max);

        /// <summary>Returns the shake speeds (rpm) for a shake force.</summary>
        IList<int> GetAvailableShakeSpeedsRpm(int? force);

        /// <summary>Returns which shake forces are possible at a speed.</summary>
        void GetAvailableShakeForceSelections(int rpm, out bool low, out bool medium, out bool high);

        /// <summary>Returns the alpha measurement time limits.</summary>
        bool GetAlphaMeasurementTimeLimits(ref TimeSpan excitationMin, ref TimeSpan excitationMax, ref TimeSpan delayMin, ref TimeSpan delayMax, ref TimeSpan integrationMin, ref TimeSpan integrationMax);

        /// <summary>Returns the estimated duration of a step.</summary>
        bool GetEstimatedTotalTime(ref TimeSpan total, Guid stepId);

        /// <summary>Returns the number of iterations of a kinetic loop.</summary>
        bool GetNumberOfKineticIterations(ref int count, Guid stepId);

        /// <summary>Returns how many measurement points fit across a well for the step.</summary>
        int GetWellDiameterPointCount(Guid stepId);

        /// <summary>Returns whether the multipoint controls are shown for the step.</summary>
        bool GetMultiPointControlVisibility(Guid stepId);

        /// <summary>Returns whether the fluorospot-equivalent controls are shown for the step.</summary>
        bool GetFluoroSpotEquivalentMeasurementControlVisibility(Guid stepId);

        /// <summary>Returns whether the optics (top or bottom) can be selected.</summary>
        bool IsOpticsSelectable();

        /// <summary>Returns whether the optics (top or bottom) can be selected for the step.</summary>
        bool IsOpticsSelectable(Guid stepId);

        /// <summary>Returns whether the protocol measures with bottom optics.</summary>
        bool IsBottomOpticsMeasurementsInCurrentProtocol();

        /// <summary>Returns whether pathlength correction is allowed for the step.</summary>
        bool IsPathLengthCorrectionAllowed(Guid stepId);
    }

    /// <summary>
    /// Edits the protocol steps.
    /// </summary>
    public interface IStepManager
    {
        /// <summary>Returns a step.</summary>
        ProtocolStep GetStep(Guid stepId);

        /// <summary>Returns whether a step of the type can be a child of the parent.</summary>
        bool CanHaveAsChild(StepType type, Guid parentId);

        /// <summary>Adds a step under the parent after the sibling; returns its id.</summary>
        Guid AddStep(StepType type, string name, Guid parentId, Guid previousSiblingId);

        /// <summary>Deletes a step and its children.</summary>
        void DeleteStep(Guid stepId);

        /// <summary>Returns whether the step can move under the parent after the sibling.</summary>
        bool CanMoveStep(Guid stepId, Guid parentId, Guid previousSiblingId);

        /// <summary>Moves the step under the parent after the sibling.</summary>
        void MoveStep(Guid stepId, Guid parentId, Guid previousSiblingId);

        /// <summary>Returns whether the step can move up.</summary>
        bool CanMoveUp(Guid stepId);

        /// <summary>Returns whether the step can move down.</summary>
        bool CanMoveDown(Guid stepId);

        /// <summary>Moves the step up.</summary>
        void MoveUp(Guid stepId);

        /// <summary>Moves the step down.</summary>
        void MoveDown(Guid stepId);

        /// <summary>Copies a step.</summary>
        void Copy(Guid stepId);

        /// <summary>Cuts a step.</summary>
        void Cut(Guid stepId);

        /// <summary>Pastes the copied step under the parent after the sibling; returns its id.</summary>
        Guid PasteCopiedStep(Guid parentId, Guid previousSiblingId);

        /// <summary>Pastes the cut step under the parent after the sibling.</summary>
        void PasteCutStep(Guid parentId, Guid previousSiblingId);
    }

    /// <summary>
    /// The rules of the result steps of a session.
    /// </summary>
    public interface IResultRules
    {
        /// <summary>Gets the default colours of classification categories (ARGB).</summary>
        IList<int> ClassificationDefaultColors { get; }

        /// <summary>Returns the measurement point count and spot distance of a measurement step on a plate.</summary>
        bool GetPointCountAndDistance(Guid plateId, Guid stepId, out uint pointCount, out uint spotDistance);

        /// <summary>Returns the grid point of a measurement point.</summary>
        bool GetWellGridPoint(uint pointCount, uint spotDistance, int wellPointX, int wellPointY, out uint gridPointX, out uint gridPointY);
    }
}
