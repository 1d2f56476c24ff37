/*
 * Pairs a merit with an explanatory message and gives the pair value equality and ordering. Null
 * or whitespace-only messages are stored as empty. The hash is computed once from merit name plus
 * message. Ordering is by merit first and then by ordinal message.
 */
using System;

namespace Grasshopper2.Types.Conversion;

public class ConversionMessage : IEquatable<ConversionMessage>, IComparable<ConversionMessage>
{
	public ConversionMessage(Merit merit, string message)
	{
		this.Merit = merit;
		Message = message;

		if (string.IsNullOrWhiteSpace(Message))
		{
			Message = string.Empty;
		}

		_hash = (Merit.ToString() + Message).GetHashCode();
	}

	public Merit Merit { get; }
	public string Message { get; }

	public override int GetHashCode() => _hash;
	public override string ToString() => $"{Merit}: {Message}";

	private readonly int _hash;

	public override bool Equals(object? obj) => Equals(obj as ConversionMessage);
	/// <summary>
	/// Checks reference identity first, then the cached hash as a cheap reject, then merit and an
	/// ordinal, case-sensitive message comparison.
	/// </summary>
	public bool Equals(ConversionMessage? other)
	{
		if (other is null) { return false; }
		if (this == other) { return true; }
		if (_hash != other._hash) { return false; }
		if (Merit != other.Merit) { return false; }
		if (!Message.Equals(other.Message, StringComparison.Ordinal)) { return false; }
		return true;
	}

	public int CompareTo(ConversionMessage? other)
	{
		// A null compares as smaller, so null entries sort before every message.
		if (other is null) { return 1; }

		int c = Merit.CompareTo(other.Merit);
		if (c != 0) { return c; }

		return string.CompareOrdinal(Message, other.Message);
	}
}
