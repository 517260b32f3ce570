using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Platform.Domain
{
    /// <summary>
    /// A well coordinate on a given plate.
    /// </summary>
    [Serializable]
    public class WellCoordinateEx : WellCoordinate
    {
        /// <summary>Initializes a new instance of the <see cref="WellCoordinateEx"/> class.</summary>
        public WellCoordinateEx()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="WellCoordinateEx"/> class.</summary>
        public WellCoordinateEx(Guid plateId, int x, int y)
            : base(x, y)
        {
            this.PlateId = plateId;
        }

        /// <summary>Gets or sets the plate.</summary>
        public Guid PlateId { get; set; }
    }

    /// <summary>
    /// A saved state of the plate layout, for undo and redo.
    /// </summary>
    public class LayoutManagerState
    {
        /// <summary>Initializes a new instance of the <see cref="LayoutManagerState"/> class.</summary>
        public LayoutManagerState(PlateLayout layout)
        {
            this.Layout = layout;
        }

        /// <summary>Gets the saved copy of the layout.</summary>
        public PlateLayout Layout { get; private set; }
    }

    /// <summary>
    /// Edits the plate layout of a session.
    /// </summary>
    public interface ILayoutManager
    {
        /// <summary>Gets the template of the plates.</summary>
        PlateTemplate CurrentTemplate { get; }

        /// <summary>Gets whether the session was run, so that the layout cannot change.</summary>
        bool IsExecutedMode { get; }

        /// <summary>Gets the plates.</summary>
        IEnumerable<Plate> Plates { get; }

        /// <summary>Gets the sample groups.</summary>
        IEnumerable<SampleGroup> SampleGroups { get; }

        /// <summary>Gets the samples.</summary>
        IEnumerable<Sample> Samples { get; }

        /// <summary>Gets the names of the samples.</summary>
        IEnumerable<string> SampleNames { get; }

        /// <summary>Starts editing the layout of the session.</summary>
        void EditLayout(Session session);

        /// <summary>Returns the session.</summary>
        Session GetSession();

        /// <summary>Sets the session.</summary>
        void SetSession(Session session);

        /// <summary>Returns a copy of the current state.</summary>
        LayoutManagerState GetState();

        /// <summary>Sets the template of the plates.</summary>
        void SetTemplate(PlateTemplate template);

        /// <summary>Returns whether setting the template removes the samples.</summary>
        bool SetTemplateRequiresClearingSamples(PlateTemplate template);

        /// <summary>Returns the templates that fit the instrument.</summary>
        IEnumerable<PlateTemplate> GetSelectablePlateTemplates(IEnumerable<PlateTemplate> templates);

        /// <summary>Returns the template among <paramref name="templates"/> to select, starting from <paramref name="template"/>.</summary>
        PlateTemplate GetSelectableCurrentTemplate(PlateTemplate template, ObservableCollection<PlateTemplate> templates);

        /// <summary>Returns whether a plate can be added.</summary>
        bool CanAddPlate(string name, Guid plateId, int position);

        /// <summary>Adds a plate.</summary>
        void AddPlate(string name, Guid plateId, int position);

        /// <summary>Deletes a plate; returns the wells that were emptied.</summary>
        bool DeletePlate(Guid plateId, out IEnumerable<WellCoordinateEx> changedWells);

        /// <summary>Renames a plate.</summary>
        bool SetPlateName(Guid plateId, string name);

        /// <summary>Returns a plate.</summary>
        Plate GetPlate(Guid plateId);

        /// <summary>Returns the plate of a well.</summary>
        Plate GetPlateByWellId(Guid wellId);

        /// <summary>Returns the plate id of a well.</summary>
        Guid GetPlateIdByWellId(Guid wellId);

        /// <summary>Returns the wells of a plate by column and row.</summary>
        Well[,] GetWells(Guid plateId);

        /// <summary>Returns the well at a coordinate of a plate.</summary>
        Well GetWell(Guid plateId, WellCoordinate coordinate);

        /// <summary>Returns a sample.</summary>
        Sample GetSample(Guid sampleId);

        /// <summary>Returns the top-left well of a sample.</summary>
        Well GetSampleTopLeft(Sample sample);

        /// <summary>Places a sample in a rectangle of wells, optionally with its specific blank.</summary>
        Sample AddSample(Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight, IEnumerable<SampleGroup> groups, SampleType sampleType, string name, decimal concentration, decimal dilution, string unit, bool useSpecificBlank, WellCoordinate specificBlankLocation);

        /// <summary>Places a known sample (by id) in a well.</summary>
        Sample AddSample(Guid plateId, WellCoordinate coordinate, IEnumerable<SampleGroup> groups, SampleType sampleType, string name, decimal concentration, decimal dilution, string unit, Guid sampleId);

        /// <summary>Places the specific blank <paramref name="blankId"/> of the sample <paramref name="sampleId"/>.</summary>
        void AddSpecificBlank(Guid sampleId, Guid plateId, WellCoordinate coordinate, Guid blankId);

        /// <summary>Places another replicate of a sample in a well.</summary>
        bool AddReplicate(Guid sampleId, Guid plateId, WellCoordinate coordinate);

        /// <summary>Places replicates of a sample in a rectangle of wells.</summary>
        void AddReplicates(Guid sampleId, Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight);

        /// <summary>Empties a well.</summary>
        void DeleteReplicate(WellCoordinateEx coordinate);

        /// <summary>Empties wells; returns the wells emptied.</summary>
        IEnumerable<WellCoordinateEx> DeleteReplicates(List<WellCoordinateEx> coordinates);

        /// <summary>Empties a rectangle of wells; returns the wells emptied.</summary>
        IEnumerable<WellCoordinateEx> DeleteReplicates(Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight);

        /// <summary>Empties all wells; returns the wells emptied.</summary>
        IEnumerable<WellCoordinateEx> DeleteAllSamples();

        /// <summary>Changes samples.</summary>
        void UpdateSamples(IList<Sample> samples, bool updateGroups);

        /// <summary>Updates the cache of a sample pasted into a well.</summary>
        void UpdateCacheAfterPaste(Sample sample, Guid wellId);

        /// <summary>Adds a sample group.</summary>
        bool AddSampleGroup(SampleGroup group);

        /// <summary>Removes a sample group.</summary>
        bool RemoveSampleGroup(SampleGroup group);
    }

    /// <summary>
    /// What the instrument of a session offers, as the protocol editors ask it.
    /// </summary>
    public interface IInstrumentCapability : IInsturmentCapability
    {
        /// <summary>Returns the filters of a container of a module.</summary>
        IList<Filter> GetFilters(InstrumentModuleType module, FilterContainerType container);

        /// <summary>Returns the filter pairs of a module.</summary>
        IEnumerable<FilterPair> GetFilterPairs(InstrumentModuleType module);

        /// <summary>Returns the dispenser numbers.</summary>
        IEnumerable<int> GetDispensers();

        /// <summary>Returns the tip positions of a dispenser.</summary>
        IEnumerable<DispenserTipPosition> GetAvailableDispenserPositions(int dispenser);

        /// <summary>Returns the labels of the tip positions.</summary>
        bool GetDispenserPositionLabels(out string f1Name, out string l1Name, out string l2Name);

        /// <summary>Returns the range and default of the oxygen target.</summary>
        bool GetO2GasAtmosphereRangeAndDefault(out double defaultValue, out double min, out double max);

        /// <summary>Returns the range and default of the carbon dioxide target.</summary>
        bool GetCO2GasAtmosphereRangeAndDefault(out double defaultValue, out double min, out double max);

        /// <summary>Returns the range and default of the monitoring temperature (1/10 °C, as the temperature popup and the protocol settings read it).</summary>
        bool GetMonitoringTemperatureCentiCelsiusLimits(out int defaultValue, out int min, out int max);

        /// <summary>Returns whether the monitoring temperature can be set.</summary>
        bool IsMonitoringTemperatureAdjustable();
    }

    /// <summary>
    /// Which protocol settings the instrument of a session lets the user change.
    /// </summary>
    public interface ICapabilityKnowledge
    {
        /// <summary>Gets whether shake speed presets are offered.</summary>
        bool AreShakeSpeedPresetsAvailable { get; }

        /// <summary>Gets whether the dynamic range can be set.</summary>
        bool IsDynamicRangeAdjustable { get; }

        /// <summary>Gets whether the execution order can be set.</summary>
        bool IsExecutionOrderAdjustable { get; }

        /// <summary>Gets whether filters come in pairs.</summary>
        bool IsFilterPairs { get; }

        /// <summary>Gets whether the gas atmosphere check can be selected.</summary>
        bool IsGasAtmosphereCheckSelectable { get; }

        /// <summary>Gets whether the lag time can be set.</summary>
        bool IsLagTimeAdjustable { get; }

        /// <summary>Gets whether the measurement group size can be selected.</summary>
        bool IsMeasurementGroupSizeSelectable { get; }

        /// <summary>Gets whether the measurement interval can be set.</summary>
        bool IsMeasurementIntervalAdjustable { get; }

        /// <summary>Returns whether pathlength correction can be selected for the step.</summary>
        bool IsPathLengthCorrectionSelectable(ProtocolStep step);

        /// <summary>Gets whether the sampling time can be set.</summary>
        bool IsSamplingTimeAdjustable { get; }

        /// <summary>Gets whether the settle delay can be selected.</summary>
        bool IsSettleDelaySelectable { get; }

        /// <summary>Gets whether the end of shaking can be changed.</summary>
        bool IsShakeEndTimeModifyVisible { get; }

        /// <summary>Gets whether the shake frequency can be selected.</summary>
        bool IsShakeFrequencySelectable { get; }

        /// <summary>Gets whether the smaller aperture can be selected.</summary>
        bool IsSmallerApertureSelectable { get; }

        /// <summary>Gets whether the well interval can be set.</summary>
        bool IsWellIntervalAdjustable { get; }

        /// <summary>Gets the precision measurement modes offered.</summary>
        PrecisionMeasurementModeType PrecisionMeasurementModeType { get; }

        /// <summary>Gets the default well interval (ms).</summary>
        int WellIntervalMsDefault { get; }

        /// <summary>Gets the shortest well interval (ms).</summary>
        int WellIntervalMsMin { get; }

        /// <summary>Gets the longest well interval (ms).</summary>
        int WellIntervalMsMax { get; }

        /// <summary>Gets the step of the well interval (ms).</summary>
        int WellIntervalMsStep { get; }
    }
}
