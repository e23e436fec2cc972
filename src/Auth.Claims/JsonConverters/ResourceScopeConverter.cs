using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quanotra.Auth.JsonConverters;

/// <summary>
/// System.Text.Json converter writing a <see cref="ResourceScope"/> as the JSON string of its <see cref="ResourceScope.Scope"/>.
/// </summary>
public sealed class ResourceScopeConverter : JsonConverter<ResourceScope>
{
	/// <summary>
	/// Reads a scope from a JSON string.
	/// </summary>
	public override ResourceScope Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		=> ResourceScope.FromScope(reader.GetString());

	/// <summary>
	/// Writes the scope as a JSON string.
	/// </summary>
	public override void Write(Utf8JsonWriter writer, ResourceScope value, JsonSerializerOptions options)
		=> writer.WriteStringValue(value.Scope);
}
