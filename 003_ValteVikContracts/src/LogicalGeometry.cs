using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValteVik.Contracts;

/// <summary>Point in logical recording coordinates; JSON form [x, y].</summary>
[JsonConverter(typeof(LogicalPointJsonConverter))]
public readonly record struct LogicalPoint(double X, double Y);

/// <summary>Size in logical recording coordinates; JSON form [width, height].</summary>
[JsonConverter(typeof(LogicalSizeJsonConverter))]
public readonly record struct LogicalSize(double Width, double Height);

/// <summary>Rectangle in logical recording coordinates; JSON form [[x, y], [width, height]].</summary>
[JsonConverter(typeof(LogicalRectJsonConverter))]
public readonly record struct LogicalRect(double X, double Y, double Width, double Height);

internal static class LogicalPairJson
{
    public static (double, double) Read(ref Utf8JsonReader reader)
    {
        if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Expected a [a, b] pair.");
        reader.Read(); var a = reader.GetDouble();
        reader.Read(); var b = reader.GetDouble();
        if (!reader.Read() || reader.TokenType != JsonTokenType.EndArray) throw new JsonException("Expected a [a, b] pair.");
        return (a, b);
    }

    public static void Write(Utf8JsonWriter writer, double a, double b)
    {
        writer.WriteStartArray(); writer.WriteNumberValue(a); writer.WriteNumberValue(b); writer.WriteEndArray();
    }
}

public sealed class LogicalPointJsonConverter : JsonConverter<LogicalPoint>
{
    public override LogicalPoint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    { var (x, y) = LogicalPairJson.Read(ref reader); return new(x, y); }
    public override void Write(Utf8JsonWriter writer, LogicalPoint value, JsonSerializerOptions options) => LogicalPairJson.Write(writer, value.X, value.Y);
}

public sealed class LogicalSizeJsonConverter : JsonConverter<LogicalSize>
{
    public override LogicalSize Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    { var (w, h) = LogicalPairJson.Read(ref reader); return new(w, h); }
    public override void Write(Utf8JsonWriter writer, LogicalSize value, JsonSerializerOptions options) => LogicalPairJson.Write(writer, value.Width, value.Height);
}

public sealed class LogicalRectJsonConverter : JsonConverter<LogicalRect>
{
    public override LogicalRect Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Expected [[x, y], [width, height]].");
        reader.Read(); var (x, y) = LogicalPairJson.Read(ref reader);
        reader.Read(); var (w, h) = LogicalPairJson.Read(ref reader);
        if (!reader.Read() || reader.TokenType != JsonTokenType.EndArray) throw new JsonException("Expected [[x, y], [width, height]].");
        return new(x, y, w, h);
    }

    public override void Write(Utf8JsonWriter writer, LogicalRect value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        LogicalPairJson.Write(writer, value.X, value.Y);
        LogicalPairJson.Write(writer, value.Width, value.Height);
        writer.WriteEndArray();
    }
}
