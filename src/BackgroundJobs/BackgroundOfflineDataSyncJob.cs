/*
 * Sends outbound requests queued in storage to the API from a background job, with priority
 * requests started first. Run exits unless the user is logged in, no earlier run is still marked
 * running and the test endpoint answers. It then starts the sends that the shared state service
 * has flagged. StartSending keeps at most one send task per priority by storing that task on the
 * state service and replacing it only when it is missing or finished. Each send task posts every
 * unsent request of its priority, re-reads storage, and repeats until nothing new remains.
 */
using Microsoft.Extensions.Logging;
using Polly;
using fenrator.Models;
using fenrator.ShinyServices;
using fenrator.Services;
using Shiny.Jobs;
using System;
using System.Linq;
using System.Threading.Tasks;
using fenrator.Services.Storage;
using fenrator.Services.API;
using fenrator.Constants;

namespace fenrator.BackgroundJobs
{
    class BackgroundOfflineDataSyncJob : Job
    {
        BackgroundOfflineDataSyncStateService _stateService;

        public BackgroundOfflineDataSyncJob(ILogger<BackgroundOfflineDataSyncJob> logger) : base(logger)
        {
            _stateService = DependencyService.Get<BackgroundOfflineDataSyncStateService>();
        }

        protected override async Task Run(System.Threading.CancellationToken cancelToken)
        {
            // JobIsRunning lives in the shared state service, so a run that overlaps another one
            // returns without sending.
            if (!App.IsAuthenticated || _stateService.JobIsRunning)
            {
                return;
            }

            var apiService = new APIService<bool>();
            var isAPIReachable = await apiService.IsEndpointReachable(ApiEndPoint.TestConnection);
            if (!isAPIReachable)
            {
                return;
            }


            // These are set only after the reachability check, so an unreachable API leaves
            // LastAttemptedRun unchanged.
            this._stateService.JobIsRunning = true;
            this._stateService.LastAttemptedRun = System.DateTime.UtcNow;

            try
            {
                if (this._stateService.SendPriorityOnRun)
                {
                    await StartSending(PriorityType.Priority);
                }
                if (this._stateService.SendNonPriorityOnRun)
                {
                    await StartSending(PriorityType.NonPriority);
                }

                // StartSending returns once a send task has been started or found still running,
                // without awaiting it. This time therefore marks when the sends were started, not
                // when they finished.
                this._stateService.LastSuccessfulRun = System.DateTime.UtcNow;

            }
            catch (Exception ex)
            when (ex.LogAndCatch())
            {

            }
            finally
            {
                // Cleared in finally so that a logged exception cannot leave later runs blocked.
                this._stateService.JobIsRunning = false;
            }

        }

        /// <summary>
        /// ILookup returns an empty sequence for a missing key, so a priority with no stored
        /// requests yields an empty array.
        /// </summary>
        Outbound[] GetLatestOutbounds(PriorityType priorityType)
        {
            var storageService = new StorageService();
            var outboundLookup = storageService.GetUnsentOutboundRequests().ToLookup(o => o.IsHighPriority);

            return priorityType == PriorityType.Priority
                ? outboundLookup[true].ToArray()
                : outboundLookup[false].ToArray();
        }

        private enum PriorityType
        {
            Priority,
            NonPriority,
        }

        async Task StartSending(PriorityType priorityType)
        {
            try
            {
                // The token is already canceled before use. Any OperationCanceledException from
                // taking the lock is caught below, and the call then starts nothing.
                var ct = new System.Threading.CancellationToken(canceled: true);
                using (priorityType == PriorityType.Priority
                    ? await _stateService.PriorityExecutingLock.LockAsync(ct)
                    : await _stateService.NonPriorityExecutingLock.LockAsync(ct))
                {
                    if (priorityType == PriorityType.Priority)
                    {
                        // A null or completed task means no send of this priority is in progress.
                        // A running task is left alone, so a second loop is not started beside it.
                        if (_stateService.prioritySendTask?.IsCompleted ?? true)
                        {
                            _stateService.prioritySendTask = StartSendingOutbounds(PriorityType.Priority);
                        }
                    }
                    if (priorityType == PriorityType.NonPriority)
                    {
                        if (_stateService.nonPrioritySendTask?.IsCompleted ?? true)
                        {
                            _stateService.nonPrioritySendTask = StartSendingOutbounds(PriorityType.NonPriority);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Returns true once the queue holds nothing except requests that failed in this run.
        /// Returns false when the API is unreachable at the start or after a failed post, or when
        /// an exception is logged.
        /// </summary>
        async Task<bool> StartSendingOutbounds(PriorityType priorityType)
        {
            try
            {
                var apiService = new APIService<bool>();

                var isAPIReachable = await apiService.IsEndpointReachable(ApiEndPoint.TestConnection);
                if (!isAPIReachable)
                {
                    return false;
                }


                var outboundsToSend = GetLatestOutbounds(priorityType);
                // Ids that failed in this run are excluded from re-reads. Without this, a request
                // that keeps failing would be fetched again and the loop would not end.
                var failedIds = new HashSet<int>();
                // Loops until storage holds no unsent requests of this priority that have not
                // failed in this run. A failed post stops the loop when the API is also unreachable.
                while (outboundsToSend.Length > 0)
                {
                    for (int i = 0; i < outboundsToSend.Length; i++)
                    {
                        var outbound = outboundsToSend[i];

                        var success = await apiService.PostOutboundAsync(outbound.Endpoint, outbound, outbound.SendDriver);
                        if (!success)
                        {
                            // A failed post with the API still reachable moves on to the next
                            // request; it is tried again on the next run.
                            failedIds.Add(outbound.ID);
                            isAPIReachable = await apiService.IsEndpointReachable(ApiEndPoint.TestConnection);
                            if (!isAPIReachable)
                            {
                                return false;
                            }
                        }
                    }

                    // Re-reading storage picks up requests queued while this pass was posting.
                    // Example: if id 2 failed and the re-read returns ids 2 and 4, only 4 is sent
                    // in the next pass.
                    outboundsToSend = GetLatestOutbounds(priorityType).Where(o => !failedIds.Contains(o.ID)).ToArray();
                }

                return true;
            }
            catch (Exception ex)
            when (ex.LogAndCatch())
            {
                return false;
            }
        }
    }
}
