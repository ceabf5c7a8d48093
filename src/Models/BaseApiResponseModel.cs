/*
 * Holds an API call's outcome as error text, result text, raw HTTP content and a status code, for
 * serialization with Newtonsoft.Json.
 */
using System.Net.Http;

namespace DalriNia.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BaseApiResponseModel
    {
        /// <summary>
        /// Each field sets NullValueHandling.Include, so a null value is still written out as null.
        /// </summary>
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Include)]
        public string error;

        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Include)]
        public string result;

        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Include)]
        public HttpContent responseContent;

        /// <summary>
        /// Starts at -1, so it reads -1 until a status code is assigned.
        /// </summary>
        [JsonProperty(Required = Required.Default, NullValueHandling = NullValueHandling.Include)]
        public int statusCode = -1;
    }
}
