using System;
using System.Collections.Generic;
using System.IO;
using Zentevik.RennoZo.Interfaces;

namespace Zentevik.RennoZo.InformationModels.Preferences
{
    /// <summary>
    /// Global preferences read from the settings file Preferences.ini beside this assembly: the windowing
    /// model per modality (section [Windowing], keys CT_/MR_/NM_/PET_/Other_WindowingModel) and the
    /// activity unit (section [Viewing.Units], key ActivityUnits).
    /// </summary>
    public class NMGlobalPreferenceManager : IGlobalPreferences
    {
        private const string WindowingSection = "Windowing";
        private const string UnitsSection = "Viewing.Units";
        private const string DefaultActivityUnits = "MBq";

        /// <summary>
        /// Creates the manager; the settings file is read on first use.
        /// </summary>
        public NMGlobalPreferenceManager()
        {
        }

        /// <summary>
        /// <see cref="IGlobalPreferences.CT_WindowingModel"/>.
        /// </summary>
        public PreferencesConstants.Windowing.WindowingModelValues CT_WindowingModel
        {
            get { return GetWindowingModel("CT_WindowingModel"); }
        }

        /// <summary>
        /// <see cref="IGlobalPreferences.MR_WindowingModel"/>.
        /// </summary>
        public PreferencesConstants.Windowing.WindowingModelValues MR_WindowingModel
        {
            get { return GetWindowingModel("MR_WindowingModel"); }
        }

        /// <summary>
        /// <see cref="IGlobalPreferences.NM_WindowingModel"/>.
        /// </summary>
        public PreferencesConstants.Windowing.WindowingModelValues NM_WindowingModel
        {
            get { return GetWindowingModel("NM_WindowingModel"); }
        }

        /// <summary>
        /// <see cref="IGlobalPreferences.PET_WindowingModel"/>.
        /// </summary>
        public PreferencesConstants.Windowing.WindowingModelValues PET_WindowingModel
        {
            get { return GetWindowingModel("PET_WindowingModel"); }
        }

        /// <summary>
        /// <see cref="IGlobalPreferences.Other_WindowingModel"/>.
        /// </summary>
        public PreferencesConstants.Windowing.WindowingModelValues Other_WindowingModel
        {
            get { return GetWindowingModel("Other_WindowingModel"); }
        }

        /// <summary>
        /// The activity unit text (e.g. "MBq"); MBq when the file does not name one.
        /// </summary>
        public object ActivityUnits
        {
            get
            {
                string units = PreferencesFile.Default.GetString(UnitsSection, "ActivityUnits");
                return string.IsNullOrEmpty(units) ? DefaultActivityUnits : units;
            }
        }

        /// <summary>
        /// A windowing model by name (case ignored); width/level when missing or not a known name.
        /// </summary>
        private static PreferencesConstants.Windowing.WindowingModelValues GetWindowingModel(string key)
        {
            string text = PreferencesFile.Default.GetString(WindowingSection, key);
            PreferencesConstants.Windowing.WindowingModelValues value;
            if (text != null
                && Enum.TryParse(text, true, out value)
                && Enum.IsDefined(typeof(PreferencesConstants.Windowing.WindowingModelValues), value))
            {
                return value;
            }

            return PreferencesConstants.Windowing.WindowingModelValues.WidthLevel;
        }
    }

    /// <summary>
    /// PET preferences: any key of any section of the settings file Preferences.ini beside this assembly.
    /// </summary>
    public class PetPreferenceManager : IPETPreferences
    {
        /// <summary>
        /// Creates the manager; the settings file is read on first use.
        /// </summary>
        public PetPreferenceManager()
        {
        }

        /// <summary>
        /// <see cref="IPETPreferences.GetString"/>.
        /// </summary>
        public string GetString(string section, string key)
        {
            return PreferencesFile.Default.GetString(section, key);
        }
    }

    /// <summary>
    /// A plain settings file: "[section]" lines start a section, "key = value" lines set a key of the
    /// current section, lines starting with ';' or '#' are comments. Section and key names ignore case;
    /// values are trimmed. A missing file holds no keys.
    /// </summary>
    internal sealed class PreferencesFile
    {
        /// <summary>
        /// The name of the settings file.
        /// </summary>
        internal const string FileName = "Preferences.ini";

        private static readonly object syncRoot = new object();
        private static PreferencesFile defaultFile;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private PreferencesFile(IEnumerable<string> lines)
        {
            string section = string.Empty;
            foreach (string line in lines)
            {
                string text = line.Trim();
                if (text.Length == 0 || text[0] == ';' || text[0] == '#')
                {
                    continue;
                }

                if (text[0] == '[' && text[text.Length - 1] == ']')
                {
                    section = text.Substring(1, text.Length - 2).Trim();
                    continue;
                }

                int separator = text.IndexOf('=');
                if (separator > 0)
                {
                    values[Key(section, text.Substring(0, separator).Trim())] = text.Substring(separator + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The settings file beside this assembly, read once.
        /// </summary>
        internal static PreferencesFile Default
        {
            get
            {
                lock (syncRoot)
                {
                    if (defaultFile == null)
                    {
                        defaultFile = Load(DefaultPath);
                    }

                    return defaultFile;
                }
            }
        }

        /// <summary>
        /// The full path of the settings file beside this assembly.
        /// </summary>
        internal static string DefaultPath
        {
            get
            {
                string location = typeof(PreferencesFile).Assembly.Location;
                string directory = string.IsNullOrEmpty(location) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(location);
                return Path.Combine(directory, FileName);
            }
        }

        /// <summary>
        /// Reads a settings file; a missing or unreadable file gives one without keys.
        /// </summary>
        internal static PreferencesFile Load(string path)
        {
            try
            {
                return new PreferencesFile(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            }
            catch (IOException)
            {
                return new PreferencesFile(new string[0]);
            }
            catch (UnauthorizedAccessException)
            {
                return new PreferencesFile(new string[0]);
            }
        }

        /// <summary>
        /// The value of a key in a section, or null when there is none.
        /// </summary>
        internal string GetString(string section, string key)
        {
            if (key == null)
            {
                return null;
            }

            string value;
            return values.TryGetValue(Key(section ?? string.Empty, key), out value) ? value : null;
        }

        private static string Key(string section, string key)
        {
            return section + "\u0001" + key;
        }
    }
}
