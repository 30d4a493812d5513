/*
 * Holds the data exchanged for login and registration: the credentials sent, and the token reply
 * whose JSON keys are mapped by JsonProperty attributes, including the dotted ".issued" and
 * ".expires". The response wrappers extend BaseResponse, and UserLoginResponse carries the token
 * reply.
 */
using System;
using Newtonsoft.Json;

namespace MivoVan.Models.Api.Account
{
    public class TokenLoginResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        /// <summary>
        /// Issue and expiry times stay raw strings; only SubscriptionEnds has a parsed form.
        /// </summary>
        [JsonProperty(".issued")]
        public string IssuedAt { get; set; }

        [JsonProperty(".expires")]
        public string ExpiresAt { get; set; }

        [JsonProperty("subscriptionEnds")]
        public string SubscriptionEnds { get; set; }

        public DateTime SubscriptionEndsDateTime
        {
            get
            {
                // The string must be exactly eight digits in year, month, day order with no
                // separators. A null value, or any other shape, yields DateTime.MinValue.
                if (!DateTime.TryParseExact(SubscriptionEnds, "yyyyMMdd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out DateTime date))
                    date = DateTime.MinValue;
                return date;
            }
        }

        [JsonProperty("subscriptionProductId")]
        public string SubscriptionProductId { get; set; }
    }

    public class UserLoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserRegisterRequest
    {
        public string Email { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }

    public class UserRegisterResponse : BaseResponse
    {

    }

    public class UserLoginResponse : BaseResponse
    {
        public TokenLoginResponse TokenLoginResponse { get; set; }
    }
}
