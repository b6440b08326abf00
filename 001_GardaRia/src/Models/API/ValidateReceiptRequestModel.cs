using Newtonsoft.Json;

namespace GardaRia.Models.API
{
    /// <summary>
    /// Receipt sent for validation. Null fields are left out of the JSON, so a caller sets only the
    /// field that applies to its store.
    /// </summary>
    public class ValidateReceiptRequestModel
    {
        /// <summary>
        /// Gets or sets ReceiptData.
        /// </summary>
        [JsonProperty("ReceiptData", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptData { get; set; }

        /// <summary>
        /// Gets or sets PurchaseToken.
        /// </summary>
        [JsonProperty("PurchaseToken", NullValueHandling = NullValueHandling.Ignore)]
        public string PurchaseToken { get; set; }
    }
}
