/*
 * Background job that posts the last known position to the API. It skips the run when the user is
 * logged out, when position logging is off, or while an earlier run is still marked running.
 */
using Microsoft.Extensions.Logging;
using fenrator.Services.API;
using Shiny.Jobs;
using System.Threading.Tasks;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using System;

namespace fenrator.BackgroundJobs
{
    class BackgroundSendLocationPingJob : Job
    {
        BackgroundLocationStateService _stateService;

        public BackgroundSendLocationPingJob(ILogger<BackgroundSendLocationPingJob> logger) : base(logger)
        {
            _stateService = DependencyService.Get<BackgroundLocationStateService>();
        }

        protected override async Task Run(System.Threading.CancellationToken cancelToken)
        {
            if (!App.IsAuthenticated || !App.LogPosition || _stateService.JobIsRunning)
            {
                return;
            }

            try
            {
                // The running flag is set inside try, so the finally block clears it even when
                // GetLastPosition or the post throws.
                _stateService.JobIsRunning = true;
                _stateService.LastAttemptedRun = DateTime.UtcNow;

                var storageService = new StorageService();
                var lastPosition = App.GetLastPosition(_stateService, storageService);
                await APIServiceShortcuts.LogCurrentPosition(lastPosition);

                // Both timestamps are written only after LogCurrentPosition returns without
                // throwing.
                _stateService.LastSentPingTimestamp = DateTime.UtcNow;
                _stateService.LastSuccessfulRun = DateTime.UtcNow;
            }
            catch (Exception ex)
            when (ex.LogAndCatch())
            {

            }
            finally
            {
                _stateService.JobIsRunning = false;
            }
        }
    }
}
