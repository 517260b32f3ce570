using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.UI.Client.Layout;

namespace Brimerel.MIP.UI.Client
{
    /// <summary>
    /// Edits the plate layout of a session in place: plates and their template, samples and their replicates in the wells,
    /// specific blanks and sample groups.
    /// </summary>
    /// <remarks>
    /// Every sample is one object however many wells hold it. A specific blank is a sample of its own, in the groups of
    /// the sample it belongs to and named after it (not the same name: the editor checks sample names for being unique).
    /// A sample whose last replicate goes leaves the layout and takes its specific blank with it. The layout always has a
    /// plate once a template is set. After a run (<see cref="IsExecutedMode"/>) what sits where is fixed: plates, template,
    /// samples and replicates can't be added, moved or removed; the samples' values, the plate names and the sample groups
    /// can still change.
    /// </remarks>
    public class LayoutManager : ILayoutManager
    {
        #region Fields

        private Session session;

        /// <summary>Whether the run of <see cref="session"/> had started when it was given (<see cref="SetSession"/>).</summary>
        private bool isExecutedMode;

        /// <summary>The layout that <see cref="wellIndex"/> was built from.</summary>
        private PlateLayout indexedLayout;

        /// <summary>The plate of each well, by well id.</summary>
        private Dictionary<Guid, Plate> wellIndex;

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="LayoutManager"/> class; it edits nothing until a session is set.</summary>
        public LayoutManager()
        {
        }

        #endregion

        #region Properties

        /// <summary>Gets the template of the plates, or null without a session.</summary>
        public PlateTemplate CurrentTemplate
        {
            get { return this.Layout != null ? this.Layout.DefaultPlateTemplate : null; }
        }

        /// <summary>
        /// Gets whether the run of the session had started when it was last given, so that no sample, replicate, plate or
        /// template can change.
        /// </summary>
        public bool IsExecutedMode
        {
            get { return this.isExecutedMode; }
        }

        /// <summary>Gets the plates in their order.</summary>
        public IEnumerable<Plate> Plates
        {
            get { return this.Layout != null ? this.Layout.Plates.OrderBy(p => p.PlateNumber).ToList() : new List<Plate>(); }
        }

        /// <summary>Gets the sample groups.</summary>
        public IEnumerable<SampleGroup> SampleGroups
        {
            get { return this.Layout != null ? this.Layout.SampleGroups.ToList() : new List<SampleGroup>(); }
        }

        /// <summary>Gets each sample placed in the layout once, specific blanks included.</summary>
        public IEnumerable<Sample> Samples
        {
            get { return this.GetPlacedSamples(); }
        }

        /// <summary>Gets the names of the samples, each once.</summary>
        public IEnumerable<string> SampleNames
        {
            get { return this.GetPlacedSamples().Select(s => s.Name).Distinct().ToList(); }
        }

        private PlateLayout Layout
        {
            get { return this.session != null ? this.session.PlateLayout : null; }
        }

        #endregion

        #region Session and state

        /// <summary>Starts editing the layout of the session; called again after the session's layout was replaced (undo, redo).</summary>
        public void EditLayout(Session session)
        {
            this.SetSession(session);
        }

        /// <summary>Returns the session.</summary>
        public Session GetSession()
        {
            return this.session;
        }

        /// <summary>Sets the session whose layout is edited.</summary>
        public void SetSession(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            this.session = session;
            this.isExecutedMode = session.IsExecutingOrExecuted;
            this.InvalidateIndex();
        }

