using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Quanotra.Auth;

/// <summary>
/// Composes multiple resource scopes together, as a logical OR composition.
/// </summary>
public sealed record ResourceScopes(ImmutableList<ResourceScope> Scopes)
{
	/// <summary>
	/// Returns the scopes that are always available. Currently this returns an empty list, meaning
	/// everything is authorized, but this may change in the future.
	/// </summary>
	public static readonly ResourceScopes Empty = new(ImmutableList<ResourceScope>.Empty);

	public ResourceScopes(IEnumerable<ResourceScope> scopes) : this(scopes.ToImmutableList())
	{
	}

	public ResourceScopes(params ResourceScope[] scopes) : this(scopes.ToImmutableList())
	{
	}

	/// <summary>
	/// Parses the specified scoped list for which we must obtain access.
	/// </summary>
	public static ResourceScopes FromScopes(params ResourceScope[] scopes)
	{
		return new ResourceScopes(scopes);
	}

	/// <summary>
	/// Parses the specified string of scopes, separated by the special ∙ character, into its various
	/// sets of concatenated scopes.
	/// </summary>
	public static ResourceScopes FromScopes(string scopes)
	{
		if (string.IsNullOrEmpty(scopes))
		{
			return Empty;
		}

		// "a b∙c" gives the scopes "a b" and "c". An empty part or "-" becomes the Empty scope,
		// which is a subset of every scope.
		return new ResourceScopes(scopes.Split('∙').Select(x => ResourceScope.FromScope(x)));
	}

	/// <summary>
	/// Tests if the specified resource scope is a subset of any of the contained resource scopes,
	/// meaning that the specified scope allows resources from at least once of these scopes in this
	/// testing instance.
	/// </summary>
	public bool IsSubsetOf(ResourceScope scope)
	{
		// No scopes means no requirement, so every scope passes.
		if (this.IsEmpty())
		{
			return true;
		}
		// Scopes combine with OR, so one matching scope is enough.
		return this.Scopes.Any(x => x.IsSubsetOf(scope));
	}

	/// <summary>
	/// Tests if any of the scopes contained in this testing instance is contained into the specified
	/// scope, meaning that the specified scope authorizes at least one of the resource scope
	/// contained in this testing instance.
	/// </summary>
	public bool Contains(ResourceScope scope)
	{
		if (this.IsEmpty())
		{
			// Unlike IsSubsetOf, an empty instance contains only a null or empty scope.
			return scope is null || scope.IsEmpty();
		}
		return this.Scopes.Any(x => x.Contains(scope));
	}

	/// <summary>
	/// Tests if this instance contains no scopes.
	/// </summary>
	public bool IsEmpty()
	{
		return this.Scopes.Count == 0;
	}

	/// <summary>
	/// Returns the string representation of this scope, i.e. the concatenation of all scope strings
	/// joined by a special '∙' character.
	/// </summary>
	public override string ToString()
	{
		// An empty list gives "", which FromScopes maps back to Empty. An Empty scope inside the
		// list is written as "-".
		return string.Join("∙", this.Scopes.Select(x => x.Scope));
	}
}
