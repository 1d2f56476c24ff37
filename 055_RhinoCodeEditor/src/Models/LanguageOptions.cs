using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

/// <summary>
/// Represents the options for a specific language.
/// </summary>
public class LanguageOptions : IEquatable<LanguageOptions>, ISerializable
{
	/// <summary>
	/// Initializes a new instance of the <see cref="LanguageOptions"/> class.
	/// </summary>
	public LanguageOptions() { }
	/// <summary>
	/// Initializes a new instance of the <see cref="LanguageOptions"/> class with a given language Spec.
	/// </summary>
	/// <param name="langSpec">The language spec for the editor options context.</param>
	public LanguageOptions(LanguageSpec langSpec) => LanguageSpec = langSpec;
	/// <summary>
	/// Initializes a new instance of the <see cref="LanguageOptions"/> class with a given language Spec.
	/// </summary>
	/// <param name="langSpec">The language spec for the editor options context.</param>
	/// <param name="options">The editor options of the given language.</param>
	public LanguageOptions(LanguageSpec langSpec, EditorOptions options) : this(langSpec) => EditorOptions = options;
	/// <summary>
	/// Gets or sets the language specification.
	/// </summary>
	public LanguageSpec LanguageSpec { get; set; } = LanguageSpec.Any;
	/// <summary>
	/// Gets or sets the editor options of the language.
	/// </summary>
	public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;
	/// <summary>
	/// Gets if has any editor options.
	/// </summary>
	public bool HasEditorOptions => EditorOptions != EditorOptions.Empty;

	/// <inheritdoc />
	public bool Equals(LanguageOptions other)
	{
		// The language specs are matched and the editor options are compared, so two entries for
		// the same language with different settings are not equal.
		return other is not null &&
		       LanguageSpec.Matches(other.LanguageSpec) &&
			   EditorOptions == other.EditorOptions;
	}

	/// <inheritdoc />
	public override bool Equals(object obj) => Equals(obj as LanguageOptions);

	/// <inheritdoc />
	public override int GetHashCode()
	{
		unchecked
		{
			// The hash uses only LanguageSpec, so entries that differ only in their options fall
			// into the same bucket. This is what lets Options look up an entry by language with
			// TryGetValue.
			return 17 * 23 + LanguageSpec.GetHashCode();
		}
	}

	/// <inheritdoc />
	public static bool operator ==(LanguageOptions left, LanguageOptions right)
	{
		if (left is null) return right is null;
		return left.Equals(right);
	}

	/// <inheritdoc />
	public static bool operator !=(LanguageOptions left, LanguageOptions right) => !(left == right);

	/// <summary>
	/// Performs a bitwise AND operation on two <see cref="LanguageOptions"/> objects.
	/// </summary>
	/// <remarks>The operation combines the language and editor options of the two objects. If either operand
	/// is <see langword="null"/>, the method returns the non-null operand, or <see langword="null"/> if both operands
	/// are <see langword="null"/>.  Bitwise AND operations between <see cref="LanguageOptions"/> objects are only
	/// supported if the <see cref="LanguageSpec"/> properties of the operands are equal. Otherwise, an exception is
	/// thrown.</remarks>
	/// <param name="left">The left-hand operand of the bitwise AND operation. Can be <see langword="null"/>.</param>
	/// <param name="right">The right-hand operand of the bitwise AND operation. Can be <see langword="null"/>.</param>
	/// <returns>A new <see cref="LanguageOptions"/> object representing the result of the bitwise AND operation,  or <see
	/// langword="null"/> if both operands are <see langword="null"/>.</returns>
	/// <exception cref="Exception">Thrown if the <see cref="LanguageSpec"/> properties of the two operands are not equal.</exception>
	public static LanguageOptions operator &(LanguageOptions left, LanguageOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		// This uses the != operator, while OR and XOR use Matches. Specs that match but are not
		// equal fail here and not there.
		if (left.LanguageSpec != right.LanguageSpec)
			throw new Exception("Boolean operation over options of different languages is not supported");
		return new LanguageOptions()
		{
			LanguageSpec = left.LanguageSpec,
			EditorOptions = left.EditorOptions & right.EditorOptions,
		};
	}

