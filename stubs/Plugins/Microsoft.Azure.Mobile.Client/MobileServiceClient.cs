// Stand-in of the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, package not served here): the client,
// the [Version] attribute and the JSON conventions shared by the sync table, the sync context and the store.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceClient
    {
        IMobileServiceSyncContext SyncContext { get; }

        IMobileServiceSyncTable<T> GetSyncTable<T>();
    }

    public class MobileServiceClient : IMobileServiceClient, IDisposable
    {
        /// <summary>
        /// The handlers are chained in the order given; a last DelegatingHandler without an inner handler gets an
        /// HttpClientHandler behind it.
        /// </summary>
        public MobileServiceClient(string mobileAppUri, params HttpMessageHandler[] handlers)
        {
            if (string.IsNullOrEmpty(mobileAppUri)) throw new ArgumentNullException(nameof(mobileAppUri));
            MobileAppUri = new Uri(mobileAppUri.EndsWith("/") ? mobileAppUri : mobileAppUri + "/", UriKind.Absolute);
            HttpClient = new HttpClient(CreatePipeline(handlers ?? new HttpMessageHandler[0]));
            SyncContext = new MobileServiceSyncContext(this);
        }

        /// <summary>The app's private files folder of the current phone, read at each call.</summary>
        public static string DefaultDatabasePath => Android.App.Application.FilesDir;

        public Uri MobileAppUri { get; }

        public IMobileServiceSyncContext SyncContext { get; }

        internal HttpClient HttpClient { get; }

        public IMobileServiceSyncTable<T> GetSyncTable<T>() => new MobileServiceSyncTable<T>((MobileServiceSyncContext)SyncContext);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) HttpClient.Dispose();
        }

        static HttpMessageHandler CreatePipeline(HttpMessageHandler[] handlers)
        {
            HttpMessageHandler next = null;
            for (var i = handlers.Length - 1; i >= 0; i--)
            {
                var handler = handlers[i] ?? throw new ArgumentException("A handler is null.", nameof(handlers));
                if (handler is DelegatingHandler delegating)
                {
                    if (delegating.InnerHandler == null) delegating.InnerHandler = next ?? new HttpClientHandler();
                }
                else if (next != null)
                {
                    throw new ArgumentException("Only the last handler may be a non-delegating handler.", nameof(handlers));
                }
                next = handler;
            }
            return next ?? new HttpClientHandler();
        }
    }

    /// <summary>Marks the property that holds the row's system "version" (sent as If-Match on update and delete).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VersionAttribute : Attribute
    {
    }

    public static class CurrentPlatform
    {
        public static void Init()
        {
        }
    }

    /// <summary>A table request the server answered with a status the client cannot use.</summary>
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpResponseMessage response)
            : base(message) => Response = response;

        public HttpResponseMessage Response { get; }
    }

    /// <summary>
    /// Items are JSON objects whose id member is written "id" and whose [Version] member is written "version";
    /// the other members keep their C# names. Date strings are kept as strings when JSON is read.
    /// </summary>
    internal static class MobileServiceSerializer
    {
        internal static readonly string[] SystemProperties = { "id", "version", "updatedAt", "createdAt", "deleted" };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new SystemPropertyResolver(),
            DateParseHandling = DateParseHandling.None,
        });

        internal static string TableName(Type type) => type.Name;

        internal static JObject ToJson(object item) => JObject.FromObject(item, Serializer);

        internal static T FromJson<T>(JObject json) => json.ToObject<T>(Serializer);

        internal static void Populate(JObject json, object item)
        {
            using (var reader = json.CreateReader()) Serializer.Populate(reader, item);
        }

        internal static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        internal static string Text(JToken json) => json.ToString(Formatting.None);

        internal static string GetId(JObject json) => (string)json["id"];

        /// <summary>Renames system members written in another case ("Id", "UpdatedAt") to their canonical names.</summary>
        internal static JObject Normalize(JObject json)
        {
            foreach (var name in SystemProperties)
            {
                foreach (var other in json.Properties().Where(p => p.Name != name && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    other.Remove();
                    if (json[name] == null) json[name] = other.Value;
                }
            }
            return json;
        }

        /// <summary>Writes the members of source over target, replacing members whose names differ only in case.</summary>
        internal static JObject Overlay(JObject target, JObject source)
        {
            foreach (var property in source.Properties())
            {
                foreach (var old in target.Properties().Where(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase)).ToList())
                    old.Remove();
                target[property.Name] = property.Value.DeepClone();
            }
            return target;
        }

        internal static DateTimeOffset? ToDate(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) return null;
            if (token.Type == JTokenType.Date) return token.ToObject<DateTimeOffset>();
            return DateTimeOffset.TryParse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date)
                ? date : (DateTimeOffset?)null;
        }

        internal static string FormatDate(DateTimeOffset date) =>
            date.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        internal static bool IsDeleted(JObject json)
        {
            var token = json["deleted"];
            return token != null && token.Type != JTokenType.Null && (bool)token;
        }

        sealed class SystemPropertyResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (string.Equals(member.Name, "id", StringComparison.OrdinalIgnoreCase)) property.PropertyName = "id";
                else if (member.GetCustomAttribute<VersionAttribute>() != null) property.PropertyName = "version";
                return property;
            }
        }
    }
}
