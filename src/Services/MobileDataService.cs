/*
 * Talks to a JSON web service over HTTP: each call posts a JSON body to a method name resolved
 * against the client's base address and turns the reply into a Result. Replies are read from a "d"
 * wrapper: a non-empty ErrorMessage becomes the failure, and Result holds the payload.
 * AuthenticateDriver or SetAuthToken stores the token that every other call except GetCompanyAsync
 * checks before posting. GetCompanyAsync can replace the HttpClient, so later calls go to the
 * company's service URL.
 */
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Models.Requests;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using Serilog;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;

namespace fenrator.Services
{
    public class MobileDataService : IMobileDataService
    {
        private readonly Serilog.ILogger logger;
        private HttpClient httpClient;
        private AuthToken authToken;

        public MobileDataService(Serilog.ILogger logger = null)
        {
            this.logger = logger ?? Log.Logger;

            // No company is known yet, so the URL comes only from the environment variable or the
            // built-in default.
            InitializeHttpClient(GetBaseUrl(null));
        }

        /// <summary>
        /// A debug URL under an attached debugger wins over the company's URL. Otherwise the
        /// company's ServiceUrl is used with a slash appended, and failing that the environment or
        /// default value. The slash matters because a relative name such as GetDriver replaces the
        /// last path segment of a base address that lacks one, instead of being added after it.
        /// </summary>
        public static string GetBaseUrl(Company company = null)
        {
            string value = Environment.GetEnvironmentVariable("FENRATOR_SERVICE_URL") ?? "https://mobile-service.example/ServiceMobileJson.asmx/";
            if (IsDebugBaseUrl(value))
            {
                return value;
            }
            if (company?.ServiceUrl != null)
            {
                return company.ServiceUrl + "/";
            }
            return value;
        }

        public static bool IsDebugBaseUrl(string baseUrl)
        {
            return Debugger.IsAttached && (baseUrl.Contains("http://" + "10.0.2.2") || baseUrl.Contains("https://test-data-service.example"));
        }

        // Success result is the new auth code.
        public async Task<Result<AuthToken>> AuthenticateDriver(AuthenticateDriverRequest request)
        {
            // Map wraps the returned string, and Tap stores it only on success, so a failed login
            // leaves the previous token in place.
            return (await PostAsync<string>("AuthenticateDriver", request))
                .Map(value => new AuthToken(value))
                .Tap(t => authToken = t);
        }

        public async Task<Result<IEnumerable<Assignment>>> GetAssignments(DateTime? date = null)
        {
            return await CheckAuthToken()
                .Bind(() => PostAsync<IEnumerable<Assignment>>("GetAssignments", new { authToken = authToken.Value, date }));
        }

        public async Task<Result<Company>> GetCompanyAsync(string companyCode)
        {
            var result = await PostAsync<Company>("AuthenticateCompany", new { companyCode });
            result.OnSuccessTry(c => UpdateServiceUrl(c.ServiceUrl));
            return result;
        }

        public async Task<Result<Shift>> GetCurrentOrNextShift()
        {
            return await CheckAuthToken()
               .Bind(() => PostAsync<Shift>("GetCurrentOrNextShift", new { authToken = authToken.Value }));
        }

        public async Task<Result<Driver>> GetDriver()
        {
            // This call and GetDriverPermissions post the AuthToken object itself, so its
            // serialized properties form the body. The other calls send an anonymous object with
            // an authToken field.
            return await CheckAuthToken()
                .Bind(() => PostAsync<Driver>("GetDriver", authToken));
        }

        public async Task<Result<DriverPermissions>> GetDriverPermissions()
        {
            return await CheckAuthToken()
                .Bind(() => PostAsync<DriverPermissions>("GetDriverPermissions", authToken));
        }

        public async Task<Result<IEnumerable<Punch>>> GetPunches(DateTime? date = null)
        {
            return await CheckAuthToken()
                .Bind(() => PostAsync<IEnumerable<Punch>>("GetPunches", new { authToken = authToken.Value, date }));
        }

        public async Task<Result> LogPunch(Punch punch)
        {
            // Bind drops the bool the service returns, so any parsed reply becomes plain success.
            // Failures come from the token check, the HTTP status or ErrorMessage.
            return (await CheckAuthToken()
                .Bind(() => PostAsync<bool>("LogPunch", new { authToken = authToken.Value, timeUtc = punch.TimeUtc, punchType = (int)punch.Type })))
                .Bind(success => Result.Success());
        }

