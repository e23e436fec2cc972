using Quanotra.Auth.JsonConverters;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;

namespace Quanotra.Auth;

/// <summary>
/// Represents an OAuth resource scope, that is a list of one or more OAuth RequestedScopes.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(ResourceScopeNewtonsoftJsonConverter))]
[System.Text.Json.Serialization.JsonConverter(typeof(ResourceScopeConverter))]
public sealed class ResourceScope : IEquatable<ResourceScope>
{
	/// <summary>
	/// The empty scope
	/// </summary>
	public const string EmptyScope = "-";

	/// <summary>
	/// The wildcard scope indicates all scopes.
	/// </summary>
	public const string WildcardScope = "*";

	/// <summary>
	/// Each constructor sets either scope or tokens. The other representation, and set, are filled
	/// lazily on first use, which is why these fields are not readonly.
	/// </summary>
	private string scope;
	private string[] tokens;
	private ImmutableHashSet<string> set;

	/// <summary>
	/// Returns an empty scope.
	/// </summary>
	public static readonly ResourceScope Empty = new();

	/// <summary>
	/// Returns a wildcard scope, which indicates all scopes.
	/// </summary>
	public static readonly ResourceScope Wildcard = FromScope(WildcardScope);

	private ResourceScope()
	{
		scope = "";
		tokens = Array.Empty<string>();
		set = ImmutableHashSet<string>.Empty;
	}

	public ResourceScope(string scope)
	{
		// "" and "-" both mean the empty scope and are stored as "".
		if (string.IsNullOrEmpty(scope) || scope == EmptyScope)
		{
			this.scope = "";
		}
		else
		{
			this.scope = scope;
		}
		tokens = null;
		set = null;
	}

	public ResourceScope(IEnumerable<string> tokens)
	{
		scope = null;
		// Tokens are kept as given, including duplicates, while set holds each token once.
		this.tokens = tokens.ToArray();
		set = this.tokens.ToImmutableHashSet();
	}

	/// <summary>
	/// Returns the list of request scopes this scope is composed of, which is guaranteed
	/// to be in the order the scopes were defined in.
	/// Thus meaning that `scope.Scope == string.Join(' ', scope.Tokens)`.
	/// </summary>
	public IReadOnlyList<string> Tokens => IsEmpty() ? ImmutableList<string>.Empty : (this.tokens ?? this.PopulateTokens());

	/// <summary>
	/// Returns the set of request scopes this scope is composed of. This contains the
	/// exact same elements as in <see cref="Tokens"/>.
	/// To test for a request scope, it is
	/// recommended to use this version of the set rather than the list, because
	/// checking for membership will be faster.
	/// See <see cref="ContainsToken"/> to check for membership ease-of-use.
	/// </summary>
	public ImmutableHashSet<string> Set => IsEmpty()
		? ImmutableHashSet<string>.Empty
		: this.set ?? this.PopulateSet();

	/// <summary>
	/// Returns a new string that contains all the scopes in the scope string separated by a space.
	/// Use `Tokens` to obtain the list of all contained scopes, which is frequently easier
	/// and faster.
	/// </summary>
	public string Scope => this.IsEmpty()
		? EmptyScope
		: this.scope ?? this.PopulateScope();

	/// <summary>
	/// Tests if this instance contains no scopes, returns true. Return false otherwise.
	/// </summary>
	public bool IsEmpty()
	{
		// tokens is checked first because a scope built from tokens has a null scope string.
		if (this.tokens is not null)
		{
			return this.tokens.Length == 0;
		}
		return string.IsNullOrEmpty(this.scope);
	}

	/// <summary>
	/// Tests if this instance has the wildcard scope.
	/// </summary>
	public bool IsWildcard()
		=> Scope == WildcardScope;

	/// <summary>
	/// Tests if this instance contains the specified token scope.
	/// </summary>
	public bool ContainsToken(string token)
		=> IsWildcard() || this.Set.Contains(token);

