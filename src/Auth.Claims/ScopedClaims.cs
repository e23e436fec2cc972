using System.Collections.Immutable;

namespace Quanotra.Auth;

/// <summary>
/// A list of claims, each with the scope a caller must have been granted to see it.
/// </summary>
public sealed record ScopedClaims(ImmutableList<ScopedClaim> Claims);
