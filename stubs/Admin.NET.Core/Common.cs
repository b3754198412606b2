// Replacement for Admin.NET.Core's shared input and JSON helper types that the project uses.
using Newtonsoft.Json;

namespace Admin.NET.Core;

public class IdsInput
{
    public List<long> Ids { get; set; } = new();
}

/// <summary>Reads and writes a string value in camelCase, e.g. "MaterialNumber" as "materialNumber".</summary>
public class CamelCaseValueConverter : JsonConverter<string>
{
    public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
    {
        writer.WriteValue(ToCamelCase(value));
    }

    public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return ToCamelCase(reader.Value as string);
    }

    private static string ToCamelCase(string value)
    {
        return string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value[1..];
    }
}
