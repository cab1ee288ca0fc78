using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using fenrator.Constants;
using fenrator.Services.API;
using fenrator.Services.Storage;
using fenrator.Utilities;

namespace fenrator.Models;

/// <summary>
/// Vehicle checklist item list; built only through LoadFromApiAsync.
/// </summary>
public class Checklist
{
    private Checklist(IEnumerable<string> items)
    {
        this.Items = items;
    }

    /// <summary>
    ///     Gets the checklist items.
    /// </summary>
    public IEnumerable<string> Items { get; }

    /// <summary>
    ///     Loads the checklist items from the API, falling back to the cached copy, and returns the checklist.
    /// </summary>
    /// <param name="apiService">The API service.</param>
    /// <param name="authToken">The authentication token.</param>
    /// <param name="storageService">The storage service.</param>
    /// <returns>The loaded checklist.</returns>
    public static async Task<Checklist> LoadFromApiAsync(
        APIService<string> apiService,
        string authToken,
        IStorageService storageService = null)
    {
        // The checklist is never null: on error, a missing source or a JSON null it stays empty.
        var checklistItems = new List<string>();
        
        try
        {
            // Without a supplied storage service a new StorageService is created, so callers may
            // pass only the API arguments.
            storageService ??= new StorageService();
            // A null API result, such as a failed call, falls back to the cached JSON; an
            // exception skips the fallback and goes to the catch.
            string checklistJson = await GetChecklistStringFromApi(apiService, authToken) ??
                                   GetChecklistStringFromCache(storageService);

            if (checklistJson != null)
            {
                var jArr = JArray.Parse(checklistJson);

                // Expects a JSON array of strings; ToObject may yield null, which the next line
                // replaces.
                checklistItems = jArr.ToObject<string[]>()?.ToList();
                checklistItems ??= new List<string>(0);
                // The value is written back, even when it came from the cache, only once it has
                // parsed, so invalid JSON never replaces a valid cached copy.
                PutChecklistStringInCache(storageService, checklistJson);
            }
            else
            {
                checklistItems = new List<string>(0);
            }
        }
        catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
        {
        }

        return new Checklist(checklistItems);
    }

    private static async Task<string> GetChecklistStringFromApi(APIService<string> apiService,
                                                                string authToken)
    {
        return await apiService.GetSingleAsync(ApiEndPoint.GetVehicleChecklist, new Authentication {token = authToken});
    }

    private static string GetChecklistStringFromCache(IStorageService storageService)
    {
        string checklistJson = storageService.GetStringSetting(CodeSettingKey.ChecklistCacheKey);

        // A blank cached value counts as absent so that empty text is never parsed.
        if (Util.IsNullOrBlank(checklistJson))
        {
            return null;
        }

        return checklistJson;
    }

    private static int PutChecklistStringInCache(IStorageService storageService, string checklistJson)
    {
        return storageService.SetProperty(CodeSettingKey.ChecklistCacheKey, checklistJson);
    }
}
