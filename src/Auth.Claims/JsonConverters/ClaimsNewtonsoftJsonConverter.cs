using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quanotra.Auth.JsonConverters;

/// <summary>
/// Newtonsoft.Json converter writing <see cref="Claims"/> as a JSON object of claim type to claim value.
/// </summary>
public sealed class ClaimsNewtonsoftJsonConverter : JsonConverter<Claims>
{
	/// <summary>
	/// Reads the claims from a JSON object, or null from a JSON null.
	/// </summary>
	public override Claims? ReadJson(JsonReader reader, Type objectType, Claims? existingValue, bool hasExistingValue, JsonSerializer serializer)
		=> reader.TokenType == JsonToken.Null ? null : Claims.From(serializer.Deserialize<Dictionary<string, string>>(reader));

	/// <summary>
	/// Writes the claims as a JSON object.
	/// </summary>
	public override void WriteJson(JsonWriter writer, Claims? value, JsonSerializer serializer)
	{
		// Writes the same object shape as the System.Text.Json converter, so both libraries
		// produce the string the tests expect.
		var dict = new Dictionary<string, string>();
		value.CopyTo(dict);
		// The serializer carries the caller's settings into the nested object.
		serializer.Serialize(writer, dict);
	}
}
