/*
 * Manages three fixed background job definitions and a GPS listener through Shiny managers that
 * are resolved once from DependencyService. One shared instance, created on first request, holds
 * the job list. The start, stop and run methods first look a job up by identifier, then register,
 * run or cancel it depending on whether it is already registered. Starting the GPS listener asks
 * for access first, and prompts for always-on location when access comes back Restricted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shiny;
using Shiny.Jobs;
using Shiny.Locations;

using fenrator.BackgroundJobs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace fenrator.ShinyServices;

public class BackgroundJobManagerService
{
    /// <summary>
    /// Set on the first GetInstance call and returned on every later call.
    /// </summary>
    private static BackgroundJobManagerService _instance;
    private readonly IJobManager _jobManager;
    private readonly IGpsManager _gpsManager;
    /// <summary>
    /// GetJobList returns this same list object, so changes a caller makes to it also change what
    /// StartAllJobs and StopAllJobs loop over.
    /// </summary>
    public readonly List<JobInfo> allJobs;

    public static readonly string dataSyncJobName = "BackgroundOfflineDataSync";
    public static readonly JobInfo dataSyncJobInfo = new(
        dataSyncJobName,
        typeof(BackgroundOfflineDataSyncJob),
        true,
        null,
        InternetAccess.Any,
        false,
        false,
        true
    );

    public static readonly string locationPingJobName = "BackgroundSendLocationPing";
    public static readonly JobInfo locationPingJobInfo = new(
        locationPingJobName,
        typeof(BackgroundSendLocationPingJob),
        true,
        null,
        InternetAccess.None,
        false,
        false,
        true
    );

    public static readonly string updateTripListJobName = "BackgroundUpdateTripList";
    public static readonly JobInfo updateTripListJobInfo = new(
        updateTripListJobName,
        typeof(BackgroundUpdateTripListJob),
        true,
        null,
        InternetAccess.Any,
        false,
        false,
        true
    );

    public BackgroundJobManagerService()
    {
        _jobManager = DependencyService.Get<IJobManager>();
        _gpsManager = DependencyService.Get<IGpsManager>();
        
        // This order is the order in which StartAllJobs and StopAllJobs handle the jobs.
        allJobs = new List<JobInfo> {
            dataSyncJobInfo, locationPingJobInfo, updateTripListJobInfo
        };
    }
    
    public static BackgroundJobManagerService GetInstance()
    {
        if (_instance == null) {
            _instance = new BackgroundJobManagerService();
        }
        
        return _instance;
    }

    public List<JobInfo> GetJobList()
    {
        return allJobs;
    }

    public async Task RunJob(JobInfo job)
    {
        JobInfo? j = _jobManager.GetJob(job.Identifier);
        if (j != null) {
            await _jobManager.Run(job.Identifier);
        } else {
            _jobManager.Register(job);
            await _jobManager.Run(job.Identifier);
            _jobManager.Cancel(job.Identifier);
        }
    }

    public void StartJob(JobInfo job)
    {
        JobInfo? j = _jobManager.GetJob(job.Identifier);
        // Skipping an already registered job makes repeated StartJob or StartAllJobs calls
        // harmless.
        if (j == null) {
            _jobManager.Register(job);
        }
    }

    public void StartAllJobs()
    {
        foreach (JobInfo job in allJobs) {
            StartJob(job);
        }
    }

    public void StopJob(JobInfo job)
    {
        JobInfo? j = _jobManager.GetJob(job.Identifier);
        if (j != null) {
            _jobManager.Cancel(job.Identifier);
        }
    }

    public void StopAllJobs()
    {
        foreach (JobInfo job in allJobs) {
            StopJob(job);
        }
    }

    public async Task<GpsRequest?> StartGPSListener()
    {
        try
        {
            GpsRequest? request = GpsRequest.Realtime(background: true);
            var result = await _gpsManager.RequestAccess(request);

            // The permission prompt's result is not rechecked, so the Restricted case still goes
            // on to start the listener.
            if (result == AccessState.Restricted)
            {
                await Permissions.RequestAsync<Permissions.LocationAlways>();
            }

            // Any state other than Available or Restricted returns null without starting a
            // listener.
            if (result != AccessState.Available && result != AccessState.Restricted)
            {
                return null;
            }

            await _gpsManager.StartListener(request);
            return _gpsManager.CurrentListener;
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
            // Only exceptions for which LogAndCatch returns true reach this null result; any
            // others propagate to the caller.
            return null;
        }
    }

    /// <summary>
    /// Stops only the GPS listener; registered jobs are left as they are.
    /// </summary>
    public async Task StopGPSListener()
    {
        await _gpsManager.StopListener();
    }
}
