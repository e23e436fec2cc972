/*
 * Tests Claim parsing, text form, validation, the optional-type marker and the empty claim. It
 * also covers the Claims collection: its tab-separated round trip and its immutable updates,
 * removals and dictionary conversions. Several asserts use Assert.Same to pin down when an
 * operation hands back an existing instance instead of a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Xunit;

namespace Quanotra.Auth.Tests;

public class ClaimTests
{
	[Fact]
	public void Claim_ParsesWritesBackAndCompares()
	{
		// Parse splits at the first colon only, so the value keeps its later colons.
		var claim = Claim.Parse("mail:a@b.c:home");

		Assert.Equal("mail", claim.Type);
		Assert.Equal("a@b.c:home", claim.Value);
		Assert.Equal("mail:a@b.c:home", claim.ToString());
		Assert.True(claim == new Claim("mail", "a@b.c:home"));
		Assert.True(claim != new Claim("mail", "a@b.c"));
	}

	[Fact]
	public void Claim_RefusesInvalidTypesAndValues()
	{
		// Both a null and an empty type throw ArgumentNullException.
		Assert.Throws<ArgumentNullException>(() => new Claim(null, "x"));
		Assert.Throws<ArgumentNullException>(() => new Claim("", "x"));
		Assert.Throws<ArgumentNullException>(() => new Claim("sub", null));
		// A colon in the type, or a tab in the value, would break the "type:value" and
		// tab-separated text form, so each is refused with FormatException, as are CR and LF.
		Assert.Throws<FormatException>(() => new Claim("a:b", "x"));
		Assert.Throws<FormatException>(() => new Claim("sub", "a\tb"));
		Assert.Throws<FormatException>(() => new Claim("sub", "a\rb"));
		Assert.Throws<FormatException>(() => new Claim("sub", "a\nb"));
		// Text with no colon, or with nothing before the colon, is a FormatException.
		Assert.Throws<FormatException>(() => Claim.Parse("sub"));
		Assert.Throws<FormatException>(() => Claim.Parse(":42"));
	}

	[Fact]
	public void Claim_OptionalTypesAndTheEmptyClaim()
	{
		// MakeOptional appends "?" to the type, and a second call changes nothing; GetType strips
		// the marker if present.
		var optional = new Claim("mail", "a@b.c").MakeOptional();

		Assert.Equal("mail?", optional.Type);
		Assert.True(optional.IsOptional());
		Assert.Equal(optional, optional.MakeOptional());
		Assert.Equal("mail", Claim.GetType("mail?"));
		Assert.Equal("mail", Claim.GetType("mail"));
		Assert.True(Claim.Empty.IsEmpty());
		Assert.True(Claim.Empty.MakeOptional().IsEmpty());
		// The shared Empty equals default(Claim); a claim with an empty value is not empty but has
		// no value.
		Assert.Equal(Claim.Empty, default(Claim));
		Assert.False(new Claim("sub", "").IsEmpty());
		Assert.False(new Claim("sub", "").HasValue());
	}

	[Fact]
	public void Claims_ParseAndToStringRoundTrip()
	{
		var claims = Claims.Parse("sub:42\tmail:a@b.c");

		Assert.Equal(2, claims.Count);
		Assert.Equal(new Claim("mail", "a@b.c"), claims[1]);
		Assert.Equal("sub:42\tmail:a@b.c", claims.ToString());
		// Parsing empty text returns the shared Empty instance instead of a new collection.
		Assert.Same(Claims.Empty, Claims.Parse(""));
		Assert.True(Claims.Parse("").IsEmpty());
	}

	[Fact]
	public void Claims_AddOrUpdateRemoveExceptAndCopyTo()
	{
		var claims = Claims.From("sub:42", "mail:a@b.c");

		// Updating an existing type keeps its position, while a new type is appended at the end.
		var updated = claims.AddOrUpdate("sub", "43").AddOrUpdate("role", "admin");
		Assert.Equal("sub:43\tmail:a@b.c\trole:admin", updated.ToString());
		// Setting a type to the value it already has returns the same instance.
		Assert.Same(claims, claims.AddOrUpdate("sub", "42"));
		Assert.Equal("sub:42\tmail:x@y.z", claims.AddOrUpdate(Claims.From(new Claim("mail", "x@y.z"))).ToString());

		Assert.Equal("mail:a@b.c", claims.Remove("sub").ToString());
		Assert.Same(claims, claims.Remove("role"));
		// Removing the last claim yields the shared Empty, and removing an absent type returns the
		// receiver unchanged.
		Assert.Same(Claims.Empty, Claims.From("sub:42").Remove("sub"));
		Assert.Equal(new[] { new Claim("mail", "a@b.c") }, claims.Except(ImmutableHashSet.Create("sub")));

		var dict = new Dictionary<string, string>();
		claims.CopyTo(dict);
		Assert.Equal("42", dict["sub"]);
		// Here the dictionary round trip keeps both claims and their order.
		Assert.Equal(claims.ToString(), Claims.From(dict).ToString());
	}
}
