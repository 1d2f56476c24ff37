using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

/// <summary>
/// Represents the serializable embedded options for the editor form that will be saved or read from a Grasshopper file.
/// </summary>
public class EmbeddedOptions : IEquatable<EmbeddedOptions>, ISerializable
{
	/// <summary>
	/// Gets or sets the layout options.
	/// </summary>
	public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;
	/// <summary>
	/// Gets if this has any editor layout options.
	/// </summary>
	public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;
	
	/// <inheritdoc />
	public static bool operator ==(EmbeddedOptions left, EmbeddedOptions right)
	{
		if (left is null) return right is null;
		return left.Equals(right);
	}

	/// <inheritdoc />
	public static bool operator !=(EmbeddedOptions left, EmbeddedOptions right) => !(left == right);

	/// <summary>
	/// Performs a bitwise AND operation on two <see cref="EmbeddedOptions"/> instances.
	/// </summary>
	/// <remarks>The AND operation is applied to the corresponding properties of the two <see
	/// cref="EmbeddedOptions"/> instances.  If either operand is <see langword="null"/>, the method returns the non-null
	/// operand.  This operator is useful for scenarios where the intersection of options between two configurations
	/// needs to be determined.</remarks>
	/// <param name="left">The left-hand operand.</param>
	/// <param name="right">The right-hand operand.</param>
	/// <returns>A new <see cref="EmbeddedOptions"/> instance representing the result of the bitwise AND operation,  or <see
	/// langword="null"/> if both operands are <see langword="null"/>.</returns>
	public static EmbeddedOptions operator &(EmbeddedOptions left, EmbeddedOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		return new EmbeddedOptions() 
		{
			EditorLayout = left.EditorLayout & right.EditorLayout 
		};
	}

	/// <summary>
	/// Performs a logical OR operation between two <see cref="EmbeddedOptions"/> instances.
	/// </summary>
	/// <remarks>If either <paramref name="left"/> or <paramref name="right"/> is <see langword="null"/>, the
	/// method returns the non-null operand or <see langword="null"/> if both are <see langword="null"/>. Otherwise, it
	/// performs a logical OR operation on their respective <see cref="EmbeddedOptions.EditorLayout"/> properties and
	/// returns the result in a new <see cref="EmbeddedOptions"/> instance.</remarks>
	/// <param name="left">The first <see cref="EmbeddedOptions"/> instance to evaluate. Can be <see langword="null"/>.</param>
	/// <param name="right">The second <see cref="EmbeddedOptions"/> instance to evaluate. Can be <see langword="null"/>.</param>
	/// <returns>A new <see cref="EmbeddedOptions"/> instance representing the result of the logical OR operation.  If <paramref
	/// name="left"/> is <see langword="null"/>, the method returns <paramref name="right"/>.  If <paramref
	/// name="right"/> is <see langword="null"/>, the method returns <paramref name="left"/>.</returns>
	public static EmbeddedOptions operator |(EmbeddedOptions left, EmbeddedOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		return new EmbeddedOptions()
		{
			EditorLayout = left.EditorLayout | right.EditorLayout,
		};
	}

	/// <summary>
	/// Performs a bitwise XOR operation on two <see cref="EmbeddedOptions"/> instances.
	/// </summary>
	/// <remarks>If either operand is <see langword="null"/>, the method returns the non-null operand.  This
	/// can be useful for scenarios where one of the options is optional or not provided.</remarks>
	/// <param name="left">The first <see cref="EmbeddedOptions"/> instance to compare.</param>
	/// <param name="right">The second <see cref="EmbeddedOptions"/> instance to compare.</param>
	/// <returns>A new <see cref="EmbeddedOptions"/> instance representing the result of the bitwise XOR operation  between <paramref
	/// name="left"/> and <paramref name="right"/>. Returns <see langword="null"/> if both operands are <see
	/// langword="null"/>.</returns>
	public static EmbeddedOptions operator ^(EmbeddedOptions left, EmbeddedOptions right)
	{
		if (left is null || right is null)
			return left ?? right;
		return new EmbeddedOptions()
		{
			EditorLayout = left.EditorLayout ^ right.EditorLayout,
		};
	}

	/// <inheritdoc />
	public bool Equals(EmbeddedOptions other)
	{
		if (other is null)
			return false;
		// Equality reduces to comparing hash codes, which means comparing the hash of
		// EditorLayout.
		return GetHashCode() == other.GetHashCode();
	}

	/// <inheritdoc />
	public override bool Equals(object obj) => Equals(obj as EmbeddedOptions);

	/// <inheritdoc />
	public override int GetHashCode()
	{
		unchecked
		{
			return 17 * 23 + EditorLayout.GetHashCode();
		}
	}

	/// <summary>
	/// Serializes a instance to the given <see cref="IWriter"/> which will create the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="writer">The amount instance of <see cref="IWriter"/> to write to.</param>
	public void Write(IWriter writer)
	{
		// An empty layout is not written, so an instance with no layout serializes to nothing.
		if (HasEditorLayout)
			writer.Write("editorLayout", EditorLayout);
	}

	/// <summary>
	/// Deserializes this object from the given <see cref="IReader"/> which was created from the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="reader">The reader instance to read from.</param>
	public void Read(IReader reader)
	{
		// An absent key leaves EditorLayout unchanged.
		if (reader.TryRead<LayoutOptions>("editorLayout", out var editorLayout))
			EditorLayout = editorLayout;
	}

}
