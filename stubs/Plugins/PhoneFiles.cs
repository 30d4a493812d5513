// Shared helper of the plug-in stand-ins in this folder (not a package): the phone's private files
// (Android.App.Application.FilesDir) and state that belongs to one phone. A test that points FilesDir at a
// new folder gets a fresh phone: the stand-ins re-read their files and drop in-memory state when it changes.
using System;
using System.IO;
using Newtonsoft.Json;

namespace Plugins
{
    internal static class PhoneFiles
    {
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Decimal,
        };

        public static string PathOf(string name) => Path.Combine(Android.App.Application.FilesDir, name);

        public static T Read<T>(string name) where T : class, new()
        {
            var path = PathOf(name);
            return (File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Json) : null) ?? new T();
        }

        public static void Write(string name, object value)
        {
            var path = PathOf(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented, Json));
        }
    }

    /// <summary>State of the current phone, created anew whenever FilesDir names another folder.</summary>
    internal sealed class PerPhone<T>
    {
        readonly Func<T> _create;
        string _dir;
        T _value;

        public PerPhone(Func<T> create) => _create = create;

        public T Value
        {
            get
            {
                lock (this)
                {
                    var dir = Android.App.Application.FilesDir;
                    if (_dir != dir)
                    {
                        _value = _create();
                        _dir = dir;
                    }
                    return _value;
                }
            }
        }
    }
}
