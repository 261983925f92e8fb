using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// The token answer of the Red login server (authorization-code and refresh-token grants).
    /// </summary>
    public class PriberoAuthenticationResponse
    {
        /// <summary>The access token sent as Bearer to the Red API.</summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>The refresh token used to get new tokens.</summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>The access token lifetime in seconds.</summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>The token type (Bearer).</summary>
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
