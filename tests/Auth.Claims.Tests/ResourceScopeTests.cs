/*
 * Tests ResourceScope building from a string or from tokens, its set operations, and the rules for
 * the empty and wildcard scopes. It also tests ResourceScopes, a list of scopes separated by "∙",
 * and how a scope is derived from a WebToken's scope claim. Several asserts use Assert.Same to
 * require that an operation returns one of its operands unchanged.
 */
using Xunit;

namespace Quanotra.Auth.Tests;

public class ResourceScopeTests
{
	[Fact]
	public void ResourceScope_FromStringAndFromTokens()
	{
		// Scope keeps the tokens in the order given, while equality compares them as sets, so both
		// builds are equal.
		var fromString = ResourceScope.FromScope("openid profile");
		var fromTokens = ResourceScope.FromScope("profile", "openid");

		Assert.Equal("openid profile", fromString.Scope);
		Assert.Equal(new[] { "openid", "profile" }, fromString.Tokens);
		Assert.Equal("profile openid", fromTokens.Scope);
		Assert.True(fromTokens.Set.SetEquals(new[] { "openid", "profile" }));
		Assert.True(fromString.ContainsToken("profile"));
		Assert.False(fromString.ContainsToken("admin"));
		Assert.Equal(fromString, fromTokens);
		Assert.NotEqual(fromString, ResourceScope.FromScope("openid"));
	}

	[Fact]
	public void ResourceScope_SubsetContainsIntersectUnion()
	{
		var openid = ResourceScope.FromScope("openid");
		var both = ResourceScope.FromScope("openid profile");

		Assert.True(openid.IsSubsetOf(both));
		Assert.False(both.IsSubsetOf(openid));
		Assert.True(both.Contains(openid));
		Assert.False(openid.Contains(both));
		// Intersect keeps only the shared tokens: "openid profile" and "admin openid" share just
		// "openid".
		Assert.Equal("openid", both.Intersect(ResourceScope.FromScope("admin openid")).Scope);
		Assert.True(both.Intersect(ResourceScope.FromScope("admin")).IsEmpty());
		// Union keeps the receiver's tokens first and appends the new ones: "openid profile" plus
		// "admin openid" gives "openid profile admin".
		Assert.Equal("openid profile admin", both.Union(ResourceScope.FromScope("admin openid")).Scope);
	}

	[Fact]
	public void ResourceScope_EmptyAndWildcardRules()
	{
		var openid = ResourceScope.FromScope("openid");

		// FromScope treats "-" as empty, but the constructor keeps "-" as its Scope text.
		Assert.True(ResourceScope.FromScope("-").IsEmpty());
		Assert.True(new ResourceScope("").IsEmpty());
		Assert.Equal("-", new ResourceScope("-").Scope);
		Assert.Empty(ResourceScope.Empty.Tokens);
		// The empty scope is a subset of every scope and contained in every scope, and a union
		// with it returns the receiver itself.
		Assert.True(ResourceScope.Empty.IsSubsetOf(openid));
		Assert.False(openid.IsSubsetOf(ResourceScope.Empty));
		Assert.True(openid.Contains(ResourceScope.Empty));
		Assert.Same(openid, openid.Union(ResourceScope.Empty));

		// "*" contains any token and any scope, but a plain scope does not contain it. Intersect
		// with the wildcard returns the other operand, and union returns the wildcard.
		var wildcard = ResourceScope.FromScope("*");
		Assert.True(wildcard.IsWildcard());
		Assert.True(wildcard.ContainsToken("admin"));
		Assert.True(wildcard.Contains(openid));
		Assert.False(openid.Contains(wildcard));
		Assert.True(openid.IsSubsetOf(wildcard));
		Assert.False(wildcard.Equals(null));
		Assert.NotEqual(wildcard, openid);
		Assert.Same(openid, wildcard.Intersect(openid));
		Assert.Same(wildcard, openid.Union(wildcard));
	}

	[Fact]
	public void ResourceScopes_ParseMatchAndWriteBack()
	{
		// "∙" splits the text into the scopes "openid" and "admin profile".
		var scopes = ResourceScopes.FromScopes("openid∙admin profile");

		Assert.Equal(2, scopes.Scopes.Count);
		Assert.Equal("openid∙admin profile", scopes.ToString());
		// IsSubsetOf and Contains pass when some member scope matches. "admin profile" is a subset
		// of "profile admin" and contains "admin", while no member is a subset of "profile" or
		// contains "mail".
		Assert.True(scopes.IsSubsetOf(ResourceScope.FromScope("profile admin")));
		Assert.False(scopes.IsSubsetOf(ResourceScope.FromScope("profile")));
		Assert.True(scopes.Contains(ResourceScope.FromScope("admin")));
		Assert.False(scopes.Contains(ResourceScope.FromScope("mail")));
		// The empty member is written as "-".
		Assert.Equal("openid∙-", ResourceScopes.FromScopes(ResourceScope.FromScope("openid"), ResourceScope.Empty).ToString());
	}

	[Fact]
	public void ResourceScopes_EmptySetRules()
	{
		// Empty text yields the shared Empty set, which counts as a subset of and as containing
		// only the empty scope.
		var empty = ResourceScopes.FromScopes("");

		Assert.Same(ResourceScopes.Empty, empty);
		Assert.True(empty.IsSubsetOf(ResourceScope.Empty));
		Assert.True(empty.Contains(ResourceScope.Empty));
		Assert.False(empty.Contains(ResourceScope.FromScope("openid")));
	}

	[Fact]
	public void WebToken_ScopeComesFromItsScopeClaim()
	{
		var token = new WebToken(Claims.Parse("sub:42\tscope:openid profile"));

		// The scope is taken from the token's "scope" claim, and a token with no claims gets the
		// empty scope.
		var scope = ResourceScope.FromScope(token);

		Assert.Equal(new[] { "openid", "profile" }, scope.Tokens);
		Assert.True(ResourceScope.FromScope(new WebToken(Claims.Empty)).IsEmpty());
	}
}
