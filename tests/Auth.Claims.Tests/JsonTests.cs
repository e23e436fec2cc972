/*
 * Checks that a class holding Claims and ResourceScope produces the same JSON under
 * System.Text.Json and Newtonsoft.Json, and reads back equal values. No converters are passed to
 * the serializer calls, so the expected text depends on the converters the two types select for
 * themselves.
 */
using Xunit;

namespace Quanotra.Auth.Tests;

public class JsonTests
{
	public sealed class Grant
	{
		public Claims Claims { get; set; }
		public ResourceScope Scope { get; set; }
	}

	private static readonly Grant Sample = new()
	{
		Claims = Claims.Parse("sub:42\tmail:a@b.c"),
		Scope = ResourceScope.FromScope("openid profile"),
	};

	/// <summary>
	/// Claims become an object of type to value in claim order, and the scope becomes its plain
	/// string.
	/// </summary>
	private const string Expected = """{"Claims":{"sub":"42","mail":"a@b.c"},"Scope":"openid profile"}""";

	[Fact]
	public void SystemTextJson_WritesAndReadsBackThroughTheAttributes()
	{
		var json = System.Text.Json.JsonSerializer.Serialize(Sample);
		var read = System.Text.Json.JsonSerializer.Deserialize<Grant>(json);

		Assert.Equal(Expected, json);
		Assert.Equal(Sample.Claims, read.Claims);
		Assert.Equal(Sample.Scope, read.Scope);
		// The text "-" reads back as an empty scope.
		Assert.True(System.Text.Json.JsonSerializer.Deserialize<ResourceScope>("\"-\"").IsEmpty());
	}

	[Fact]
	public void NewtonsoftJson_WritesAndReadsBackThroughTheAttributes()
	{
		var json = Newtonsoft.Json.JsonConvert.SerializeObject(Sample);
		var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Grant>(json);

		Assert.Equal(Expected, json);
		Assert.Equal(Sample.Claims, read.Claims);
		Assert.Equal(Sample.Scope, read.Scope);
		// A JSON null for Claims reads back as null rather than an empty collection.
		Assert.Null(Newtonsoft.Json.JsonConvert.DeserializeObject<Grant>("""{"Claims":null,"Scope":null}""").Claims);
	}
}