	/// <summary>
	/// Performs a bitwise OR operation between two <see cref="LanguageOptions"/> instances.
	/// </summary>
	/// <remarks>This operator combines the options of two <see cref="LanguageOptions"/> instances by
	/// performing a bitwise OR operation on their properties.  The <see cref="LanguageSpec"/> of the operands must
	/// match; otherwise, an exception is thrown. If either operand is <see langword="null"/>,  the method returns the
	/// non-null operand or <see langword="null"/> if both operands are <see langword="null"/>.</remarks>
	/// <param name="left">The first <see cref="LanguageOptions"/> instance to compare.</param>
	/// <param name="right">The second <see cref="LanguageOptions"/> instance to compare.</param>
	/// <returns>A new <see cref="LanguageOptions"/> instance representing the result of the bitwise OR operation,  or <see
	/// langword="null"/> if both <paramref name="left"/> and <paramref name="right"/> are <see langword="null"/>.</returns>
	/// <exception cref="Exception">Thrown if the <see cref="LanguageSpec"/> properties of <paramref name="left"/> and <paramref name="right"/>  are not
	/// equal, as bitwise OR operations are not supported across different languages.</exception>
	public static LanguageOptions operator |(LanguageOptions left, LanguageOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		if (!left.LanguageSpec.Matches(right.LanguageSpec))
			throw new Exception("Boolean operation over options of different languages is not supported");
		return new LanguageOptions()
		{
			LanguageSpec = left.LanguageSpec,
			EditorOptions = left.EditorOptions | right.EditorOptions,
		};
	}

	/// <summary>
	/// Performs a bitwise XOR operation on two <see cref="LanguageOptions"/> instances.
	/// </summary>
	/// <remarks>The operator combines the options of two <see cref="LanguageOptions"/> instances using a
	/// bitwise  XOR operation. Both operands must have matching <see cref="LanguageOptions.LanguageSpec"/> values
	/// for the operation to succeed. If  either operand is <see
	/// langword="null"/>, the method returns the non-null operand or <see  langword="null"/> if both operands are <see
	/// langword="null"/>.</remarks>
	/// <param name="left">The left-hand operand.</param>
	/// <param name="right">The right-hand operand.</param>
	/// <returns>A new <see cref="LanguageOptions"/> instance representing the result of the bitwise XOR operation. Returns <see
	/// langword="null"/> if both <paramref name="left"/> and <paramref name="right"/> are <see langword="null"/>.</returns>
	/// <exception cref="Exception">Thrown if the <see cref="LanguageOptions.LanguageSpec"/> properties of <paramref name="left"/> and <paramref name="right"/>  are not
	/// equal, as the operation is not supported for options of different languages.</exception>
	public static LanguageOptions operator ^(LanguageOptions left, LanguageOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		if (!left.LanguageSpec.Matches(right.LanguageSpec))
			throw new Exception("Boolean operation over options of different languages is not supported");
		return new LanguageOptions()
		{
			LanguageSpec = left.LanguageSpec,
			EditorOptions = left.EditorOptions ^ right.EditorOptions,
		};
	}

	/// <summary>
	/// Serializes a instance to the given <see cref="IWriter"/> which will create the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="writer">The amount instance of <see cref="IWriter"/> to write to.</param>
	public void Write(IWriter writer)
	{
		// The default spec Any and empty options are not written. Reading them back yields the
		// same defaults.
		if (LanguageSpec != LanguageSpec.Any)
			writer.Write("language", LanguageSpec);
		if (EditorOptions != EditorOptions.Empty)
			writer.Write("editorOptions", EditorOptions);
	}

	/// <summary>
	/// Deserializes this object from the given <see cref="IReader"/> which was created from the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="reader">The reader instance to read from.</param>
	public void Read(IReader reader)
	{
		if (reader.TryRead<LanguageSpec>("language", out var langSpec))
			LanguageSpec = langSpec;
		if (reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
			EditorOptions = editorOptions;
	}

}