        /// <summary>Returns a copy of the layout that later edits leave as it is, for undo and redo.</summary>
        public LayoutManagerState GetState()
        {
            return new LayoutManagerState(this.Layout != null ? LayoutGeometry.Copy(this.Layout) : null);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Sets the template of the plates. Plates keep the wells that the new template still has; samples in the others go.
        /// A change between cuvettes and plates starts again from one empty plate (or cuvette).
        /// </summary>
        public void SetTemplate(PlateTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }

            var layout = this.Layout;
            if (layout == null || this.IsExecutedMode)
            {
                return;
            }

            var old = layout.DefaultPlateTemplate;
            layout.DefaultPlateTemplate = template;
            if (old != null && LayoutGeometry.IsCuvette(old) != LayoutGeometry.IsCuvette(template))
            {
                this.RemoveReplicates(layout.GetAllWells().ToList());
                layout.Plates.Clear();
            }

            int columns;
            int rows;
            LayoutGeometry.GetSize(template, out columns, out rows);
            foreach (var plate in layout.Plates)
            {
                plate.PlateTemplate = template;
                var outside = plate.Wells.Where(w => !LayoutGeometry.Contains(columns, rows, w.WellLocationX, w.WellLocationY)).ToList();
                this.RemoveReplicates(outside);
                var kept = plate.Wells.Except(outside).GroupBy(w => w.GetCoordinate()).ToDictionary(g => g.Key, g => g.First());
                var wells = new List<Well>(columns * rows);
                for (var y = 0; y < rows; y++)
                {
                    for (var x = 0; x < columns; x++)
                    {
                        Well well;
                        wells.Add(kept.TryGetValue(new WellCoordinate(x, y), out well) ? well : LayoutGeometry.CreateWell(x, y));
                    }
                }

                plate.Wells = wells;
            }

            if (layout.Plates.Count == 0)
            {
                this.InsertPlate(string.Empty, Guid.Empty, 0);
            }

            this.InvalidateIndex();
        }

        /// <summary>Returns whether setting the template would remove samples: some lie outside its wells, or it changes between cuvettes and plates.</summary>
        public bool SetTemplateRequiresClearingSamples(PlateTemplate template)
        {
            var layout = this.Layout;
            if (template == null || layout == null)
            {
                return false;
            }

            var placed = layout.GetAllWells().Where(w => w.Replicate != null).ToList();
            if (placed.Count == 0)
            {
                return false;
            }

            var old = layout.DefaultPlateTemplate;
            if (old != null && LayoutGeometry.IsCuvette(old) != LayoutGeometry.IsCuvette(template))
            {
                return true;
            }

            int columns;
            int rows;
            LayoutGeometry.GetSize(template, out columns, out rows);
            return placed.Any(w => !LayoutGeometry.Contains(columns, rows, w.WellLocationX, w.WellLocationY));
        }

        /// <summary>
        /// Returns the templates meant for the session's instrument model (cuvettes only where a cuvette port is installed);
        /// the template of the layout stands in for the one with its id, so that the list holds the current template itself.
        /// </summary>
        public IEnumerable<PlateTemplate> GetSelectablePlateTemplates(IEnumerable<PlateTemplate> templates)
        {
            if (templates == null)
            {
                return new List<PlateTemplate>();
            }

            var instrument = this.session != null ? this.session.Instrument : null;
            var current = this.CurrentTemplate;
            return templates
                .Where(t => t != null && FitsInstrument(t, instrument))
                .Select(t => current != null && t.Id == current.Id ? current : t)
                .ToList();
        }

        /// <summary>
        /// Returns the template among <paramref name="templates"/> to select: the layout's own template where it is among
        /// them, else <paramref name="template"/> (the user's default) where it is, else the first; null for none.
        /// </summary>
        public PlateTemplate GetSelectableCurrentTemplate(PlateTemplate template, ObservableCollection<PlateTemplate> templates)
        {
            if (templates == null || templates.Count == 0)
            {
                return null;
            }

            var current = this.CurrentTemplate;
            var match = current != null ? templates.FirstOrDefault(t => t.Id == current.Id) : null;
            if (match == null && template != null)
            {
                match = templates.FirstOrDefault(t => t.Id == template.Id);
            }

            return match ?? templates.First();
        }

        #endregion

        #region Plates

        /// <summary>
        /// Returns whether a plate can be added: a template is set, the run has not started, the name (empty for a new one)
        /// and the id (empty for a new one) are free, and the position (negative for the end) is within the plates.
        /// </summary>
        public bool CanAddPlate(string name, Guid plateId, int position)
        {
            var layout = this.Layout;
            if (layout == null || layout.DefaultPlateTemplate == null || this.IsExecutedMode)
            {
                return false;
            }

            if (plateId != Guid.Empty && layout.Plates.Any(p => p.Id == plateId))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(name) && layout.Plates.Any(p => string.Equals(p.Name, name, StringComparison.Ordinal)))
            {
                return false;
            }