        public void SetAuthToken(string authTokenValue)
        {
            authToken = new AuthToken(authTokenValue);
        }

        public async Task<Result> UpdateTripAssignment(int tripID, Assignment assignment)
        {
            return (await CheckAuthToken()
                .Bind(() => PostAsync<bool>("UpdateAssignment", new { authToken = authToken.Value, tripID, assignmentID = assignment.ID })))
                .Bind(success => Result.Success());
        }

        /// <summary>
        /// The URL is normalized first, so the comparison with the current base address uses the
        /// same form. A match keeps the existing client, and any other value replaces it for every
        /// later request.
        /// </summary>
        public Result UpdateServiceUrl(string serviceUrl)
        {
            if (string.IsNullOrWhiteSpace(serviceUrl))
            {
                return Result.Failure("The ServiceUrl was null or empty.");
            }

            serviceUrl = FixServiceUrl(serviceUrl);

            if (httpClient.BaseAddress.AbsoluteUri.Equals(serviceUrl))
            {
                return Result.Success();
            }

            InitializeHttpClient(serviceUrl);

            return Result.Success();
        }

        /// <summary>
        /// A non-success status becomes a failure carrying the reason phrase; otherwise the body is
        /// handed to ParseAspNetContent.
        /// </summary>
        private async Task<Result<T>> PostAsync<T>(string requestUri, object body)
        {
            var content = JsonConvert.SerializeObject(body);
            var response = await httpClient.PostAsync(requestUri, new StringContent(content, Encoding.UTF8, "application/json"));
            if (!response.IsSuccessStatusCode)
            {
                return Result.Failure<T>(response.ReasonPhrase);
            }
            var result = await response.Content.ReadAsStringAsync();
            return ParseAspNetContent<T>(result);
        }

        protected Result<T> ParseAspNetContent<T>(string content)
        {
            var jObject = JObject.Parse(content);
            var errorMessage = GetErrorMessage(jObject);

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                return Result.Failure<T>(errorMessage);
            }

            var resultJson = GetResponseBodyJson(jObject);
            T result;
            // Strings and bools are read from the token's text with Convert.ChangeType, so a JSON
            // true arrives as "True" and converts to true. Other types are deserialized from the
            // token's JSON. An absent Result gives empty text, which a string result returns as
            // empty.
            if (typeof(T) == typeof(string) || typeof(T) == typeof(bool))
            {
                result = (T)Convert.ChangeType(resultJson, typeof(T));
            }
            else
            {
                result = JsonConvert.DeserializeObject<T>(resultJson);
            }
            // Returning a bare T relies on the library's implicit conversion to a successful
            // Result<T>.
            return result;
        }

        private static string GetErrorMessage(JObject jObject)
        {
            string errorMessage = string.Empty;
            // An absent ErrorMessage gives empty text, which ParseAspNetContent treats as no
            // error.
            var jValue = jObject.SelectToken("d.ErrorMessage");
            if (jValue != null)
            {
                errorMessage = jValue.ToString();
            }
            return errorMessage;
        }

        private static string GetResponseBodyJson(JObject jObject)
        {
            string responseBodyJson = string.Empty;
            var jValue = jObject.SelectToken("d.Result");
            if (jValue != null)
            {
                responseBodyJson = jValue.ToString();
            }
            return responseBodyJson;
        }

        /// <summary>
        /// Each call creates a fresh client, and the Accept header is set here so every request on
        /// it asks for JSON.
        /// </summary>
        private void InitializeHttpClient(string mobileDataServiceUrl)
        {
            httpClient = new HttpClient
            {
                BaseAddress = new Uri(mobileDataServiceUrl)
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// For example, a path ending in ServiceMobile.asmx becomes ServiceMobileJson.asmx/, and a
        /// URL that already ends in a slash gains no second one.
        /// </summary>
        private static string FixServiceUrl(string serviceUrl)
        {
            // Put the new URL together if not using new json service.
            var updatedUrl = serviceUrl.Replace("ServiceMobile.asmx", "ServiceMobileJson.asmx");
            if (!updatedUrl.EndsWith("/"))
            {
                updatedUrl += "/";
            }

            return updatedUrl;
        }

        /// <summary>
        /// Only checks that a non-blank token value is present.
        /// </summary>
        private Result CheckAuthToken()
        {
            return Result.SuccessIf(!string.IsNullOrWhiteSpace(authToken.Value), "Please log in first.");
        }
    }
}
