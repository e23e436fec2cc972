using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Quanotra.Auth;

/// <summary>
/// Parsings and extension methods for claim lists.
/// </summary>
public static class ClaimExtensions
{
	/// <summary>
	/// Returns the parsed enum value for the claim with the specified type. If no such claim
	/// exists, or its value is empty, returns the specified default instead.
	/// </summary>
	public static TEnum ParseClaim<TEnum>(this IEnumerable<Claim> claims, string type, TEnum defaultValue)
		where TEnum: struct
	{
		// GetClaim maps a missing claim to "", so a missing claim and an empty value both return
		// defaultValue. Parsing ignores case, and a value that names no member throws.
		string str = claims.GetClaim(type, "");
		if (string.IsNullOrEmpty(str))
		{
			return defaultValue;
		}
		return Enum.Parse<TEnum>(str, true);
	}

	/// <summary>
	/// Returns the parsed enum value for the claim with the specified type. If no such claim
	/// exists, or its value is empty, returns the specified default instead.
	/// </summary>
	public static TEnum ParseClaim<TEnum>(this IEnumerable<ScopedClaim> claims, string type, TEnum defaultValue)
		where TEnum : struct
	{
		string str = claims.GetClaim(type, "");
		if (string.IsNullOrEmpty(str))
		{
			return defaultValue;
		}
		return Enum.Parse<TEnum>(str, true);
	}

	/// <summary>
	/// Returns the claim value of claim with the specified type or the defaultValue
	/// if the type does not match.
	/// In other words, returns claims.GetClaim(type) ?? defaultValue
	/// </summary>
	public static string GetClaim(this IEnumerable<Claim> claims, string type, string defaultValue)
		=> GetClaim(claims, type) ?? defaultValue;

	/// <summary>
	/// Returns the claim value of claim with the specified type or the defaultValue
	/// if the type does not match.
	/// In other words, returns claims.GetClaim(type) ?? defaultValue
	/// </summary>
	public static string GetClaim(this ScopedClaims claims, string type, string defaultValue)
		=> claims?.Claims.GetClaim(type) ?? defaultValue;

	/// <summary>
	/// Returns the claim value of claim with the specified type or null
	/// if the type does not match.
	/// </summary>
	public static string GetClaim(this IEnumerable<Claim> claims, string type)
		=> claims.TryGetClaim(type, out var value) ? value : null;

	/// <summary>
	/// Returns the claim value of claim with the specified type or the defaultValue
	/// if the type does not match.
	/// In other words, returns claims.GetClaim(type) ?? defaultValue
	/// </summary>
	public static string GetClaim(this IEnumerable<ScopedClaim> claims, string type, string defaultValue)
		=> claims.GetClaim(type) ?? defaultValue;

	/// <summary>
	/// Returns the claim value of claim with the specified type or null
	/// if the type does not match.
	/// </summary>
	public static string GetClaim(this IEnumerable<ScopedClaim> claims, string type)
		=> claims.TryGetClaim(type, out var value) ? value : null;

	/// <summary>
	/// Returns the claim value of claim with the specified type or null
	/// if the type does not match.
	/// </summary>
	public static string GetClaim(this IEnumerable<ScopedClaim> claims, string type, ResourceScope scope)
		=> claims.TryGetClaim(type, scope, out var value) ? value : null;

	/// <summary>
	/// Tries to get the claim from the list that matches the requested type, and returns
	/// true if there was such a match, storing the claim value in value.
	/// </summary>
	public static bool TryGetClaim(this IEnumerable<Claim> claims, string type, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? value)
	{
		if (claims is null)
		{
			value = null;
			return false;
		}
		// When nothing matches, FirstOrDefault returns default(Claim), and IsEmpty detects it
		// because constructed claims always have a type. Types must match exactly, so "mail?" does
		// not match "mail". With duplicate types, the first one wins.
		var claim = claims.FirstOrDefault(x => x.Type == type);
		if (claim.IsEmpty())
		{
			value = null;
			return false;
		}
		value = claim.Value;
		return true;
	}

	/// <summary>
	/// Tries to get the claim from the list that matches the requested type, and returns
	/// true if there was such a match, storing the claim value in value.
	/// </summary>
	public static bool TryGetClaim(this IEnumerable<ScopedClaim> claims, string type, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? value)
	{
		if (claims is null)
		{
			value = null;
			return false;
		}
		// The claim's Filter is ignored here, so the first claim of this type is returned whatever
		// its scope.
		var claim = claims.FirstOrDefault(x => x.Claim.Type == type);
		if (claim is null)
		{
			value = null;
			return false;
		}
		value = claim.Claim.Value;
		return true;
	}

	/// <summary>
	/// Tries to get the claim from the list that matches the requested type, and returns
	/// true if there was such a match for the given scope, storing the claim value in value.
	/// </summary>
	public static bool TryGetClaim(this IEnumerable<ScopedClaim> claims, string type, ResourceScope scope, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? value)
	{
		if (claims is null)
		{
			value = null;
			return false;
		}
		// A claim with an empty Filter passes any scope, and a wildcard scope passes every filter.
		var claim = claims.FirstOrDefault(x => x.Claim.Type == type && x.Filter.IsSubsetOf(scope));
		if (claim is null)
		{
			value = null;
			return false;
		}
		value = claim.Claim.Value;
		return true;
	}