	/// <summary>
	/// Tests if this instance is a subset of the specified other scope.
	/// </summary>
	public bool IsSubsetOf(ResourceScope other)
	{
		if (other is null)
		{
			throw new ArgumentNullException(nameof(other));
		}
		// ResourceScope defines no == operator, so this is a reference comparison.
		if (this == other)
		{
			return true;
		}
		// The empty scope is a subset of everything, and the wildcard contains everything. Both
		// checks run before the empty-other check below.
		if (IsEmpty() || other.IsWildcard())
		{
			return true;
		}
		if (other.IsEmpty())
		{
			return false;
		}
		var otherSet = other.Set;
		var tokens = this.Tokens;
		if (tokens.Count > otherSet.Count)
		{
			return false;
		}
		foreach (var token in tokens)
		{
			if (!otherSet.Contains(token))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Tests if this instance contains all the scopes of another instance, i.e. it is equal or a superset of the other scope.
	/// Returns true is empty is passed as the 'other'.
	/// </summary>
	public bool Contains(ResourceScope? other)
		=> other is null || other.IsEmpty() || this.IsWildcard() || other.IsSubsetOf(this);

	/// <summary>
	/// Returns a new scope instance that contains only the scopes present in the other
	/// scope that are also present in this instance.
	/// </summary>
	public ResourceScope Intersect(ResourceScope other)
	{
		if (other is null)
		{
			throw new ArgumentNullException(nameof(other));
		}
		// The wildcard intersected with any scope gives that scope unchanged.
		if (this.IsWildcard())
		{
			return other;
		}
		if (other.IsWildcard())
		{
			return this;
		}

		var otherSet = other.Set;
		var tokens = this.Tokens;
		var newScopes = new List<string>(tokens.Count);

		foreach (var token in tokens)
		{
			if (otherSet.Contains(token))
			{
				newScopes.Add(token);
			}
		}
		// Nothing was removed, so this instance is returned without allocating. An empty other
		// that is not the wildcard yields a new empty scope.
		if (newScopes.Count == tokens.Count)
		{
			return this;
		}
		return new ResourceScope(newScopes);
	}

	/// <summary>
	/// Returns a new scope instance that is a union of both this scope and the specified.
	/// This does not include duplicate scopes.
	/// </summary>
	public ResourceScope Union(ResourceScope other)
	{
		if (other is null)
		{
			throw new ArgumentNullException(nameof(other));
		}
		if (this.IsWildcard() || other.IsEmpty())
		{
			return this;
		}
		if (this.IsEmpty() || other.IsWildcard())
		{
			return other;
		}

		// Distinct keeps the first occurrence of each token: "a b" united with "b c" gives "a b
		// c".
		return new ResourceScope((this.Tokens.Concat(other.Tokens)).Distinct());
	}

	//// --------------------------------
	//// iEquatable
	//// --------------------------------

	public bool Equals(ResourceScope? other)
	{
		if (this == other)
		{
			return true;
		}
		if (other is null)
		{
			return false;
		}
		// This compares strings first as a quick check, then compares order-insensitively, so "a
		// b" equals "b a".
		if (this.Scope == other.Scope)
		{
			return true;
		}
		var set = this.Set;
		var otherTokens = other.Tokens;
		if (set.Count != otherTokens.Count)
		{
			return false;
		}
		foreach (var token in otherTokens)
		{
			if (!set.Contains(token))
			{
				return false;
			}
		}
		return true;
	}

	public override bool Equals(object? obj)
		=> obj is ResourceScope other && Equals(other);

	public override int GetHashCode()
	{
		int hash = 0;
		foreach (var token in Tokens)
		{
			// XOR does not depend on order, matching Equals: "a b" and "b a" hash the same. The
			// empty scope hashes to 0.
			hash ^= token.GetHashCode(StringComparison.Ordinal);
		}
		return hash;
	}

	/// <summary>
	/// Returns <see cref="Scope"/>.
	/// </summary>
	public override string ToString()
		=> Scope;

	//// --------------------------------
	//// Parsing
	//// --------------------------------

	public static ResourceScope FromScope(params string[] scopes)
	{
		// A null or zero-length array returns the shared Empty.
		if (scopes is null || scopes.Length == 0)
		{
			return Empty;
		}
		return new ResourceScope(scopes);
	}

	public static ResourceScope FromScope(string scope)
	{
		if (string.IsNullOrEmpty(scope) || scope == EmptyScope)
		{
			return Empty;
		}
		return new ResourceScope(scope);
	}

	/// <summary>
	/// Returns the scope of the client assigned to this web token.
	/// </summary>
	public static ResourceScope FromScope(WebToken webToken)
	{
		if (webToken is null)
		{
			throw new ArgumentNullException(nameof(webToken));
		}
		// If there is no "scope" claim, GetClaim returns null, which gives Empty.
		return FromScope(webToken.Claims.GetClaim("scope"));
	}

	/// <summary>
	/// Parses the scope and returns the list of tokens, populating the tokens and set fields of the class.
	/// <see cref="Tokens"/>, returns this.tokens.
	/// </summary>
	private string[] PopulateTokens()
	{
		if (this.tokens is not null)
		{
			return this.tokens;
		}
		this.PopulateTokensAndSet();
		return this.tokens!;
	}

	/// <summary>
	/// Parses the scope and returns the set of tokens, populating the tokens and set fields of the class.
	/// <see cref="Set"/>, returns this.set.
	/// </summary>
	private ImmutableHashSet<string> PopulateSet()
	{
		if (this.set is not null)
		{
			return this.set;
		}
		this.PopulateTokensAndSet();
		return this.set!;
	}

	/// <summary>
	/// Parses the scope and populates the tokens and set fields of this class.
	/// </summary>
	private void PopulateTokensAndSet()
	{
		// The set is assigned before the tokens. A reader that finds tokens non-null, as IsEmpty
		// and Tokens do, must also see set.
		var tokens = scope is null ? Array.Empty<string>() : scope.Split(' ');
		this.set = tokens.ToImmutableHashSet();

		// The barrier keeps the set write ahead of the tokens write. Concurrent callers may each
		// parse, but they store equal values.
		Thread.MemoryBarrier();

		this.tokens = tokens;
	}

	/// <summary>
	/// Joins the scope with spaces, returns the scope field for <see cref="Scope"/>
	/// </summary>
	private string PopulateScope()
	{
		if (scope is not null)
		{
			return scope;
		}
		scope = (tokens is null) ? "" : string.Join(" ", tokens);
		return scope;
	}
}
