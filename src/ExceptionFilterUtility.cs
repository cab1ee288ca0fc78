/*
 * Helpers for catch-when filters that log an exception through Serilog and return true to swallow
 * it or false to let it propagate. Each helper claims a per-thread entry in a concurrent
 * dictionary before it logs. If a helper is entered again on the same thread while that entry is
 * held, it skips logging but still returns its fixed result. The detailed variant adds device
 * data, and any failure while gathering that data is sent back through the plain variant.
 */
using System;
using System.Collections.Concurrent;
using Serilog;
using fenrator.Services;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace fenrator;

public static class ExceptionFilterUtility
{
    private static ConcurrentDictionary<int, bool> threadsInErrorHandlingState = new ConcurrentDictionary<int, bool>();

    public static bool ExecuteAndCatch(Action action)
    {
        var threadId = Environment.CurrentManagedThreadId;

        // TryAdd fails while this thread already holds an entry, so a nested call skips the
        // action. The finally removes the entry even when the action throws, so later calls on
        // this thread log again.
        if (threadsInErrorHandlingState.TryAdd(threadId, false))
        {
            try
            {
                action();
            }
            finally
            {
                threadsInErrorHandlingState.Remove(threadId, out var _);
            }
        }
        return true;
    }

    public static bool ExecuteAndDoNotCatch(Action action)
    {
        var threadId = Environment.CurrentManagedThreadId;

        if (threadsInErrorHandlingState.TryAdd(threadId, false))
        {
            try
            {
                action();
            }
            finally
            {
                threadsInErrorHandlingState.Remove(threadId, out var _);
            }
        }
        return false;
    }

    //return true to catch (ignore) this exception
    public static bool LogAndCatch(this Exception ex)
    {
        return ExecuteAndCatch(() =>
        {
            LogException(ex);
        });
    }

    public static bool LogDetailAndCatch(this Exception ex)
    {
        // The async lambda is converted to Action, so it returns at its first incomplete await.
        // The thread entry is then removed before the detailed log has finished.
        return ExecuteAndCatch(async () =>
        {
            await LogDetailExceptionAsync(ex);
        });
    }

    //return false to let this exception propagate
    public static bool LogAndDoNotCatch(Exception ex)
    {
        return ExecuteAndDoNotCatch(() =>
        {
            LogException(ex);
        });
    }

    private static void LogException(Exception ex)
    {
        var properties = new List<object>();
        // When the helper returns null, the exception's full text becomes the message. The
        // properties the helper adds serve as the message template's arguments.
        var message = LogDetailHelper.AppendExceptionDetailToMessage(ex, properties, null) ?? ex.ToString();
        Log.Logger.Error(ex, message, properties.ToArray());
    }

    private static async Task LogDetailExceptionAsync(Exception ex)
    {
        // Errors while collecting device or exception details are logged through the plain path
        // and swallowed here, because no caller awaits this task.
        try
        {
            var properties = new List<object>();
            var message = await LogDetailHelper.AppendDeviceAndExceptionDetailToMessageAsync(ex, properties, null);
            Log.Logger.Error(ex, message, properties.ToArray());
        }
        catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
        {
        }
    }
}
