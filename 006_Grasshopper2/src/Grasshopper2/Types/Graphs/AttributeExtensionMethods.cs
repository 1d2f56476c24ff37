using Grasshopper2.Data.Meta;

using Rhino.Display;


namespace Grasshopper2.Types.Graphs;

/// <summary>
/// Provides extension methods for converting <see cref="StandardAttribute"/> values to their corresponding metadata
/// names and for setting standard graph properties on <see cref="MetaData"/> objects.
/// </summary>
/// <remarks>These extension methods enable consistent use of standard attribute names and simplify the process
/// of applying common graph properties, such as size, tint, and icon, to metadata objects. They are intended to
/// streamline metadata manipulation in graph-related workflows.</remarks>
public static class AttributeExtensionMethods {
	/// <summary>
	/// Converts the specified <see cref="StandardAttribute"/> value to its corresponding metadata name.
	/// </summary>
	/// <param name="attribute">The <see cref="StandardAttribute"/> value to convert to a metadata name.</param>
	/// <returns>A <see cref="MetaName"/> instance representing the metadata name that corresponds to the specified <paramref
	/// name="attribute"/>.</returns>
	public static MetaName ToName(this StandardAttribute attribute) => attribute.ToString();

	/// <summary>
	/// Creates a new <see cref="MetaData"/> instance that represents a graph with the specified size.
	/// </summary>
	/// <param name="meta">The metadata object to copy and extend with the graph size. Must not be null.</param>
	/// <param name="size">The size of the graph to include in the metadata.</param>
	/// <returns>A new <see cref="MetaData"/> instance that includes the specified graph size.</returns>
	public static MetaData SetGraphSize(this MetaData meta, double size) => meta.Add(StandardAttribute.Size.ToName(), size);
	/// <summary>
	/// Creates a new <see cref="MetaData"/> instance that includes the specified graph tint color.
	/// </summary>
	/// <param name="meta">The original metadata to copy and extend with the graph tint color.</param>
	/// <param name="tint">The color to associate with the graph tint.</param>
	/// <returns>A new <see cref="MetaData"/> instance containing all data from the original, along with the specified graph
	/// tint color.</returns>
	public static MetaData SetGraphTint(this MetaData meta, global::Eto.Drawing.Color tint) => meta.Add(StandardAttribute.Tint.ToName(), tint);
	/// <summary>
	/// Creates a new <see cref="MetaData"/> instance with the specified graph icon applied.
	/// </summary>
	/// <param name="meta">The original metadata to which the graph icon will be added. Cannot be null.</param>
	/// <param name="icon">The <see cref="PointStyle"/> icon to associate with the metadata. Must be a valid point style value.</param>
	/// <returns>A new <see cref="MetaData"/> instance that includes the specified graph icon.</returns>
	public static MetaData SetGraphIcon(this MetaData meta, PointStyle icon) => meta.Add(StandardAttribute.Icon.ToName(), icon.ToString());

}
