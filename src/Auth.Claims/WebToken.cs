namespace Quanotra.Auth;

/// <summary>
/// A web token, carrying the claims it was issued with.
/// </summary>
public sealed record WebToken(Claims Claims);
