namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Serialization;
    using Brimerel.MIP.Platform.Domain;
    using Brimerel.MIP.Reader.Domain;

    /// <summary>
    /// What the settings file in the data folder holds: the application settings and the recent sessions.
    /// </summary>
    public class SettingsFile
    {
        /// <summary>Initializes a new instance of the <see cref="SettingsFile"/> class.</summary>
        public SettingsFile()
        {
            this.RecentSessions = new List<string>();
        }

        /// <summary>Gets or sets the application settings.</summary>
        public ApplicationSettings ApplicationSettings { get; set; }

        /// <summary>Gets or sets the paths of the recent sessions, the latest first.</summary>
        public List<string> RecentSessions { get; set; }
    }

    /// <summary>
    /// The settings service: the application settings and recent sessions kept in a settings file of the data folder, and the plate templates.
    /// </summary>
    public class SettingsFacade : ISettingsFacade
    {
        #region Fields

        /// <summary>How many sessions the recent list keeps.</summary>
        public const int RecentSessionCount = 10;

        /// <summary>The name of the settings file in the data folder.</summary>
        public const string SettingsFileName = "Settings.xml";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SettingsFile));

        /// <summary>The readers the plate formats are made for: the models the instrument panel and the capability factory name.</summary>
        private static readonly short[] PlateReaders = { 357, 374, 392, 1510, 1530, 1540, 3001, 3020 };

        /// <summary>The readers with a cuvette port, as the instrument panel checks them.</summary>
        private static readonly short[] CuvetteReaders = { 1510, 1530, 1540 };

        private static readonly Func<PlateTemplate>[] Templates =
        {
            () => CreateTemplate("b3a0c1d2-0006-4a00-9000-000000000006", "6 well plate", PlateTemplateType.Plate, 3, 2, 15),
            () => CreateTemplate("b3a0c1d2-0012-4a00-9000-000000000012", "12 well plate", PlateTemplateType.Plate, 4, 3, 11),
            () => CreateTemplate("b3a0c1d2-0024-4a00-9000-000000000024", "24 well plate", PlateTemplateType.Plate, 6, 4, 9),
            () => CreateTemplate("b3a0c1d2-0048-4a00-9000-000000000048", "48 well plate", PlateTemplateType.Plate, 8, 6, 7),
            () => CreateTemplate("b3a0c1d2-0096-4a00-9000-000000000096", "96 well plate", PlateTemplateType.Plate, 12, 8, 5),
            () => CreateTemplate("b3a0c1d2-0384-4a00-9000-000000000384", "384 well plate", PlateTemplateType.Plate, 24, 16, 3),
            () => CreateTemplate("b3a0c1d2-0001-4a00-9000-000000000001", "Cuvette", PlateTemplateType.Cuvette, 1, 1, 1),
        };

        private readonly object sync = new object();
        private readonly string settingsPath;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsFacade"/> class.
        /// </summary>
        /// <param name="dataFolder">The folder of the settings file.</param>
        public SettingsFacade(string dataFolder)
        {
            this.settingsPath = Path.Combine(dataFolder, SettingsFileName);
        }

        #endregion Constructor

        #region Events

        /// <inheritdoc />
        public event EventHandler<GenericEvent<bool>> UpdateApplicationSettingsEvent;

        #endregion Events

        #region Public methods

        /// <summary>Returns the default application settings, used while there is no settings file.</summary>
        public static ApplicationSettings CreateDefaultSettings()
        {
            return new ApplicationSettings
            {
                CommentRequired = true,
                PhotometricDataNumberFormat = 4,
                FluorometricDataNumberFormat = 3,
                TrfDataNumberFormat = 0,
                LuminescenceDataNumberFormat = 0,
                AlphaScreenDataNumberFormat = 0,
                CalculatedDataNumberFormat = 3,
                CalculatedDataNumberFormatType = CalculatedDataNumberFormatType.Fixed.ToString()
            };
        }

        /// <inheritdoc />
        public Task<ApplicationSettings> GetApplicationSettings()
        {
            return Task.FromResult(this.Read().ApplicationSettings);
        }

        /// <summary>Writes the application settings to the settings file and raises <see cref="UpdateApplicationSettingsEvent"/>.</summary>
        public Task UpdateApplicationSettings(ApplicationSettings settings)
        {
            return Task.Run(() =>
            {
                lock (this.sync)
                {
                    var file = this.Read();
                    file.ApplicationSettings = settings;
                    this.Write(file);
                }

                var handler = this.UpdateApplicationSettingsEvent;
                if (handler != null)
                {
                    handler(this, new GenericEvent<bool> { Success = true, Result = true });
                }
            });
        }

        /// <inheritdoc />
        public Task<PlateTemplate> GetCurrentUserDefaultPlateTemplate(InstrumentType instrumentType)
        {
            return Task.FromResult(Templates.Select(t => t()).Single(t => t.WellCount == 96));
        }

        /// <summary>Returns the plate templates: the 6, 12, 24, 48, 96 and 384 well plates and the cuvette, read after the caller has yielded.</summary>
        public async Task<IEnumerable<PlateTemplate>> GetPlateTemplates()
        {
            await Task.Yield();
            return Templates.Select(t => t()).ToList();
        }

        /// <summary>Puts the session file first on the list of recent sessions.</summary>
        public void AddRecentSession(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            lock (this.sync)
            {
                var file = this.Read();
                file.RecentSessions.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
                file.RecentSessions.Insert(0, path);
                if (file.RecentSessions.Count > RecentSessionCount)
                {
                    file.RecentSessions.RemoveRange(RecentSessionCount, file.RecentSessions.Count - RecentSessionCount);
                }

                this.Write(file);
            }
        }

        /// <summary>Returns the paths of the recent sessions, the latest first.</summary>
        public IList<string> GetRecentSessions()
        {
            lock (this.sync)
            {
                return this.Read().RecentSessions;
            }
        }

        #endregion Public methods

        #region Private methods

        private static PlateTemplate CreateTemplate(string id, string name, PlateTemplateType type, int columns, int rows, int wellDiameterPointCount)
        {
            // The instrument panel asks before it takes a reader that the template does not list.
            var readers = (type == PlateTemplateType.Cuvette ? CuvetteReaders : PlateReaders).Select(p => new InstrumentType { ProductId = p }).ToList();
            return new PlateTemplate { Id = new Guid(id), Name = name, Type = type, WellCountX = columns, WellCountY = rows, WellDiameterPointCount = wellDiameterPointCount, InstrumentTypes = readers };
        }

        private SettingsFile Read()
        {
            SettingsFile file = null;
            lock (this.sync)
            {
                if (File.Exists(this.settingsPath))
                {
                    try
                    {
                        using (var stream = File.OpenRead(this.settingsPath))
                        {
                            file = (SettingsFile)Serializer.Deserialize(stream);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        file = null;
                    }
                    catch (IOException)
                    {
                        file = null;
                    }
                }
            }

            file = file ?? new SettingsFile();
            file.ApplicationSettings = file.ApplicationSettings ?? CreateDefaultSettings();
            return file;
        }

        private void Write(SettingsFile file)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.settingsPath));
            using (var stream = File.Create(this.settingsPath))
            {
                Serializer.Serialize(stream, file);
            }
        }

        #endregion Private methods
    }
}
