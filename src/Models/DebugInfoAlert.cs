/*
 * Holds a list of debug info strings; the list stays null until assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using fenrator.Constants;
using fenrator.Services.API;
using fenrator.Utilities;

namespace fenrator.Models;

public class DebugInfoAlert
{
    public List<string> debugInfoItems { get; set; }
}
