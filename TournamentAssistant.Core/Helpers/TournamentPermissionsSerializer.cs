/*
 * Converts TournamentPermissions to and from compact UTF-8 JSON bytes with Newtonsoft.Json, using
 * one shared settings object in both directions. A JSON error never reaches the caller: it is
 * written to the console and replaced by an empty array or a new default instance.
 */
using System;
using TournamentAssistant.Core.Models;
using Newtonsoft.Json;
using System.Text;

namespace TournamentAssistant.Core.Helpers
{
    public static class TournamentPermissionsSerializer
    {
        /// <summary>
        /// Null properties are left out when writing; dates are written in ISO form as UTC.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        /// <summary>
        /// Serializes TournamentPermissions to a UTF-8 encoded byte array
        /// </summary>
        public static byte[] Serialize(TournamentPermissions permissions)
        {
            // A null input gives the same empty array as a failed serialization, so callers can't
            // tell the two apart.
            if (permissions == null)
                return Array.Empty<byte>();

            // Only JsonException is caught; any other exception from the serializer propagates.
            try
            {
                string json = JsonConvert.SerializeObject(permissions, _settings);
                return Encoding.UTF8.GetBytes(json);
            }
            catch (JsonException ex)
            {
                System.Console.WriteLine($"JSON Serialization Error: {ex.Message}");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Deserializes a byte array into TournamentPermissions
        /// </summary>
        public static TournamentPermissions Deserialize(byte[] data)
        {
            // Null or empty input, the JSON text null and malformed JSON all yield a new
            // TournamentPermissions, so the result is never null.
            if (data == null || data.Length == 0)
                return new TournamentPermissions();

            try
            {
                string json = Encoding.UTF8.GetString(data);
                return JsonConvert.DeserializeObject<TournamentPermissions>(json, _settings) 
                    ?? new TournamentPermissions();
            }
            catch (JsonException ex)
            {
                System.Console.WriteLine($"JSON Deserialization Error: {ex.Message}");
                return new TournamentPermissions();
            }
        }
    }
}