            return position <= layout.Plates.Count;
        }

        /// <summary>Adds an empty plate of the current template; an empty name or id gets a new one, a negative position means the end.</summary>
        public void AddPlate(string name, Guid plateId, int position)
        {
            if (!this.CanAddPlate(name, plateId, position))
            {
                throw new InvalidOperationException("The plate cannot be added.");
            }

            this.InsertPlate(name, plateId, position);
            this.InvalidateIndex();
        }

        /// <summary>
        /// Deletes a plate with its replicates; samples left without a replicate go. Hands back the wells of the other plates
        /// that changed. The last plate is replaced by an empty one.
        /// </summary>
        public bool DeletePlate(Guid plateId, out IEnumerable<WellCoordinateEx> changedWells)
        {
            changedWells = new List<WellCoordinateEx>();
            var layout = this.Layout;
            var plate = this.GetPlate(plateId);
            if (plate == null || this.IsExecutedMode)
            {
                return false;
            }

            // The samples of the plate, their specific blanks and the samples whose specific blank is on the plate.
            var touched = new HashSet<Guid>(plate.Wells.SelectMany(w => w.GetAllSamples()).Select(s => s.Id));
            touched.UnionWith(this.GetPlacedSamples().Where(s => s.SpecificBlank != null && touched.Contains(s.SpecificBlank.Id)).Select(s => s.Id));
            var emptied = this.RemoveReplicates(plate.Wells);
            layout.Plates.Remove(plate);
            this.SetPlateOrder(layout.Plates.OrderBy(p => p.PlateNumber).ToList());
            if (layout.Plates.Count == 0)
            {
                this.InsertPlate(string.Empty, Guid.Empty, 0);
            }

            this.InvalidateIndex();
            changedWells = layout.Plates
                .SelectMany(p => p.Wells
                    .Where(w => emptied.ContainsKey(w) || (w.GetFirstSample() != null && touched.Contains(w.GetFirstSample().Id)))
                    .Select(w => new WellCoordinateEx(p.Id, w.WellLocationX, w.WellLocationY)))
                .ToList();
            return true;
        }

        /// <summary>Renames a plate; false for an unknown plate, an empty name or a name another plate has.</summary>
        public bool SetPlateName(Guid plateId, string name)
        {
            var plate = this.GetPlate(plateId);
            if (plate == null || string.IsNullOrWhiteSpace(name) || this.Layout.Plates.Any(p => p.Id != plateId && string.Equals(p.Name, name, StringComparison.Ordinal)))
            {
                return false;
            }

            plate.Name = name;
            return true;
        }

        /// <summary>Returns a plate, or null.</summary>
        public Plate GetPlate(Guid plateId)
        {
            return this.Layout != null ? this.Layout.Plates.FirstOrDefault(p => p.Id == plateId) : null;
        }

        /// <summary>Returns the plate of a well, or null.</summary>
        public Plate GetPlateByWellId(Guid wellId)
        {
            var layout = this.Layout;
            if (layout == null)
            {
                return null;
            }

            Plate plate;
            if (!this.GetWellIndex().TryGetValue(wellId, out plate) || !layout.Plates.Contains(plate))
            {
                this.InvalidateIndex();
                this.GetWellIndex().TryGetValue(wellId, out plate);
            }

            return plate;
        }

        /// <summary>Returns the plate id of a well, or an empty id.</summary>
        public Guid GetPlateIdByWellId(Guid wellId)
        {
            var plate = this.GetPlateByWellId(wellId);
            return plate != null ? plate.Id : Guid.Empty;
        }

