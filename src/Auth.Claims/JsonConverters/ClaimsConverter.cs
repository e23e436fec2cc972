using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quanotra.Auth.JsonConverters;

/// <summary>
/// System.Text.Json converter writing <see cref="Claims"/> as a JSON object of claim type to claim value.
/// </summary>
public sealed class ClaimsConverter : JsonConverter<Claims>
{
	/// <summary>
	/// Reads the claims from a JSON object.
	/// </summary>
	public override Claims Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		=> Claims.From(JsonSerializer.Deserialize<Dictionary<string, string>>(ref reader, options));

	/// <summary>
	/// Writes the claims as a JSON object.
	/// </summary>
	public override void Write(Utf8JsonWriter writer, Claims value, JsonSerializerOptions options)
	{
		// Going through a plain dictionary writes one JSON property per claim type, the shape the
		// JSON tests compare against.
		var dict = new Dictionary<string, string>();
		value.CopyTo(dict);
		// Passing the options on keeps the caller's settings for the nested object.
		JsonSerializer.Serialize(writer, dict, options);
	}
}
