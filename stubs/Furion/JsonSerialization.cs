// Replacement for Furion's JSON helper, over Newtonsoft.Json so [JsonConverter] attributes apply.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Furion.JsonSerialization;

public static class JSON
{
    /// <summary>Whether the text is JSON; an empty text counts as valid only when allowEmpty.</summary>
    public static bool IsValid(string jsonString, bool allowEmpty = false)
    {
        if (string.IsNullOrWhiteSpace(jsonString)) return allowEmpty;
        try
        {
            JToken.Parse(jsonString);
            return true;
        }
        catch (JsonReaderException)
        {
            return false;
        }
    }

    public static T Deserialize<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json);
    }

    public static string Serialize(object value)
    {
        return JsonConvert.SerializeObject(value);
    }
}
