/*
 * Holds a device version and platform, and ToString inserts both values verbatim into a JSON-style
 * object string.
 */
using Newtonsoft.Json;

namespace fenrator.Models;

public class CheckVersion
{
    public string deviceVersion { get; set; }
    public string platform { get; set; }

    public override string ToString()
    {
        return $"{{ \"deviceVersion\":\"{deviceVersion}\", \"platform\":\"{platform}\" }}";
    }
}
