/*
 * Deserialized reply to an upload initialization, carrying UploadUrl besides the inherited error
 * fields.
 */
using Newtonsoft.Json;

namespace GardaRia.Models.API
{
    public class UploadInitializationResponseModel : ErrorResonseModelBase
    {
        /// <summary>
        /// Upload URL.
        /// </summary>
        [JsonProperty("UploadUrl")]
        public string UploadUrl { get; set; }
    }
}
