/*
 * Two plain data holders with no logic. AuthorizedUser maps the snake_case JSON keys access_token,
 * token_type, expires_in, refresh_token and error onto its properties through Newtonsoft.Json
 * attributes, while its other four properties use their own names. UserInfo has no attributes, so
 * its property names are used as they stand.
 */
using Newtonsoft.Json;

namespace TournamentAssistant.Core.Models.Auth
{
    public class AuthorizedUser
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string UserId { get; set; }
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
        [JsonProperty("error")]
        public string Error { get; set; }
    }
    public class UserInfo
    {
        public string UserName { get; set; }
        public string SecurePassword { get; set; }
        public bool IsBlocked { get; set; }

        public string AuthType { get; set; }
        public string AuthToken { get; set; }
    }
}
