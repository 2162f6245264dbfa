/*
 * Defines the basic JSON shapes for API payloads: an id-and-name model and a response envelope
 * with a status, a message and an optional status code.
 */
using Clients.SailPlay.Enums;
using Newtonsoft.Json;

namespace Clients.SailPlay.Base
{
    /// <summary>
    /// Both properties are strings, so numeric ids from the server are kept as text.
    /// </summary>
    public class BaseSailPlayModel
    {        
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }       

    }

    public class BaseSailPlayResponceContent
    {
        /// <summary>
        /// The property is non-nullable, so a body without "status" leaves it at the enum's default
        /// value.
        /// </summary>
        [JsonProperty("status")]
        public ResponceStatus Status { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        /// <summary>
        /// The property is nullable, so a missing status_code stays null and is not mistaken for a
        /// real code.
        /// </summary>
        [JsonProperty("status_code")]
        public ResponceStatusCode? StatusCode { get; set; }
    }
}
