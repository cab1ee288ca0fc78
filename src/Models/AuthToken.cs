/*
 * Wraps an immutable token string that serializes under the JSON name token.
 */
using Newtonsoft.Json;

namespace fenrator.Models;

public readonly struct AuthToken
{
    public AuthToken(string value)
    {
        Value = value;
    }

    [JsonProperty("token")]
    public string Value { get; }
}
