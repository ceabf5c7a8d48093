/*
 * Maps the JSON keys fwName and fwVersion to two string properties when Newtonsoft.Json serializes
 * or deserializes this model.
 */
using Newtonsoft.Json;

namespace DalriNia.Models
{
    public class FotaInfoModel
    {
        [JsonProperty("fwName")]
        public string FwName { get; set; }

        [JsonProperty("fwVersion")]
        public string FwVersion { get; set; }
    }
}
