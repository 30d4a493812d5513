/*
 * Models API replies: BaseResponse carries a success flag and error text in three possible forms,
 * and derived responses such as GeocodeResponse add their payload. Callers read a single message
 * through GetMessage, and can build failed replies through the two static factories.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoVan.Models.Api
{
    public class BaseResponse
    {
        public bool IsSuccess { get; set; }
        public String Message { get; set; }
        public Dictionary<string, string[]> ModelState { get; set; }

        /// <summary>
        /// Bound by Json.NET from the JSON key error_description rather than from the property
        /// name.
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Picks the first non-empty source: ErrorDescription, then the ModelState messages, then
        /// Message, which may itself be null.
        /// </summary>
        public string GetMessage()
        {
            if (!string.IsNullOrEmpty(ErrorDescription))
                return ErrorDescription;
            else if (ModelState?.Count > 0)
                return GetModelStateStrings();
            else
                return Message;
        }

        public static BaseResponse GetFailed(string message)
            => new BaseResponse()
            {
                IsSuccess = false,
                Message = message
            };

        /// <summary>
        /// Writes every message of every ModelState key on its own line, so the result ends with a
        /// newline; a null ModelState throws here.
        /// </summary>
        public String GetModelStateStrings()
        {
            StringBuilder response = new StringBuilder();
            foreach (KeyValuePair<string, string[]> item in ModelState)
            {
                foreach (string message in item.Value)
                    response.AppendLine(message);
            }
            return response.ToString();
        }

        /// <summary>
        /// Generic so each derived response type gets its own failed instance carrying the fixed
        /// text Unknown error.
        /// </summary>
        public static T UnknownErrorResponse<T>() where T : BaseResponse, new()
        {
            var response = new T();
            response.IsSuccess = false;
            response.Message = "Unknown error";
            return response;
        }
    }

    public class GeocodeResponse : BaseResponse
    {
        public GeocodeDto GeocodeDto { get; set; }
    }

    public class GeocodeDto
    {
        public Result[] results { get; set; }
        public string status { get; set; }
    }

    public class Result
    {
        public Address_Components[] address_components { get; set; }
        public string formatted_address { get; set; }
        public Geometry geometry { get; set; }
        public string place_id { get; set; }
        public string[] types { get; set; }
    }
}
