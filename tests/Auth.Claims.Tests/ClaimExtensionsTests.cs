/*
 * Tests the claim query extensions on a flat Claims list and on a ScopedClaims list. In a
 * ScopedClaims list each claim carries a filter scope that the requested scope must cover before
 * the claim counts. The static Profile, AdminProfile and Scoped fixtures are shared across the
 * tests and must stay in step with the counts and orders the assertions expect.
 */
using System.Collections.Immutable;
using System.Linq;
using Xunit;

namespace Quanotra.Auth.Tests;

public class ClaimExtensionsTests
{
	/// <summary>
	/// Target type for ParseClaim: the claim text "Admin" maps to Role.Admin, and a missing claim
	/// gives the supplied default.
	/// </summary>
	private enum Role { None, User, Admin }

	private static readonly ResourceScope Profile = ResourceScope.FromScope("profile");
	private static readonly ResourceScope AdminProfile = ResourceScope.FromScope("admin profile");

	/// <summary>
	/// Two claims have an empty filter and are always visible, one needs "profile" and one needs
	/// "admin". So an empty request sees 2 claims, Profile sees 3 and AdminProfile sees all 4.
	/// </summary>
	private static readonly ScopedClaims Scoped = new(ImmutableList.Create(
		new ScopedClaim(new Claim("mail", "public@b.c"), ResourceScope.Empty),
		new ScopedClaim(new Claim("persona.mail", "private@b.c"), Profile),
		new ScopedClaim(new Claim("role", "admin"), ResourceScope.FromScope("admin")),
		new ScopedClaim(new Claim("scope", "openid"), ResourceScope.Empty)));

	[Fact]
	public void ClaimList_Queries()
	{
		var claims = Claims.Parse("sub:42\trole:Admin\tmail:a@b.c\tscope:openid profile");

		Assert.Equal("42", claims.GetClaim("sub"));
		Assert.Null(claims.GetClaim("name"));
		Assert.Equal("anon", claims.GetClaim("name", "anon"));
		Assert.True(claims.TryGetClaim("mail", out var mail));
		Assert.Equal("a@b.c", mail);
		Assert.False(claims.HasClaim("name"));
		Assert.Equal(Role.Admin, claims.ParseClaim("role", Role.None));
		Assert.Equal(Role.User, claims.ParseClaim("name", Role.User));
		// Values come back in the order the types are requested (mail, then sub), not in the order
		// the claims were parsed.
		Assert.Equal(new[] { "42", "a@b.c" }, claims.GetClaims("mail", "sub"));
		Assert.Equal("openid profile", claims.GetScope().Scope);
	}

	[Fact]
	public void ClaimList_AllMatchesEveryTypeAndValue()
	{
		var claims = Claims.Parse("sub:42\trole:admin");

		// All holds only when every claim in the argument is present with the same type and value.
		// An empty argument therefore always passes.
		Assert.True(claims.All(Claims.From("role:admin")));
		Assert.True(claims.All(Claims.Empty));
		Assert.False(claims.All(Claims.From("role:user")));
		Assert.False(claims.All(Claims.From("role:admin", "mail:a@b.c")));
		// Repeating role:admin in the receiver does not make up for the missing mail claim.
		Assert.False(Claims.Parse("role:admin\trole:admin").All(Claims.From("role:admin", "mail:a@b.c")));
	}

	[Fact]
	public void ScopedClaims_QueriesForAScope()
	{
		var list = Scoped.Claims;

		Assert.Null(list.GetClaim("role", ResourceScope.Empty));
		Assert.False(list.HasClaim("role", Profile));
		Assert.True(list.HasClaim("role", "admin", AdminProfile));
		Assert.True(list.TryGetClaim("persona.mail", Profile, out var mail));
		Assert.Equal("private@b.c", mail);
		// Queries without a scope argument are not filtered, so the admin-only role claim is
		// returned.
		Assert.Equal("admin", list.GetClaim("role"));
		Assert.Equal("none", Scoped.GetClaim("name", "none"));
		Assert.Equal("public@b.c", list.GetMail());
		Assert.Equal(new[] { "public@b.c" }, list.GetMails(ResourceScope.Empty));
		// With the Profile scope the value of the persona.mail claim is returned as well, after
		// the public mail.
		Assert.Equal(new[] { "public@b.c", "private@b.c" }, list.GetMails(Profile));
		Assert.Equal(new[] { "mail", "scope" }, Scoped.FilterByScope().Select(x => x.Claim.Type));
		Assert.Equal(3, Scoped.FilterByScope(Profile).Count());
		Assert.Equal(4, Scoped.FilterByScope(AdminProfile).Count());
		Assert.Equal(new[] { "admin" }, list.GetClaims(AdminProfile, "role"));
		// Flatten keeps the list order, so index 2 is the third fixture entry, the role claim.
		Assert.Equal("role:admin", list.Flatten().ElementAt(2).ToString());
		Assert.Equal(Role.Admin, list.ParseClaim("role", Role.None));
		Assert.Equal("openid", list.GetScope().Scope);
	}
}
