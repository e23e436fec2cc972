using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Quanotra.Auth.JsonConverters;

namespace Quanotra.Auth;

/// <summary>
/// Represents a claim made about a user or a resource (client).
/// </summary>
/// <remarks>
/// This is a value type (struct) rather than a reference type (class) to avoid unnecessary
/// memory allocations.
/// This does mean that a default(Claim), or an unintialized Claim, is equivalent to the empty
/// claim.
/// </remarks>
public readonly struct Claim : IEquatable<Claim>
{
	/// <summary>
	/// The empty claim. Has Type and Value set to the empty string.
	/// </summary>
	public static readonly Claim Empty;

	/// <summary>
	/// Both fields are null only in default(Claim); the constructor always sets them, with a
	/// non-empty type. Type and Value map null to "", so Equals and GetHashCode treat
	/// default(Claim) as type "" and value "".
	/// </summary>
	private readonly string type;
	private readonly string value;

	/// <summary>
	/// Constructs a new claim with the specified type and value.
	/// </summary>
	/// <param name="type">The type of the claim, which is a unique key that indicates the kind of information represented in the value. May not be null or empty and must not contain ':'.</param>
	/// <param name="value">The value of the claim. May not be null.</param>
	/// <exception cref="ArgumentNullException">If value or type is null, or type is empty.</exception>
	/// <exception cref="FormatException">If type contains ':', or value contains a TAB, CR or LF character.</exception>
	public Claim(string type, string value)
	{
		if (value is null)
		{
			throw new ArgumentNullException(nameof(value));
		}
		if (string.IsNullOrEmpty(type))
		{
			throw new ArgumentNullException(nameof(type));
		}
		if (type.Contains(':', StringComparison.Ordinal))
		{
			throw new FormatException("Type may not contain ':' character.");
		}
		// TAB separates claims in Claims.ToString and Claims.Parse, so a value containing one
		// could not be read back.
		if (value.Contains('\t', StringComparison.Ordinal) || value.Contains('\n', StringComparison.Ordinal) || value.Contains('\r', StringComparison.Ordinal))
		{
			throw new FormatException("Value may not contain TAB/CR/LF characters.");
		}

		this.type = type;
		this.value = value;
	}

	/// <summary>
	/// Gets the type of the claim. This is a unique key that indicates the kind of information
	/// represented in the <see cref="Value"/>.
	/// Optional values that should be ignored if missing end with a '?'.
	/// </summary>
	public string Type => type ?? "";

	/// <summary>
	/// The value of the claim. This represents the actual user, client or resource's attributes,
	/// depending on the route this claim was accessed through.
	/// </summary>
	public string Value => value ?? "";

	/// <summary>
	/// Returns true if this is the empty claim.
	/// </summary>
	public bool IsEmpty()
		=> type == null;

	/// <summary>
	/// Returns true if the type is optional.
	/// </summary>
	public bool IsOptional()
		=> IsOptionalType(Type);

	/// <summary>
	/// Returns true if the claim has a value.
	/// </summary>
	public bool HasValue()
		=> !string.IsNullOrEmpty(value);

	/// <summary>
	/// Returns a hash code for this claim based on the type and the value.
	/// </summary>
	public override int GetHashCode()
		=> HashCode.Combine(Type, Value);

	//// --------------------------------
	//// IEquatable<Claim>
	//// --------------------------------

	/// <summary>
	/// Tests if the obj is an equal claim as this one. Two claims are equal
	/// if their type and value are equal.
	/// </summary>
	public override bool Equals(Object obj)
	{
		if (obj is Claim other)
		{
			return Equals(other);
		}
		return false;
	}

	/// <summary>
	/// Tests if the other claim is an equal claim as this one. Two claims are equal
	/// if their type and value are equal.
	/// </summary>
	public bool Equals(Claim other)
		=> Type == other.Type && Value == other.Value;

	/// <summary>
	/// Return a copy of this claim with the same value, but with a '?' appended to the type if it
	/// was not already appended.
	/// </summary>
	public Claim MakeOptional()
	{
		// An empty claim is returned as is, so it never becomes a claim of type "?".
		if (IsOptionalType(Type) || IsEmpty())
		{
			return this;
		}
		return new Claim(Type + '?', Value);
	}

	public static bool operator ==(Claim a, Claim b)
		=> a.Equals(b);

	public static bool operator !=(Claim a, Claim b)
		=> !(a == b);

	//// --------------------------------
	//// Parsing
	//// --------------------------------

	/// <summary>
	/// Returns the string representation of this claim, typically `{type}:{value}`.
	/// </summary>
	public override string ToString()
		=> type + ":" + value;

	/// <summary>
	/// Constructs a claim from its string representation.
	/// A claim has the type and value separated by a ':'.
	/// </summary>
	public static Claim Parse(string value)
	{
		if (value == null)
		{
			throw new ArgumentNullException(nameof(value));
		}

		int index = value.IndexOf(':', StringComparison.Ordinal);
		// -1 means there is no ':', and 0 means the type is empty. Both are rejected, including
		// the ":" that default(Claim).ToString() produces.
		if (index <= 0)
		{
			throw new FormatException("Invalid format for user claim.");
		}

		string type = value[..index];
		string val = value[(index + 1)..];

		return new Claim(type, val);
	}

	/// <summary>
	/// Tests if the claim type is optional, i.e. it ends with '?'.
	/// </summary>
	public static bool IsOptionalType(string type)
	{
		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}
		return type.EndsWith("?", StringComparison.Ordinal);
	}

	/// <summary>
	/// Returns the claim type without the '?' suffix marking it as optional.
	/// </summary>
	public static string GetType(string type)
	{
		if (type == null)
		{
			throw new ArgumentNullException(nameof(type));
		}
		if (!IsOptionalType(type))
		{
			return type;
		}
		// Only one trailing '?' is removed: "mail?" gives "mail", and "mail??" gives "mail?".
		return type[..^1];
	}
}
