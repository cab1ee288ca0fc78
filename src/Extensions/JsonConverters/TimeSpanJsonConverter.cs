/*
 * Converts TimeSpan values to and from a JSON object holding a single Ticks field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fenrator.Extensions.JsonConverters
{
  public class TimeSpanJsonConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      // Accepts any type, so it applies wherever it is attached.
      return true;
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
      // JObject.Load throws when the token is not an object, such as a plain "00:01:00" string.
      var jsonObject = JObject.Load(reader);

      // {"Ticks":600000000} yields one minute, since a second is 10,000,000 ticks. A missing or
      // non-numeric Ticks falls through to TimeSpan.Zero.
      if (jsonObject.ContainsKey("Ticks"))
      {
        if (long.TryParse(jsonObject["Ticks"]?.ToString() ?? string.Empty, out var ticks))
        {
          return new TimeSpan(ticks);
        }
      }
      
      return default(TimeSpan);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
      // Writes the object with a Ticks field that ReadJson reads back.
      var jsonObject = new JObject
      {
        { "Ticks", ((TimeSpan)value!).Ticks }
      };

      jsonObject.WriteTo(writer);
    }
  }
}
