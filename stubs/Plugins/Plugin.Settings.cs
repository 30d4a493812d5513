// Stand-in of Xam.Plugins.Settings (Plugin.Settings, Plugin.Settings.Abstractions): package not served here.
// The app's settings are kept as JSON in settings.json in the phone's private files folder, read at first use
// (and again when FilesDir names another phone) and written on each change.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;
using Plugins;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue = default);

        /// <summary>Returns true when the stored value changed.</summary>
        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        const string FileName = "settings.json";
        static readonly JsonSerializer Serializer = JsonSerializer.Create();
        readonly PerPhone<JObject> _values = new PerPhone<JObject>(() => PhoneFiles.Read<JObject>(FileName));

        public T GetValueOrDefault<T>(string key, T defaultValue = default)
        {
            lock (_values)
            {
                if (!_values.Value.TryGetValue(key, out var token) || token.Type == JTokenType.Null)
                    return defaultValue;
                try
                {
                    return token.ToObject<T>(Serializer);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is JsonException)
                {
                    return defaultValue;
                }
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_values)
            {
                var values = _values.Value;
                var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                if (values.TryGetValue(key, out var old) && JToken.DeepEquals(old, token))
                    return false;
                values[key] = token;
                PhoneFiles.Write(FileName, values);
                return true;
            }
        }
    }
}
