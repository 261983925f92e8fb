using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using ObvaVex.Components.Services;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// The application's <see cref="IRegistryService"/>: typed values kept by key in a settings file (Settings.xml, a
    /// <see cref="RegistryData"/>) under the application data directory. Every instance shares one store, loaded
    /// from the file at first use and written back at every change.
    /// </summary>
    public class MobileSettingsService : IRegistryService
    {
        private const string SETTINGS_FILE_NAME = "Settings.xml";
        private const string KEY_CHAIN_SALT = "ObvaVex.Registry.KeyChain";

        private static readonly object SyncRoot = new object();
        private static Dictionary<string, string> values;
        private static string loadedPath;

        /// <summary>
        /// The settings file.
        /// </summary>
        public static string SettingsFilePath => PathUtils.Combine(CommissioningConstants.ApplicationDataDir, SETTINGS_FILE_NAME);

        /// <inheritdoc/>
        public bool TryGetValue<T>(string key, out T value, T defaultValue = default)
        {
            value = defaultValue;
            if (key == null)
                return false;

            string text;
            lock (SyncRoot)
            {
                if (!Values.TryGetValue(key, out text))
                    return false;
            }

            try
            {
                value = (T)FromText(text, typeof(T));
                return true;
            }
            catch (Exception)
            {
                value = defaultValue;
                return false;
            }
        }

        /// <inheritdoc/>
        public bool TrySetValue<T>(string key, T value)
        {
            if (key == null)
                return false;

            try
            {
                string text = ToText(value);
                lock (SyncRoot)
                {
                    if (text == null)
                        Values.Remove(key);
                    else
                        Values[key] = text;
                    Save();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public IEnumerable<string> GetKeys()
        {
            lock (SyncRoot)
                return Values.Keys.ToList();
        }

        /// <inheritdoc/>
        public bool Remove(string key)
        {
            if (key == null)
                return false;

            lock (SyncRoot)
            {
                if (!Values.Remove(key))
                    return false;
                Save();
                return true;
            }
        }

        /// <inheritdoc/>
        public void RemoveMultiple(IEnumerable<string> keys)
        {
            if (keys == null)
                return;

            lock (SyncRoot)
            {
                bool removed = false;
                foreach (string key in keys.Where(k => k != null).ToList())
                    removed |= Values.Remove(key);
                if (removed)
                    Save();
            }
        }

        /// <summary>
        /// Every stored value written as text, by key (a copy).
        /// </summary>
        public Dictionary<string, string> GetDictionary()
        {
            lock (SyncRoot)
                return new Dictionary<string, string>(Values);
        }

        /// <summary>
        /// Replaces the whole content of the settings file with <paramref name="data"/> (a restored backup).
        /// </summary>
        public void Serialize(RegistryData data)
        {
            var restored = new Dictionary<string, string>();
            foreach (RegistryEntry entry in data?.Entries ?? Enumerable.Empty<RegistryEntry>())
            {
                if (entry?.Key != null)
                    restored[entry.Key] = entry.Value ?? string.Empty;
            }

            lock (SyncRoot)
            {
                values = restored;
                loadedPath = SettingsFilePath;
                Save();
            }
        }

        /// <summary>
        /// The current content of the settings as <see cref="RegistryData"/> (for a backup).
        /// </summary>
        public RegistryData Deserialize()
        {
            lock (SyncRoot)
            {
                return new RegistryData
                {
                    Entries = Values.OrderBy(pair => pair.Key, StringComparer.Ordinal)
                        .Select(pair => new RegistryEntry { Key = pair.Key, Value = pair.Value })
                        .ToList()
                };
            }
        }

        /// <summary>
        /// Reads the settings file again, dropping what was read before.
        /// </summary>
        public void Load()
        {
            lock (SyncRoot)
            {
                values = ReadFile(SettingsFilePath);
                loadedPath = SettingsFilePath;
            }
        }

        /// <summary>
        /// The password of the backups that carry the settings. It is the same in every installation of the
        /// application, so that a backup made on one device can be restored on another.
        /// </summary>
        public string GetRegistryKeyChain()
        {
            string appName;
            try
            {
                appName = ApplicationConstants.AppName;
            }
            catch (Exception)
            {
                appName = string.Empty;
            }

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(KEY_CHAIN_SALT + "|" + appName));
                return Convert.ToBase64String(hash, 0, 24);
            }
        }

        /// <summary>
        /// The store, loaded from the settings file at first use (and again when the application data directory changes).
        /// </summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                string path = SettingsFilePath;
                if (values == null || loadedPath != path)
                {
                    values = ReadFile(path);
                    loadedPath = path;
                }
                return values;
            }
        }

        private static Dictionary<string, string> ReadFile(string path)
        {
            var result = new Dictionary<string, string>();
            if (!File.Exists(path))
                return result;

            try
            {
                RegistryData data = XmlUtils.FromXml<RegistryData>(path);
                foreach (RegistryEntry entry in data?.Entries ?? Enumerable.Empty<RegistryEntry>())
                {
                    if (entry?.Key != null)
                        result[entry.Key] = entry.Value ?? string.Empty;
                }
            }
            catch (Exception)
            {
                // An unreadable settings file counts as empty: the application starts with its defaults.
            }
            return result;
        }

        /// <summary>
        /// Writes the store to the settings file, through a temporary file so that a crash never leaves half a file.
        /// </summary>
        private static void Save()
        {
            string path = loadedPath ?? SettingsFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            var data = new RegistryData
            {
                Entries = values.OrderBy(pair => pair.Key, StringComparer.Ordinal)
                    .Select(pair => new RegistryEntry { Key = pair.Key, Value = pair.Value })
                    .ToList()
            };

            string temporary = path + ".tmp";
            XmlUtils.ToXml(data, temporary);
            if (File.Exists(path))
                File.Delete(path);
            File.Move(temporary, path);
        }

        /// <summary>
        /// Writes a value as text: invariant culture for numbers and dates, the name for enums, JSON for the rest.
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return text;
                case Enum enumValue:
                    return enumValue.ToString();
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dateOffset:
                    return dateOffset.ToString("o", CultureInfo.InvariantCulture);
                case IConvertible convertible:
                    return convertible.ToString(CultureInfo.InvariantCulture);
                default:
                    return JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// Reads a value written by <see cref="ToText"/> as <paramref name="type"/>.
        /// </summary>
        private static object FromText(string text, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;

            if (target == typeof(string) || target == typeof(object))
                return text;
            if (target.IsEnum)
                return Enum.Parse(target, text, true);
            if (target == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (target == typeof(DateTimeOffset))
                return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (target == typeof(Guid))
                return Guid.Parse(text);
            if (target == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (typeof(IConvertible).IsAssignableFrom(target))
                return Convert.ChangeType(text, target, CultureInfo.InvariantCulture);

            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter != null && converter.CanConvertFrom(typeof(string)) && !(converter is CollectionConverter))
            {
                try
                {
                    return converter.ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // not a text form that the converter knows: try JSON below
                }
            }

            return JsonConvert.DeserializeObject(text, target);
        }
    }
}
