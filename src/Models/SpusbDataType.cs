/*
 * Describes the JSON shape of the macOS system_profiler SPUSBDataType report: a root list of USB
 * buses, each holding nested device items that can themselves hold items. JsonProperty attributes
 * map the tool's snake_case and underscore-prefixed keys onto these properties. Converter.Settings
 * keeps date-like strings as text and ignores metadata properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalriNia.Models
{
    public class MacOsSystemProfiler
    {
        [JsonProperty("SPUSBDataType")]
        public List<SpusbDataType> SpusbDataType { get; set; }
    }

    public class SpusbDataType
    {
        [JsonProperty("_items", NullValueHandling = NullValueHandling.Ignore)]
        public List<SpusbDataTypeItem> Items { get; set; }

        [JsonProperty("_name")]
        public string Name { get; set; }

        [JsonProperty("host_controller")]
        public string HostController { get; set; }

        [JsonProperty("pci_device", NullValueHandling = NullValueHandling.Ignore)]
        public string PciDevice { get; set; }

        [JsonProperty("pci_revision", NullValueHandling = NullValueHandling.Ignore)]
        public string PciRevision { get; set; }

        [JsonProperty("pci_vendor", NullValueHandling = NullValueHandling.Ignore)]
        public string PciVendor { get; set; }

        [JsonProperty("usb_bus_number", NullValueHandling = NullValueHandling.Ignore)]
        public string UsbBusNumber { get; set; }
    }

    public class SpusbDataTypeItem
    {
        [JsonProperty("_items", NullValueHandling = NullValueHandling.Ignore)]
        public List<SpusbDataTypeItem> Items { get; set; } = new List<SpusbDataTypeItem>();

        [JsonProperty("_name")]
        public string Name { get; set; }

        [JsonProperty("location_id")]
        public string LocationId { get; set; }

        [JsonProperty("product_id")]
        public string ProductId { get; set; }

        [JsonProperty("vendor_id")]
        public string VendorId { get; set; }
    }

    static class Converter
    {
        /// <summary>
        /// DateParseHandling.None stops Json.NET turning date-looking strings into DateTime values;
        /// the ISO converter, assuming UTC, applies to properties typed as dates.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
