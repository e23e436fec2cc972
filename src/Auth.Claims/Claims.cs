using Quanotra.Auth.JsonConverters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;

namespace Quanotra.Auth;

/// <summary>
/// An immutable collection of claims, supporting indexing by enumeration order.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(ClaimsNewtonsoftJsonConverter))]
[System.Text.Json.Serialization.JsonConverter(typeof(ClaimsConverter))]
public sealed class Claims : IReadOnlyList<Claim>
{
	/// <summary>
	/// Backing list the claims are stored in.
	/// </summary>
	private readonly ImmutableList<Claim> claims;

	public Claims(IEnumerable<Claim> claims)
	{
		// Order and duplicate types are kept as given.
		this.claims = ImmutableList.ToImmutableList(claims);
	}

	public Claim this[int index] => claims[index];

	public int Count => claims.Count;

	/// <summary>
	/// Returns the internal claims set.
	/// </summary>
	public ImmutableList<Claim> ToImmutableList()
		=> claims;

	/// <summary>
	/// Returns true if the claims set is empty.
	/// </summary>
	public bool IsEmpty()
		=> claims.Count == 0;

	/// <summary>
	/// Returns the set of claims with the specified types filtered out.
	/// </summary>
	public IEnumerable<Claim> Except(ImmutableHashSet<string> types)
	{
		if (types is null) throw new ArgumentNullException(nameof(types));
		// Types must match exactly, so removing "mail" keeps "mail?".
		return claims.Where(x => !types.Contains(x.Type));
	}

	/// <summary>
	/// Produces a string representation of the whole claim set.
	/// </summary>
	public override string ToString()
		=> string.Join('\t', claims.Select(x => x.ToString()));

	/// <summary>
	/// Parses a string representation of the claims set, as produced by <see cref="ToString"/>.
	/// </summary>
	public static Claims Parse(string value)
	{
		if (value is null)
		{
			throw new ArgumentNullException(nameof(value));
		}
		// After the null check, only "" reaches this branch. It returns the shared Empty, so an
		// empty set round-trips through ToString.
		if (string.IsNullOrEmpty(value))
		{
			return Empty;
		}
		// Consecutive TABs produce an empty piece, which Claim.Parse rejects with FormatException.
		return From(value.Split('\t').Select(x => Claim.Parse(x)));
	}

	//// --------------------------------
	//// IEnumerable
	//// --------------------------------

	/// <summary>
	/// Returns claims in the order they were inserted
	/// </summary>
	public IEnumerator<Claim> GetEnumerator() => claims.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => claims.GetEnumerator();

	//// --------------------------------
	//// Conversions
	//// --------------------------------

	public static Claims From(IEnumerable<Claim> claims)
		=> new Claims(ImmutableList.ToImmutableList(claims));

	public static Claims From(params Claim[] claims)
		=> From(claims as IEnumerable<Claim>);

	public static Claims From(params string[] claims)
		=> From(claims.Select(x => Claim.Parse(x)));

	public static Claims From(IDictionary<string, string> claims)
		=> From(claims.Select(x => new Claim(x.Key, x.Value)));

	/// <summary>
	/// If a type appears more than once, the last claim wins in dict, while TryGetClaim returns the
	/// first.
	/// </summary>
	public void CopyTo(IDictionary<string, string> dict)
	{
		if (dict is null)
		{
			throw new ArgumentNullException(nameof(dict));
		}

		foreach (var claim in claims)
		{
			dict[claim.Type] = claim.Value;
		}
	}

	/// <summary>
	/// Returns a new claims set with the specified claims added. If a claim with that type
	/// is already found, it is updated instead.
	/// </summary>
	public Claims AddOrUpdate(string type, string value)
	{
		// Only the first claim of this type is updated, and any later duplicates stay. RemoveAt
		// followed by Insert keeps its position.
		var index = claims.FindIndex(x => x.Type == type);
		if (index < 0)
		{
			// The Claim constructor validates type and value and may throw.
			return new Claims(claims.Add(new Claim(type, value)));
		}
		if (claims[index].Value == value)
		{
			return this;
		}
		return new Claims(claims.RemoveAt(index).Insert(index, new Claim(type, value)));
	}

	/// <summary>
	/// Returns a new claims set with the claims from the specified other list added. If a claim with that type
	/// is already found, it is updated instead.
	/// </summary>
	public Claims AddOrUpdate(Claims other)
	{
		if (other is null) throw new ArgumentNullException(nameof(other));
		Claims result = this;
		foreach (var claim in other)
		{
			// Claims from other are applied in order, so for a type repeated in other the last
			// value wins.
			result = result.AddOrUpdate(claim.Type, claim.Value);
		}
		return result;
	}

	/// <summary>
	/// Returns a new claims set with the claim with the specified type removed.
	/// </summary>
	public Claims Remove(string type)
	{
		var index = claims.FindIndex(x => x.Type == type);
		if (index < 0)
		{
			return this;
		}
		var result = claims.RemoveAt(index);
		// Returns the shared Empty instead of a new empty set.
		if (result.Count == 0)
		{
			return Empty;
		}
		return new Claims(result);
	}

	/// <summary>
	/// The empty claims set
	/// </summary>
	public static readonly Claims Empty = new(ImmutableList<Claim>.Empty);
}
