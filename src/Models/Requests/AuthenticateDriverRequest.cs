/*
 * Request body for driver authentication, mapping each property to a camel-case JSON name.
 * DriverID is a non-nullable int, so it serializes as 0 when unset.
 */
using Newtonsoft.Json;

namespace fenrator.Models.Requests
{
    public class AuthenticateDriverRequest
    {
        [JsonProperty("companyCode")]
        public string? CompanyCode { get; set; }

        [JsonProperty("driverID")]
        public int DriverID { get; set; }

        [JsonProperty("driverPin")]
        public string? DriverPin { get; set; }

        [JsonProperty("uuid")]
        public string? Uuid { get; set; }

        [JsonProperty("phoneNum")]
        public string? PhoneNum { get; set; }
    }
}
