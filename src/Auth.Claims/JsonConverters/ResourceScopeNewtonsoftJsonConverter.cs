using System;
using Newtonsoft.Json;

namespace Quanotra.Auth.JsonConverters;

/// <summary>
/// Newtonsoft.Json converter writing a <see cref="ResourceScope"/> as the JSON string of its <see cref="ResourceScope.Scope"/>.
/// </summary>
public sealed class ResourceScopeNewtonsoftJsonConverter : JsonConverter<ResourceScope>
{
	/// <summary>
	/// Reads a scope from a JSON string, or null from a JSON null.
	/// </summary>
	public override ResourceScope? ReadJson(JsonReader reader, Type objectType, ResourceScope? existingValue, bool hasExistingValue, JsonSerializer serializer)
		=> reader.TokenType == JsonToken.Null ? null : ResourceScope.FromScope((string)reader.Value);

	/// <summary>
	/// Writes the scope as a JSON string.
	/// </summary>
	public override void WriteJson(JsonWriter writer, ResourceScope? value, JsonSerializer serializer)
		=> writer.WriteValue(value.Scope);
}