	/// <summary>
	/// Returns whether all the specified claims in match are set in the claims list, and that their value
	/// matches.
	/// </summary>
	public static bool All(this IEnumerable<Claim> claims, Claims match)
	{
		// A null or empty match is always satisfied, even when claims is null.
		if (match is null || match.IsEmpty())
		{
			return true;
		}
		if (claims is null)
		{
			return false;
		}
		// This counts distinct types, so each type in match is counted once however often it
		// appears in claims. Any claim of a matched type with a different value fails the test:
		// for match {role:admin}, the list [role:user, role:admin] returns false.
		var foundMatches = new HashSet<string>();
		foreach (var claim in claims)
		{
			if (match.TryGetClaim(claim.Type, out var value))
			{
				if (claim.Value != value) return false;
				foundMatches.Add(claim.Type);
			}
		}
		return foundMatches.Count == match.Count;
	}

	/// <summary>
	/// Indicates whether a claim with the specified type was found in the list.
	/// </summary>
	public static bool HasClaim(this IEnumerable<Claim> claims, string type)
		=> claims.TryGetClaim(type, out var _);

	/// <summary>
	/// Indicates whether a claim with the specified type was found in the list.
	/// </summary>
	public static bool HasClaim(this IEnumerable<ScopedClaim> claims, string type)
		=> claims.TryGetClaim(type, out var _);

	/// <summary>
	/// Indicates whether a claim with the specified type was found in the list that matches the specified scope.
	/// </summary>
	public static bool HasClaim(this IEnumerable<ScopedClaim> claims, string type, ResourceScope scope)
		=> claims.TryGetClaim(type, scope, out var _);

	/// <summary>
	/// Indicates whether a claim with the specified type and value was found in the list that matches the specified scope.
	/// </summary>
	public static bool HasClaim(this IEnumerable<ScopedClaim> claims, string type, string value, ResourceScope scope)
		=> claims.TryGetClaim(type, scope, out var value2) && value2 == value;

	/// <summary>
	/// Gets the resource scope from the claims list.
	/// </summary>
	public static ResourceScope GetScope(this IEnumerable<Claim> claims)
		=> ResourceScope.FromScope(claims.GetClaim("scope"));

	/// <summary>
	/// Gets the resource scope from the claims list.
	/// </summary>
	public static ResourceScope GetScope(this IEnumerable<ScopedClaim> claims)
		=> ResourceScope.FromScope(claims.GetClaim("scope"));

	/// <summary>
	/// Returns the default mail for the specified claim list, i.e. an email that this user can be reached at.
	/// This looks at the 'mail' and 'persona.mail' claims.
	/// </summary>
	public static string GetMail(this IEnumerable<ScopedClaim> claims)
		=> claims.GetClaims(ResourceScope.Empty, "mail", "persona.mail").FirstOrDefault() ?? "";

	/// <summary>
	/// Returns the mails for the specified claim list that match the specified scope.
	/// This looks at the 'mail' and 'persona.mail' claims.
	/// </summary>
	public static IEnumerable<string> GetMails(this IEnumerable<ScopedClaim> claims, ResourceScope scope)
	{
		if (scope is null) throw new ArgumentNullException(nameof(scope));
		return claims.GetClaims(scope, "mail", "persona.mail");
	}
	
	/// <summary>
	/// Returns any claims that match the given type from the specified list.
	/// </summary>
	public static IEnumerable<string> GetClaims(this IEnumerable<Claim> claims, params string[] types)
	{
		if (claims is null)
		{
			return ImmutableList<string>.Empty;
		}

		// The result is lazy and follows the order of claims, not the order of types.
		return claims.Where(x => types.Any(t => t == x.Type)).Select(x => x.Value);
	}

	/// <summary>
	/// Returns any claims that match the given type from the specified list.
	/// </summary>
	public static IEnumerable<string> GetClaims(this IEnumerable<ScopedClaim> claims, ResourceScope scope, params string[] types)
	{
		if (scope is null) throw new ArgumentNullException(nameof(scope));
		if (claims is null)
		{
			return ImmutableList<string>.Empty;
		}

		// Types are filtered before scope, and the sequence is evaluated lazily against the
		// current claims.
		return claims
			.Where(x => types.Any(t => t == x.Claim.Type))
			.FilterByScope(scope)
			.Select(x => x.Claim.Value);
	}

	/// <summary>
	/// Returns the claims filtered by the scopes list they include, with no requested scope selection.
	/// </summary>
	public static IEnumerable<ScopedClaim> FilterByScope(this ScopedClaims claims)
	{
		if (claims is null) throw new ArgumentNullException(nameof(claims));
		// With the empty scope, only claims whose Filter is empty pass.
		return claims.Claims.FilterByScope(ResourceScope.Empty);
	}

	/// <summary>
	/// Returns the claims filtered by the scopes list they include and the scope requested.
	/// </summary>
	public static IEnumerable<ScopedClaim> FilterByScope(this ScopedClaims claims, ResourceScope scope)
	{
		if (claims is null) throw new ArgumentNullException(nameof(claims));
		if (scope is null) throw new ArgumentNullException(nameof(scope));
		return claims.Claims.FilterByScope(scope);
	}

	/// <summary>
	/// Returns the claims filtered by the scopes list they include and the scope requested.
	/// </summary>
	public static IEnumerable<ScopedClaim> FilterByScope(this IEnumerable<ScopedClaim> claims, ResourceScope scope)
	{
		if (scope is null) throw new ArgumentNullException(nameof(scope));
		if (claims is null)
		{
			return ImmutableList<ScopedClaim>.Empty;
		}
		// Lazy: IsSubsetOf runs once per claim on each enumeration.
		return claims.Where(x => x.Filter.IsSubsetOf(scope));
	}

	/// <summary>
	/// Returns the claims without the scoping filters.
	/// </summary>
	public static IEnumerable<Claim> Flatten(this IEnumerable<ScopedClaim> claims)
		=> claims?.Select(x => x.Claim) ?? ImmutableList<Claim>.Empty;
}
