/*
 * Remote data calls for the driver, company, shifts, assignments and punches. Most calls are async
 * and return a CSharpFunctionalExtensions Result, so callers check IsSuccess before reading Value.
 */
using CSharpFunctionalExtensions;
using fenrator.Models;
using fenrator.Models.Requests;

namespace fenrator.Services
{
    public interface IMobileDataService
    {
        Task<Result<AuthToken>> AuthenticateDriver(AuthenticateDriverRequest request);
        Task<Result<IEnumerable<Assignment>>> GetAssignments(DateTime? date = null);
        Task<Result<Company>> GetCompanyAsync(string companyCode);
        Task<Result<Shift?>> GetCurrentOrNextShift();
        Task<Result<Driver?>> GetDriver();
        Task<Result<DriverPermissions?>> GetDriverPermissions();
        Task<Result<IEnumerable<Punch>>> GetPunches(DateTime? date = null);
        Task<Result> LogPunch(Punch punch);
        void SetAuthToken(string authTokenValue);
        Task<Result> UpdateTripAssignment(int tripID, Assignment assignment);
        /// <summary>
        /// Unlike the other calls, this one returns its Result synchronously rather than as a Task.
        /// </summary>
        Result UpdateServiceUrl(string serviceUrl);
    }
}