        /// <summary>Returns the wells of a plate indexed [column, row] in the size of the current template, or null for an unknown plate.</summary>
        public Well[,] GetWells(Guid plateId)
        {
            var plate = this.GetPlate(plateId);
            if (plate == null)
            {
                return null;
            }

            int columns;
            int rows;
            LayoutGeometry.GetSize(this.CurrentTemplate ?? plate.PlateTemplate, out columns, out rows);
            return plate.Wells.Where(w => LayoutGeometry.Contains(columns, rows, w.WellLocationX, w.WellLocationY)).ToArray(columns, rows);
        }

        /// <summary>Returns the well at a coordinate of a plate, or null.</summary>
        public Well GetWell(Guid plateId, WellCoordinate coordinate)
        {
            var plate = this.GetPlate(plateId);
            if (plate == null || coordinate == null)
            {
                return null;
            }

            return plate.Wells.FirstOrDefault(w => w.WellLocationX == coordinate.X && w.WellLocationY == coordinate.Y);
        }

        #endregion

        #region Samples and replicates

        /// <summary>Returns a placed sample (or specific blank) by id, or null.</summary>
        public Sample GetSample(Guid sampleId)
        {
            return this.GetPlacedSamples().FirstOrDefault(s => s.Id == sampleId);
        }

        /// <summary>Returns the well of the sample nearest the top left corner of the first plate that holds it, or null.</summary>
        public Well GetSampleTopLeft(Sample sample)
        {
            if (sample == null || this.Layout == null)
            {
                return null;
            }

            return this.Plates
                .Select(p => p.Wells
                    .Where(w => w.Replicate != null && w.Replicate.Sample != null && w.Replicate.Sample.Id == sample.Id)
                    .OrderBy(w => w.WellLocationY)
                    .ThenBy(w => w.WellLocationX)
                    .FirstOrDefault())
                .FirstOrDefault(w => w != null);
        }

        /// <summary>
        /// Places a new sample with a replicate in each well of the rectangle, and, where asked, its specific blank in the
        /// well at <paramref name="specificBlankLocation"/>; a blank under the name of a blank in the layout adds replicates to
        /// that blank. Returns null and changes nothing when a well is missing or taken.
        /// </summary>
        public Sample AddSample(Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight, IEnumerable<SampleGroup> groups, SampleType sampleType, string name, decimal concentration, decimal dilution, string unit, bool useSpecificBlank, WellCoordinate specificBlankLocation)
        {
            if (this.IsExecutedMode || topLeft == null || bottomRight == null)
            {
                return null;
            }

            var wells = this.GetEmptyWells(plateId, topLeft, bottomRight);
            if (wells == null)
            {
                return null;
            }

            Well blankWell = null;
            if (useSpecificBlank)
            {
                blankWell = this.GetWell(plateId, specificBlankLocation);
                if (blankWell == null || blankWell.Replicate != null || wells.Contains(blankWell))
                {
                    return null;
                }
            }

            // Blanks of one set of groups share one name (the pipetting names them so), and one name is one blank.
            var sample = sampleType == SampleType.Blank
                ? this.GetPlacedSamples().FirstOrDefault(s => s.SampleType == SampleType.Blank && !s.IsSpecificBlank && s.Name == name)
                : null;
            if (sample == null)
            {
                sample = new Sample
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    SampleType = sampleType,
                    Concentration = concentration,
                    Dilution = dilution,
                    Unit = unit,
                    Groups = this.ResolveGroups(groups, true),
                };
            }

            foreach (var well in wells)
            {
                Place(sample, well);
            }

            if (blankWell != null)
            {
                sample.SpecificBlank = CreateSpecificBlank(sample, Guid.NewGuid());
                Place(sample.SpecificBlank, blankWell);
            }

