// STAND-IN for the engine's profile store (the native layer is not in this repository). It keeps
// the user's profiles, as JSON, and the settings (the active profile, whether the haptic experience
// is on) in INPUT_DEVICE_DATA_DIR (default ~/.local/share/TELNENO/InputDevice), and the templates
// in templates.json beside it. Profiles are told apart by their "id"; adding, updating or deleting
// one calls the profiles-changed callback, changing a setting the settings-changed one; as the
// engine does, each callback comes afterwards, in order, off the caller's thread.
using System.Text.Json;
using System.Text.Json.Nodes;
using telneno.InputDeviceSettings;

namespace telneno
{
    public sealed class InputDeviceProfilesListBindings
    {
        private static readonly object g_oLock = new object();
        /// <summary>Texts come back as they were given: only quotes and control characters are escaped.</summary>
        private static readonly JsonSerializerOptions g_oWriteOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private Action m_fSettingsChanged;
        private Action m_fProfilesChanged;
        private Task m_oCallbacks = Task.CompletedTask;
        private List<JsonObject> m_cProfiles = new List<JsonObject>();

        private static string Folder
        {
            get
            {
                string sFolder = Environment.GetEnvironmentVariable("INPUT_DEVICE_DATA_DIR");
                return string.IsNullOrEmpty(sFolder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELNENO", "InputDevice") : sFolder;
            }
        }

        private static string ProfilesFile => Path.Combine(Folder, "profiles.json");
        private static string SettingsFile => Path.Combine(Folder, "settings.json");

        public void Initialize(Action fSettingsChanged, Action fProfilesChanged)
        {
            m_fSettingsChanged = fSettingsChanged;
            m_fProfilesChanged = fProfilesChanged;
            RefreshProfiles();
        }

        public void RefreshProfiles()
        {
            lock (g_oLock)
            {
                m_cProfiles = File.Exists(ProfilesFile) ? List(JsonNode.Parse(File.ReadAllText(ProfilesFile))) : new List<JsonObject>();
            }
        }

        public string GetProfiles()
        {
            lock (g_oLock)
            {
                return Wrap(m_cProfiles);
            }
        }

        public string GetProfile(string sProfileId)
        {
            lock (g_oLock)
            {
                return Find(m_cProfiles, sProfileId)?.ToJsonString(g_oWriteOptions);
            }
        }

        /// <summary>Refused when the text is not a profile with an id, or the id is taken.</summary>
        public bool Add(string sProfile)
        {
            return Change(sProfile, (cProfiles, oProfile) =>
            {
                if (Find(cProfiles, Id(oProfile)) != null) return false;
                cProfiles.Add(oProfile);
                return true;
            });
        }

        /// <summary>Refused when no profile has its id.</summary>
        public bool Update(string sProfile)
        {
            return Change(sProfile, (cProfiles, oProfile) =>
            {
                int nIndex = cProfiles.IndexOf(Find(cProfiles, Id(oProfile)));
                if (nIndex < 0) return false;
                cProfiles[nIndex] = oProfile;
                return true;
            });
        }

        public bool Delete(string sProfileId)
        {
            bool bDeleted;
            lock (g_oLock)
            {
                bDeleted = m_cProfiles.Remove(Find(m_cProfiles, sProfileId));
                if (bDeleted) Save();
            }
            if (bDeleted) Notify(m_fProfilesChanged);
            return bDeleted;
        }

        public void SetActive(string sProfileId)
        {
            InputDeviceSettingsManaged oSettings = ReadSettings();
            oSettings.m_sActiveProfileId = sProfileId;
            WriteSettings(oSettings);
        }

        public void SetEnableExperience(bool bEnable)
        {
            InputDeviceSettingsManaged oSettings = ReadSettings();
            oSettings.m_bSetEnableExperience = bEnable;
            WriteSettings(oSettings);
        }

        public void GetSettings(out InputDeviceSettingsManaged oSettings)
        {
            oSettings = ReadSettings();
        }

        public string GetTemplates()
        {
            return Wrap(Templates());
        }

        public string GetTemplate(string sTemplateId)
        {
            return Find(Templates(), sTemplateId)?.ToJsonString(g_oWriteOptions);
        }

        private static List<JsonObject> Templates()
        {
            return List(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "templates.json"))));
        }

        private bool Change(string sProfile, Func<List<JsonObject>, JsonObject, bool> fChange)
        {
            JsonObject oProfile;
            try
            {
                oProfile = JsonNode.Parse(sProfile) as JsonObject;
            }
            catch (JsonException)
            {
                return false;
            }
            if (oProfile == null || string.IsNullOrEmpty(Id(oProfile))) return false;

            bool bChanged;
            lock (g_oLock)
            {
                bChanged = fChange(m_cProfiles, oProfile);
                if (bChanged) Save();
            }
            if (bChanged) Notify(m_fProfilesChanged);
            return bChanged;
        }

        private void Save()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(ProfilesFile, Wrap(m_cProfiles));
        }

        private static InputDeviceSettingsManaged ReadSettings()
        {
            lock (g_oLock)
            {
                if (!File.Exists(SettingsFile)) return new InputDeviceSettingsManaged { m_bSetEnableExperience = true };
                JsonNode oSettings = JsonNode.Parse(File.ReadAllText(SettingsFile));
                return new InputDeviceSettingsManaged
                {
                    m_sActiveProfileId = (string)oSettings["activeProfileId"],
                    m_bSetEnableExperience = (bool)oSettings["enableExperience"],
                };
            }
        }

        private void WriteSettings(InputDeviceSettingsManaged oSettings)
        {
            lock (g_oLock)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(SettingsFile, new JsonObject { ["activeProfileId"] = oSettings.m_sActiveProfileId, ["enableExperience"] = oSettings.m_bSetEnableExperience }.ToJsonString());
            }
            Notify(m_fSettingsChanged);
        }

        private void Notify(Action fCallback)
        {
            lock (g_oLock)
            {
                m_oCallbacks = m_oCallbacks.ContinueWith(o => fCallback?.Invoke());
            }
        }

        /// <summary>The "profiles" array of a {"profiles": [...]} document.</summary>
        private static List<JsonObject> List(JsonNode oDocument)
        {
            return ((JsonArray)Property(oDocument as JsonObject, "profiles") ?? new JsonArray()).OfType<JsonObject>().Select(o => (JsonObject)o.DeepClone()).ToList();
        }

        private static string Wrap(List<JsonObject> cProfiles)
        {
            return new JsonObject { ["profiles"] = new JsonArray(cProfiles.Select(o => (JsonNode)o.DeepClone()).ToArray()) }.ToJsonString(g_oWriteOptions);
        }

        private static JsonObject Find(List<JsonObject> cProfiles, string sId)
        {
            return cProfiles.FirstOrDefault(o => Id(o) == sId);
        }

        /// <summary>The profile's id, whatever the case of its name ("id" or "Id").</summary>
        private static string Id(JsonObject oProfile) => Property(oProfile, "id")?.ToString();

        private static JsonNode Property(JsonObject oObject, string sName)
        {
            return oObject?.FirstOrDefault(o => string.Equals(o.Key, sName, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }

    /// <summary>
    /// STAND-IN for the engine's catalogue of effects: effects.{location}.json beside this
    /// assembly, else effects.json, in the shape of InputDeviceDB's Effects ({"effects": [...]}).
    /// </summary>
    public sealed class InputDeviceEffectsListBindings
    {
        public void Initialize()
        {
        }

        public string GetEffectsListAsJson(string sLocation)
        {
            string sLocalized = Path.Combine(AppContext.BaseDirectory, "effects." + sLocation + ".json");
            return File.ReadAllText(File.Exists(sLocalized) ? sLocalized : Path.Combine(AppContext.BaseDirectory, "effects.json"));
        }
    }
}
