using Newtonsoft.Json;

namespace MivoVan.Models.Api.SignalR
{
    /// <summary>
    /// Single-letter JSON names map the hub, method and arguments fields of a SignalR message.
    /// </summary>
    public class SignalRMessageDto
    {
        /// <summary>
        /// The hub name.
        /// </summary>
        [JsonProperty(PropertyName = "H")]
        public string HubName { get; set; }
        /// <summary>
        /// The method name.
        /// </summary>
        [JsonProperty(PropertyName = "M")]
        public string CallerMethodName { get; set; }
        /// <summary>
        /// The data parameters.
        /// </summary>
        [JsonProperty(PropertyName = "A")]
        public string[] Data { get; set; }
    }
}