            return sample;
        }

        /// <summary>
        /// Places the sample with the given id in a well: a new replicate where the layout has the sample, else the sample
        /// made anew with these values (a cut sample pasted back). Returns null and changes nothing when the well is taken.
        /// </summary>
        public Sample AddSample(Guid plateId, WellCoordinate coordinate, IEnumerable<SampleGroup> groups, SampleType sampleType, string name, decimal concentration, decimal dilution, string unit, Guid sampleId)
        {
            var well = this.GetWell(plateId, coordinate);
            if (this.IsExecutedMode || well == null || well.Replicate != null)
            {
                return null;
            }

            var sample = sampleId != Guid.Empty ? this.GetSample(sampleId) : null;
            if (sample == null)
            {
                sample = new Sample
                {
                    Id = sampleId != Guid.Empty ? sampleId : Guid.NewGuid(),
                    Name = name,
                    SampleType = sampleType,
                    Concentration = concentration,
                    Dilution = dilution,
                    Unit = unit,
                    Groups = this.ResolveGroups(groups, true),
                };
            }

            Place(sample, well);
            return sample;
        }

        /// <summary>
        /// Places the specific blank <paramref name="blankId"/> of the sample <paramref name="sampleId"/> in a well: another
        /// replicate of it where the sample has that blank, else the blank made anew (a cut blank pasted back). Nothing
        /// changes where the sample is missing, is itself a specific blank, has another specific blank, or the well is taken.
        /// </summary>
        public void AddSpecificBlank(Guid sampleId, Guid plateId, WellCoordinate coordinate, Guid blankId)
        {
            var well = this.GetWell(plateId, coordinate);
            var sample = this.GetSample(sampleId);
            if (this.IsExecutedMode || well == null || well.Replicate != null || sample == null || sample.IsSpecificBlank)
            {
                return;
            }

            if (sample.SpecificBlank == null)
            {
                sample.SpecificBlank = CreateSpecificBlank(sample, blankId != Guid.Empty ? blankId : Guid.NewGuid());
            }
            else if (sample.SpecificBlank.Id != blankId)
            {
                return;
            }

            Place(sample.SpecificBlank, well);
        }

        /// <summary>Places another replicate of a sample in a well; false where the sample or the well is missing or the well is taken.</summary>
        public bool AddReplicate(Guid sampleId, Guid plateId, WellCoordinate coordinate)
        {
            var well = this.GetWell(plateId, coordinate);
            var sample = this.GetSample(sampleId);
            if (this.IsExecutedMode || well == null || well.Replicate != null || sample == null)
            {
                return false;
            }

            Place(sample, well);
            return true;
        }

        /// <summary>Places replicates of a sample in the empty wells of a rectangle; taken wells keep what they hold.</summary>
        public void AddReplicates(Guid sampleId, Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight)
        {
            var sample = this.GetSample(sampleId);
            if (this.IsExecutedMode || sample == null || topLeft == null || bottomRight == null)
            {
                return;
            }

            foreach (var well in this.GetRectangle(plateId, topLeft, bottomRight).Where(w => w != null && w.Replicate == null))
            {
                Place(sample, well);
            }
        }

        /// <summary>Empties a well (see <see cref="DeleteReplicates(List{WellCoordinateEx})"/>).</summary>
        public void DeleteReplicate(WellCoordinateEx coordinate)
        {
            if (coordinate != null)
            {
                this.DeleteReplicates(new List<WellCoordinateEx> { coordinate });
            }
        }

        /// <summary>
        /// Empties wells. A sample left without a replicate goes, and its specific blank's wells are emptied with it; a
        /// specific blank left without a replicate is no longer its sample's. Hands back every well emptied.
        /// </summary>
        public IEnumerable<WellCoordinateEx> DeleteReplicates(List<WellCoordinateEx> coordinates)
        {
            if (this.IsExecutedMode || coordinates == null)
            {
                return new List<WellCoordinateEx>();
            }

            var wells = coordinates
                .Where(c => c != null)
                .Select(c => this.GetWell(c.PlateId, c))
                .Where(w => w != null)
                .ToList();
            return ToCoordinates(this.RemoveReplicates(wells));
        }

        /// <summary>Empties the wells of a rectangle (see <see cref="DeleteReplicates(List{WellCoordinateEx})"/>).</summary>
        public IEnumerable<WellCoordinateEx> DeleteReplicates(Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight)
        {
            if (this.IsExecutedMode || topLeft == null || bottomRight == null)
            {
                return new List<WellCoordinateEx>();
            }

            var wells = this.GetRectangle(plateId, topLeft, bottomRight).Where(w => w != null).ToList();
            return ToCoordinates(this.RemoveReplicates(wells));
        }

        /// <summary>Empties every well; hands back the wells emptied.</summary>
        public IEnumerable<WellCoordinateEx> DeleteAllSamples()
        {
            if (this.IsExecutedMode || this.Layout == null)
            {
                return new List<WellCoordinateEx>();
            }

            return ToCoordinates(this.RemoveReplicates(this.Layout.GetAllWells().ToList()));
        }

        /// <summary>
        /// Takes the name, type, concentration, dilution, unit and groups of the given samples (copies, matched by id) into
        /// the layout's samples; their specific blanks follow the new name and groups. Groups the layout lacks are added to
        /// it where <paramref name="updateGroups"/> is set, else left out.
        /// </summary>
        public void UpdateSamples(IList<Sample> samples, bool updateGroups)
        {
            if (samples == null || this.Layout == null)
            {
                return;
            }

            var placed = this.GetPlacedSamples().ToDictionary(s => s.Id);
            foreach (var changed in samples.Where(s => s != null))
            {
                Sample sample;
                if (!placed.TryGetValue(changed.Id, out sample) || ReferenceEquals(sample, changed))
                {
                    continue;
                }

                sample.Name = changed.Name;
                sample.SampleType = changed.SampleType;
                sample.Concentration = changed.Concentration;
                sample.Dilution = changed.Dilution;
                sample.Unit = changed.Unit;
                sample.Groups = this.ResolveGroups(changed.Groups, updateGroups);
                if (sample.SpecificBlank != null)
                {
                    sample.SpecificBlank.Name = LayoutGeometry.GetSpecificBlankName(sample.Name);
                    sample.SpecificBlank.Groups = sample.Groups.ToList();
                }
            }
        }

        /// <summary>
        /// After a cut sample was pasted back as replicates of the sample still in the layout: the well's replicate holds
        /// the layout's own sample object, and the well is known to the index of wells.
        /// </summary>
        public void UpdateCacheAfterPaste(Sample sample, Guid wellId)
        {
            var plate = this.GetPlateByWellId(wellId);
            var well = plate != null ? plate.Wells.FirstOrDefault(w => w.Id == wellId) : null;
            if (sample == null || well == null || well.Replicate == null || well.Replicate.Sample == null || well.Replicate.Sample.Id != sample.Id)
            {
                return;
            }

            var own = this.Layout.GetAllWells()
                .Where(w => w != well && w.Replicate != null && w.Replicate.Sample != null && w.Replicate.Sample.Id == sample.Id)
                .Select(w => w.Replicate.Sample)
                .FirstOrDefault();
            if (own != null)
            {
                well.Replicate.Sample = own;
            }
        }

        #endregion

        #region Sample groups

        /// <summary>Adds a sample group; false for an empty name or a name or id the layout has.</summary>
        public bool AddSampleGroup(SampleGroup group)
        {
            var layout = this.Layout;
            if (layout == null || group == null || string.IsNullOrEmpty(group.Name)
                || layout.SampleGroups.Any(g => g.Id == group.Id || string.Equals(g.Name, group.Name, StringComparison.Ordinal)))
            {
                return false;
            }

            if (group.Id == Guid.Empty)
            {
                group.Id = Guid.NewGuid();
            }

            layout.SampleGroups.Add(group);
            return true;
        }

        /// <summary>Removes a sample group (by id); false where it is unknown, a sample belongs to it, or it is the last one.</summary>
        public bool RemoveSampleGroup(SampleGroup group)
        {
            var layout = this.Layout;
            var own = layout != null && group != null ? layout.SampleGroups.FirstOrDefault(g => g.Id == group.Id) : null;
            if (own == null || layout.SampleGroups.Count == 1 || this.GetPlacedSamples().Any(s => s.Groups.Any(g => g.Id == own.Id)))
            {
                return false;
            }

            layout.SampleGroups.Remove(own);
            return true;
        }

        #endregion

        #region Helpers

        /// <summary>Returns whether the template is meant for the instrument's model (same id or product number) and a cuvette's instrument has its cuvette port.</summary>
        private static bool FitsInstrument(PlateTemplate template, Instrument instrument)
        {
            if (instrument == null)
            {
                return true;
            }

            if (LayoutGeometry.IsCuvette(template) && !instrument.IsCuvetteInstalled())
            {
                return false;
            }

            var type = instrument.InstrumentType;
            return type == null || template.InstrumentTypes == null || template.InstrumentTypes.Count == 0
                || template.InstrumentTypes.Any(t => t != null && ((type.Id != Guid.Empty && t.Id == type.Id) || (type.ProductId != 0 && t.ProductId == type.ProductId)));
        }

        private static Sample CreateSpecificBlank(Sample sample, Guid id)
        {
            return new Sample
            {
                Id = id,
                Name = LayoutGeometry.GetSpecificBlankName(sample.Name),
                SampleType = SampleType.Blank,
                IsSpecificBlank = true,
                Unit = sample.Unit,
                Groups = sample.Groups.ToList(),
            };
        }

        private static void Place(Sample sample, Well well)
        {
            well.Replicate = new ReaderReplicate { Id = Guid.NewGuid(), Sample = sample };
        }

        /// <summary>Returns each sample in a well, and each specific blank of one, once by id.</summary>
        private List<Sample> GetPlacedSamples()
        {
            var layout = this.Layout;
            if (layout == null)
            {
                return new List<Sample>();
            }

            return layout.GetAllWells()
                .SelectMany(w => w.GetAllSamples())
                .GroupBy(s => s.Id)
                .Select(g => g.First())
                .ToList();
        }

        /// <summary>Returns the layout's groups that match the given ones by id, else by name; others are added to the layout where asked.</summary>
        private List<SampleGroup> ResolveGroups(IEnumerable<SampleGroup> groups, bool addUnknown)
        {
            var layout = this.Layout;
            var result = new List<SampleGroup>();
            foreach (var group in (groups ?? Enumerable.Empty<SampleGroup>()).Where(g => g != null))
            {
                var own = layout.SampleGroups.FirstOrDefault(g => g.Id == group.Id)
                    ?? layout.SampleGroups.FirstOrDefault(g => string.Equals(g.Name, group.Name, StringComparison.Ordinal));
                if (own == null && addUnknown && !string.IsNullOrEmpty(group.Name))
                {
                    own = new SampleGroup { Id = group.Id != Guid.Empty ? group.Id : Guid.NewGuid(), Name = group.Name };
                    layout.SampleGroups.Add(own);
                }

                if (own != null && !result.Contains(own))
                {
                    result.Add(own);
                }
            }

            return result;
        }

        /// <summary>Returns the wells of a rectangle (corners in any order), row by row; null where a coordinate has no well.</summary>
        private List<Well> GetRectangle(Guid plateId, WellCoordinate first, WellCoordinate second)
        {
            var plate = this.GetPlate(plateId);
            var wells = new List<Well>();
            if (plate == null)
            {
                return wells;
            }

            var byCoordinate = plate.Wells.GroupBy(w => w.GetCoordinate()).ToDictionary(g => g.Key, g => g.First());
            for (var y = Math.Min(first.Y, second.Y); y <= Math.Max(first.Y, second.Y); y++)
            {
                for (var x = Math.Min(first.X, second.X); x <= Math.Max(first.X, second.X); x++)
                {
                    Well well;
                    wells.Add(byCoordinate.TryGetValue(new WellCoordinate(x, y), out well) ? well : null);
                }
            }

            return wells;
        }

        /// <summary>Returns the wells of a rectangle, or null where one is missing or taken.</summary>
        private List<Well> GetEmptyWells(Guid plateId, WellCoordinate topLeft, WellCoordinate bottomRight)
        {
            var wells = this.GetRectangle(plateId, topLeft, bottomRight);
            return wells.Count > 0 && wells.All(w => w != null && w.Replicate == null) ? wells : null;
        }

        /// <summary>
        /// Empties the wells, then every well of a specific blank whose sample left the layout, and unties a specific blank
        /// left without a replicate from its sample. Returns each well emptied with its plate.
        /// </summary>
        private Dictionary<Well, Plate> RemoveReplicates(IEnumerable<Well> wells)
        {
            var layout = this.Layout;
            var emptied = new Dictionary<Well, Plate>();
            var removed = new List<Sample>();
            foreach (var well in wells.Where(w => w.Replicate != null).Distinct().ToList())
            {
                removed.Add(well.Replicate.Sample);
                well.Replicate = null;
                emptied[well] = null;
            }

            while (removed.Count > 0)
            {
                var held = new HashSet<Guid>(layout.GetAllWells().Where(w => w.Replicate != null && w.Replicate.Sample != null).Select(w => w.Replicate.Sample.Id));
                var gone = removed.Where(s => s != null && !held.Contains(s.Id)).GroupBy(s => s.Id).Select(g => g.First()).ToList();
                removed = new List<Sample>();
                foreach (var sample in gone)
                {
                    if (sample.SpecificBlank != null)
                    {
                        var blankId = sample.SpecificBlank.Id;
                        foreach (var well in layout.GetAllWells().Where(w => w.Replicate != null && w.Replicate.Sample != null && w.Replicate.Sample.Id == blankId).ToList())
                        {
                            removed.Add(well.Replicate.Sample);
                            well.Replicate = null;
                            emptied[well] = null;
                        }
                    }

                    if (sample.IsSpecificBlank)
                    {
                        foreach (var owner in layout.GetAllWells()
                            .Select(w => w.GetFirstSample())
                            .Where(s => s != null && s.SpecificBlank != null && s.SpecificBlank.Id == sample.Id)
                            .Distinct()
                            .ToList())
                        {
                            owner.SpecificBlank = null;
                        }
                    }
                }
            }

            foreach (var plate in layout.Plates)
            {
                foreach (var well in plate.Wells.Where(emptied.ContainsKey))
                {
                    emptied[well] = plate;
                }
            }

            return emptied;
        }

        private static List<WellCoordinateEx> ToCoordinates(Dictionary<Well, Plate> wells)
        {
            return wells
                .Select(w => new WellCoordinateEx(w.Value != null ? w.Value.Id : Guid.Empty, w.Key.WellLocationX, w.Key.WellLocationY))
                .ToList();
        }

        /// <summary>Inserts an empty plate of the current template at the position (negative or past the end: at the end) and numbers the plates again.</summary>
        private void InsertPlate(string name, Guid plateId, int position)
        {
            var layout = this.Layout;
            var plates = layout.Plates.OrderBy(p => p.PlateNumber).ToList();
            var plate = new Plate
            {
                Id = plateId != Guid.Empty ? plateId : Guid.NewGuid(),
                Name = !string.IsNullOrEmpty(name) ? name : LayoutGeometry.GetNewPlateName(layout.DefaultPlateTemplate, plates),
                PlateTemplate = layout.DefaultPlateTemplate,
                Wells = LayoutGeometry.CreateWells(layout.DefaultPlateTemplate),
            };
            plates.Insert(position < 0 || position > plates.Count ? plates.Count : position, plate);
            this.SetPlateOrder(plates);
        }

        /// <summary>Numbers the plates 0, 1, ... in the given order and keeps the layout's list in that order.</summary>
        private void SetPlateOrder(List<Plate> plates)
        {
            for (var i = 0; i < plates.Count; i++)
            {
                plates[i].PlateNumber = i;
            }

            this.Layout.Plates.Clear();
            this.Layout.Plates.AddRange(plates);
        }

        private Dictionary<Guid, Plate> GetWellIndex()
        {
            var layout = this.Layout;
            if (this.wellIndex == null || !ReferenceEquals(this.indexedLayout, layout))
            {
                this.wellIndex = new Dictionary<Guid, Plate>();
                foreach (var plate in layout.Plates)
                {
                    foreach (var well in plate.Wells)
                    {
                        this.wellIndex[well.Id] = plate;
                    }
                }

                this.indexedLayout = layout;
            }

            return this.wellIndex;
        }

        private void InvalidateIndex()
        {
            this.wellIndex = null;
            this.indexedLayout = null;
        }

        #endregion
    }
}
