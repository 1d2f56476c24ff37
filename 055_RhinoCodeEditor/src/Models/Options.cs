using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Models;

/// <summary>
/// Represents the serializable options for the user.
/// </summary>
public class Options : IEquatable<Options>, ISerializable
{
	public Options() { }

	/// <summary>
	/// Copy constructor used by the WorkspaceOptions operators. The language set is copied so that
	/// edits to the result do not change the source. The option objects themselves are shared by
	/// reference.
	/// </summary>
	Options(Options options)
	{
		MaxRecentFiles = options.MaxRecentFiles;
		EmbeddedOptions = options.EmbeddedOptions;
		EditorOptions = options.EditorOptions;
		EditorTheme = options.EditorTheme;
		EditorLayout = options.EditorLayout;
		_languageOptions = new HashSet<LanguageOptions>(options._languageOptions);
		UseEditorCulture = options.UseEditorCulture;
		AdvancedFlags = new HashSet<OptionsFlag>(options.AdvancedFlags);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Options"/> class.
	/// </summary>
	/// <param name="options"></param>
	Options(WorkspaceOptions options)
	{
		EditorOptions = options.EditorOptions;
		EditorTheme   = options.EditorTheme;
		EditorLayout  = options.EditorLayout;
	}

	/// <summary>
	/// Gets or sets the options when the form is stored in a grasshopper file.
	/// </summary>
	public EmbeddedOptions EmbeddedOptions { get; set; } = new();
	/// <summary>
	/// Gets or sets the editor options.
	/// </summary>
	/// <value>The <see cref="Rhino.Runtime.Code.Editing.EditorOptions"/>.</value>
	public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;

	/// <summary>
	/// Gets or sets the editor theme.
	/// </summary>
	public EditorTheme EditorTheme { get; set; } = EditorTheme.Empty;

	/// <summary>
	/// Gets or sets the layout options.
	/// </summary>
	public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;
	
	/// <summary>
	/// Gets or sets the maximum amount of recent files to keep in history. Set to null to disable.
	/// </summary>
	public int? MaxRecentFiles { get; set; }

	/// <summary>
	/// Gets if this has any editor options.
	/// </summary>
	public bool HasEditorOptions => EditorOptions != EditorOptions.Empty;

	/// <summary>
	/// Gets if this has any editor theme.
	/// </summary>
	public bool HasEditorTheme => EditorTheme != EditorTheme.Empty;

	/// <summary>
	/// Gets if this has any editor layout.
	/// </summary>
	public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;

	/// <summary>
	/// Gets if this has any embedded options.
	/// </summary>
	public bool HasEmbeddedOptions => EmbeddedOptions != null;

	/// <summary>
	/// Gets or sets if the editor should use the application culture or the user culture.
	/// </summary>
	public bool? UseEditorCulture { get; set; }

	/// <summary>
	/// Gets value if this has any language options.
	/// </summary>
	public bool HasLanguageOptions => _languageOptions != null && _languageOptions.Any(lo => lo.HasEditorOptions);

	/// <summary>
	/// Gets the options specified a given language spec.
	/// </summary>
	public LanguageOptions GetLanguageOptions(LanguageSpec langSpec) =>
		_languageOptions.FirstOrDefault(lo => lo.LanguageSpec.Matches(langSpec))
		?? GetDefaultLanguageOptions(langSpec);

	/// <summary>
	/// Gets the default options for a language spec including the default options.
	/// </summary>
	/// <param name="langSpec"></param>
	/// <returns></returns>
	public LanguageOptions GetDefaultLanguageOptions(LanguageSpec langSpec) =>
		new LanguageOptions
		{
			LanguageSpec = langSpec,
			EditorOptions = EditorOptions
		};

	/// <summary>
	/// Sets the language options for a language spec.
	/// </summary>
	/// <param name="languageOptions">The language options to set</param>
	public bool SetLanguageOptions(LanguageOptions languageOptions)
	{
		// Removes every matching entry first. Otherwise the hash set would treat the new entry as
		// a duplicate of the old one and not add it.
		ClearLanguageOptions(languageOptions.LanguageSpec);
		return _languageOptions.Add(languageOptions);
	}

	/// <summary>
	/// Clears the language options for a given <see cref="LanguageSpec"/>.
	/// </summary>
	public void ClearLanguageOptions(LanguageSpec langSpec)
	{
		// ToList takes a snapshot, so the set can be modified while the loop runs.
		var remove = _languageOptions.ToList().Where(lo => lo.LanguageSpec.Matches(langSpec));
		foreach (var item in remove)
		{
			_languageOptions.Remove(item);
		}
	}

	/// <summary>
	/// Gets a set of current advanced options for the user.
	/// </summary>
	public ICollection<OptionsFlag> AdvancedFlags { get; private set; } = new HashSet<OptionsFlag>();
	
	/// <summary>
	/// Gets value if this has any advanced options.
	/// </summary>
	public bool HasAdvancedFlags => AdvancedFlags.Any();
	
	private readonly HashSet<LanguageOptions> _languageOptions = [];

	/// <inheritdoc />
	public bool Equals(Options other)
	{
		// Equality compares hash codes only. Two different options that happen to hash alike
		// compare equal. AdvancedFlags is not part of the hash, so it is ignored.
		return other is not null && GetHashCode() == other.GetHashCode();
	}

	/// <inheritdoc />
	public override bool Equals(object obj) => Equals(obj as Options);

	/// <inheritdoc />
	public override int GetHashCode()
	{
		unchecked
		{
			var hash = 17;
			hash = hash * 23 + MaxRecentFiles.GetHashCode();
			hash = hash * 23 + EmbeddedOptions.GetHashCode();
			hash = hash * 23 + EditorOptions.GetHashCode();
			hash = hash * 23 + EditorTheme.GetHashCode();
			hash = hash * 23 + EditorLayout.GetHashCode();
			// Language entries are sorted by taxon id so the hash does not depend on the set's
			// iteration order.
			foreach (var lot in _languageOptions.OrderBy(lot => lot.LanguageSpec.Taxon.Id)) 
				hash = hash * 23 + lot.GetHashCode();
			hash = hash * 23 + UseEditorCulture.GetHashCode();
			return hash;
		}
	}

	/// <summary>
	/// Performs a logical bitwise AND operation on two <see cref="Options"/> objects.
	/// </summary>
	/// <remarks>This operator combines the options of two <see cref="Options"/> instances using a bitwise AND
	/// operation for its individual properties. If either operand is <see langword="null"/>, the method returns the
	/// non-null operand or <see langword="null"/> if both operands are <see langword="null"/>.  This operator is useful
	/// for determining the intersection of options between two configurations.</remarks>
	/// <param name="left">The left-hand operand, representing the first set of options. Can be <see langword="null"/>.</param>
	/// <param name="right">The right-hand operand, representing the second set of options. Can be <see langword="null"/>.</param>
	/// <returns>A new <see cref="Options"/> instance containing the logical bitwise AND result of the corresponding properties in
	/// <paramref name="left"/> and <paramref name="right"/>.  If either operand is <see langword="null"/>, the non-null
	/// operand is returned.</returns>
	public static Options operator &(Options left, Options right)
	{
		if (left is null || right is null)
			return left ?? right;

		var and = new Options();
		// MaxRecentFiles is kept only when both sides agree. For example, 10 and 10 give 10, while
		// 10 and 20 give null.
		and.MaxRecentFiles = right.MaxRecentFiles == left.MaxRecentFiles ? left.MaxRecentFiles : and.MaxRecentFiles;
		and.EmbeddedOptions = left.EmbeddedOptions & right.EmbeddedOptions;
		and.EditorOptions = left.EditorOptions & right.EditorOptions;
		and.EditorTheme = left.EditorTheme & right.EditorTheme;
		and.EditorLayout = left.EditorLayout & right.EditorLayout;
		and.UseEditorCulture = right.UseEditorCulture == left.UseEditorCulture ? left.UseEditorCulture : and.UseEditorCulture;
		// Only languages present on both sides survive. They are paired through the set's
		// LanguageSpec-based hash and Equals. AdvancedFlags is not carried into the result.
		foreach (var op in right._languageOptions)
		{
			if (left._languageOptions.TryGetValue(op, out var llop))
				and._languageOptions.Add(llop & op);
		}
		return and;
	}

	/// <summary>
	/// Performs a logical AND operation between two <see cref="Options"/> instances.
	/// </summary>
	/// <remarks>This operator combines the options using a logical AND operation. If either operand is <see
	/// langword="null"/>,  the method returns the non-null operand or <see langword="null"/> if both are <see
	/// langword="null"/>.</remarks>
	/// <param name="left">The first <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <param name="right">The second <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <returns>A new <see cref="Options"/> instance representing the result of the logical AND operation between <paramref
	/// name="left"/> and <paramref name="right"/>.  If <paramref name="left"/> is <see langword="null"/>, a new <see
	/// cref="Options"/> instance  initialized with <paramref name="right"/> is returned. If <paramref name="right"/> is
	/// <see langword="null"/>,  the <paramref name="left"/> instance is returned.</returns>
	public static Options operator &(Options left, WorkspaceOptions right)
	{
		if (left is null)
			return new Options(right);
		if (right is null)
			return left;
		return new Options(left)
		{
			EditorOptions = left.EditorOptions & right.EditorOptions,
			EditorTheme = left.EditorTheme & right.EditorTheme,
			EditorLayout = left.EditorLayout & right.EditorLayout
		};
	}

	/// <summary>
	/// Performs a logical OR operation on two <see cref="Options"/> objects.
	/// </summary>
	/// <remarks>This operator combines two <see cref="Options"/> objects by performing a logical OR operation
	/// on their corresponding properties.  If one of the operands is <see langword="null"/>, the method returns the
	/// non-null operand.  This operator is designed to merge configurations or settings represented by  <see
	/// cref="Options"/> objects, where the presence of a true value in either operand  results in a true value in the
	/// result.</remarks>
	/// <param name="left">The first <see cref="Options"/> object to compare.</param>
	/// <param name="right">The second <see cref="Options"/> object to compare.</param>
	/// <returns>A new <see cref="Options"/> object representing the logical OR of the corresponding properties  in <paramref
	/// name="left"/> and <paramref name="right"/>. If either operand is <see langword="null"/>,  the method returns the
	/// non-null operand.</returns>
	public static Options operator |(Options left, Options right)
	{
		if (left is null || right is null)
			return left ?? right;

		var or_ = new Options();
		// For scalar settings the right side wins when it has a value. For example, a null and 5
		// give 5, and 3 and 5 give 5.
		or_.MaxRecentFiles = right.MaxRecentFiles ?? left.MaxRecentFiles;
		or_.EmbeddedOptions = left.EmbeddedOptions | right.EmbeddedOptions;
		or_.EditorOptions = left.EditorOptions | right.EditorOptions;
		or_.EditorTheme = left.EditorTheme | right.EditorTheme;
		or_.EditorLayout = left.EditorLayout | right.EditorLayout;
		or_.UseEditorCulture = right.UseEditorCulture ?? left.UseEditorCulture;
		// Starts from every left entry, then merges the right entries into any matching left
		// entry.
		foreach (var op in left._languageOptions)
			or_._languageOptions.Add(op);
		foreach (var op in right._languageOptions)
		{
			if (or_._languageOptions.TryGetValue(op, out var llop))
			{
				// The entry is removed before the merged value is added, because the merged value
				// would otherwise be seen as already present.
				or_._languageOptions.Remove(llop);
				or_._languageOptions.Add(llop | op);
			}
			else
				or_._languageOptions.Add(op);
		}
		return or_;
	}

	/// <summary>
	/// Performs a logical OR operation on two <see cref="Options"/> instances.
	/// </summary>
	/// <remarks>This operator combines the options of two <see cref="Options"/> instances using a logical OR
	/// operation. If either operand is <see langword="null"/>, the method returns the non-null operand or <see
	/// langword="null"/> if both are <see langword="null"/>.</remarks>
	/// <param name="left">The first <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <param name="right">The second <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <returns>A new <see cref="Options"/> instance representing the logical OR of the options in <paramref name="left"/> and
	/// <paramref name="right"/>.  If <paramref name="left"/> is <see langword="null"/>, a new <see cref="Options"/>
	/// instance initialized with <paramref name="right"/> is returned.  If <paramref name="right"/> is <see
	/// langword="null"/>, the <paramref name="left"/> instance is returned.</returns>
	public static Options operator |(Options left, WorkspaceOptions right)
	{
		if (left is null)
			return new Options(right);
		if (right is null)
			return left;
		return new Options(left)
		{
			EditorOptions = left.EditorOptions | right.EditorOptions,
			EditorTheme = left.EditorTheme | right.EditorTheme,
			EditorLayout = left.EditorLayout | right.EditorLayout
		};
	}

	/// <summary>
	/// Performs a logical XOR operation on two <see cref="Options"/> objects.
	/// </summary>
	/// <remarks>This operator combines the options of two <see cref="Options"/> objects using a logical XOR
	/// operation.  If either operand is <see langword="null"/>, the method returns the non-null operand.  This operator
	/// is useful for identifying differences between two sets of options, where the result  includes options that are
	/// enabled in one operand but not the other.</remarks>
	/// <param name="left">The first <see cref="Options"/> object to compare.</param>
	/// <param name="right">The second <see cref="Options"/> object to compare.</param>
	/// <returns>A new <see cref="Options"/> object representing the logical XOR of the corresponding properties  in <paramref
	/// name="left"/> and <paramref name="right"/>, or <see langword="null"/> if both operands are <see
	/// langword="null"/>.</returns>
	public static Options operator ^(Options left, Options right)
	{
		if (left is null || right is null)
			return left ?? right;

		var xor = new Options();
		// XOR has no meaning for these scalar settings, so it uses the same right-side-wins rule
		// as OR.
		xor.MaxRecentFiles = right.MaxRecentFiles ?? left.MaxRecentFiles;
		xor.EmbeddedOptions = left.EmbeddedOptions ^ right.EmbeddedOptions;
		xor.EditorOptions = left.EditorOptions ^ right.EditorOptions;
		xor.EditorTheme = left.EditorTheme ^ right.EditorTheme;
		xor.EditorLayout = left.EditorLayout ^ right.EditorLayout;
		xor.UseEditorCulture = right.UseEditorCulture ?? left.UseEditorCulture;
		foreach (var op in left._languageOptions)
			xor._languageOptions.Add(op);
		foreach (var op in right._languageOptions)
		{
			// An entry found on both sides is replaced by its XOR. Entries found on only one side
			// are kept unchanged.
			if (xor._languageOptions.TryGetValue(op, out var llop))
			{
				xor._languageOptions.Remove(llop);
				xor._languageOptions.Add(llop ^ op);
			}
			else
				xor._languageOptions.Add(op);
		}
		return xor;
	}

	/// <summary>
	/// Performs a logical XOR operation between two <see cref="Options"/> objects.
	/// </summary>
	/// <remarks>This operator combines the options of two <see cref="Options"/> objects using a logical XOR
	/// operation.  If either operand is <see langword="null"/>, the method returns the non-null operand or <see
	/// langword="null"/>  if both operands are <see langword="null"/>. This can be useful for scenarios where the
	/// absence  of one of the options should be treated as the absence of both.</remarks>
	/// <param name="left">The first <see cref="Options"/> operand to compare.</param>
	/// <param name="right">The second <see cref="Options"/> operand to compare.</param>
	/// <returns>A new <see cref="Options"/> instance representing the logical XOR of the options in <paramref name="left"/> and
	/// <paramref name="right"/>.  If <paramref name="left"/> is <see langword="null"/>, a new <see cref="Options"/>
	/// instance  initialized with <paramref name="right"/> is returned. If <paramref name="right"/> is <see
	/// langword="null"/>,  the <paramref name="left"/> instance is returned.</returns>
	public static Options operator ^(Options left, WorkspaceOptions right)
	{
		if (left is null)
			return new Options(right);
		if (right is null)
			return left;
		return new Options(left)
		{
			EditorOptions = left.EditorOptions ^ right.EditorOptions,
			EditorTheme = left.EditorTheme ^ right.EditorTheme,
			EditorLayout = left.EditorLayout ^ right.EditorLayout
		};
	}

	/// <summary>
	/// Compares two <see cref="Options"/> instances for equality.
	/// </summary>
	/// <remarks>This operator determines equality by comparing the hash values of the two <see
	/// cref="Options"/> instances. If either operand is <see langword="null"/>,  it is compared against <see
	/// langword="null"/> to determine equality.</remarks>
	/// <param name="left">The left-hand operand to compare. Can be <see langword="null"/>.</param>
	/// <param name="right">The right-hand operand to compare. Can be <see langword="null"/>.</param>
	/// <returns><see langword="true"/> if both <paramref name="left"/> and <paramref name="right"/>  are <see
	/// langword="null"/>, or if their hash values are equal; otherwise, <see langword="false"/>.</returns>
	public static bool operator ==(Options left, Options right)
	{
		if (left is null) return right is null;
		return left.Equals(right);
	}
	
	/// <summary>
	/// Determines whether two <see cref="Options"/> instances are not equal.
	/// </summary>
	/// <remarks>This operator compares the hash values of the two <see cref="Options"/> instances. Two
	/// <see langword="null"/> operands are considered equal.</remarks>
	/// <param name="left">The first <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <param name="right">The second <see cref="Options"/> instance to compare. Can be <see langword="null"/>.</param>
	/// <returns><see langword="true"/> if the hash values of <paramref name="left"/> and <paramref name="right"/>  are not equal;
	/// otherwise, <see langword="false"/>.</returns>
	public static bool operator !=(Options left, Options right) => !(left == right);

	/// <summary>
	/// Serializes a instance to the given <see cref="IWriter"/> which will create the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="writer">The amount instance of <see cref="IWriter"/> to write to.</param>
	public void Write(IWriter writer)
	{
		// Only values that are set are written. The matching Read leaves absent keys at their
		// current values.
		if (MaxRecentFiles.HasValue)
			writer.WriteInt32("maxRecent", MaxRecentFiles.Value);
		if (HasEmbeddedOptions)
			writer.Write("embeddedOptions", EmbeddedOptions);
		if (HasEditorOptions)
			writer.Write("editorOptions", EditorOptions);
		if (HasEditorTheme)
			writer.Write("editorTheme", EditorTheme);
		if (HasEditorLayout)
			writer.Write("editorLayout", EditorLayout);
		if (HasLanguageOptions)
			writer.WriteArray("languageOptions", _languageOptions.Where(l => l.HasEditorOptions));
		if (HasAdvancedFlags)
			writer.WriteArray("flags", AdvancedFlags);
		if (UseEditorCulture.HasValue)
			writer.WriteBoolean("useEditorCulture", UseEditorCulture.Value);
	}

	/// <summary>
	/// Deserializes this object from the given <see cref="IReader"/> which was created from the Windows Registry Key or the "plist" file key structure.
	/// </summary>
	/// <param name="reader">The reader instance to read from.</param>
	public void Read(IReader reader)
	{
		if (reader.TryReadInt32("maxRecent", out var maxRecent))
			MaxRecentFiles = maxRecent;
		if (reader.TryRead<EmbeddedOptions>("embeddedOptions", out var embeddedOptions))
			EmbeddedOptions = embeddedOptions;
		if (reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
			EditorOptions = editorOptions;
		if (reader.TryRead<EditorTheme>("editorTheme", out var editorTheme))
			EditorTheme = editorTheme;
		if (reader.TryRead<LayoutOptions>("editorLayout", out var editorLayout))
			EditorLayout = editorLayout;
		if (reader.TryReadArray<LanguageOptions>("languageOptions", out var langOptions))
		{
			// A stored language array replaces the whole set instead of merging into it.
			_languageOptions.Clear(); _languageOptions.UnionWith(langOptions);
		}
		if (reader.TryReadArray<OptionsFlag>("flags", out var flags))
			AdvancedFlags = new HashSet<OptionsFlag>(flags);
		if (reader.TryReadBoolean("useEditorCulture", out var useEditorCulture))
			UseEditorCulture = useEditorCulture;
	}

}
