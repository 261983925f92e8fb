/*
 * Reads a login token from JSON.
 */
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class TokenResponse
    {
        public string Token { get; }

        [JsonConstructor]
        public TokenResponse(string jwt)
        {
            Token = jwt;
        }
    }
}
