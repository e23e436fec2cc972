namespace Quanotra.Auth;

/// <summary>
/// A claim together with the scope a caller must have been granted to see it.
/// </summary>
public sealed record ScopedClaim(Claim Claim, ResourceScope Filter);
