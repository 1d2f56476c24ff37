using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using System.Reflection;

using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public abstract class ParamConstraint : IParamConstraint
{
  /// <summary>
  /// Attempts to create a new <see cref="IGH_Param"/> from this constraint.
  /// </summary>
  /// <param name="param">The resulting <see cref="IGH_Param"/> when this call successfully returns.</param>
  /// <returns>true if resulting <see cref="IGH_Param"/> could be created; otherwise false.</returns>
  public abstract bool TryCreateParameter(out IGH_Param param);

  /// <summary>
  /// Attempts to create a <see cref="IGH_Goo"/> from the specified value.
  /// </summary>
  /// <param name="value">The value to try and convert to a <see cref="IGH_Goo"/>.</param>
  /// <param name="goo">The resulting <see cref="IGH_Goo"/> when the call successfully returns.</param>
  /// <returns>true if the a resulting <see cref="IGH_Goo"/> could be created; otherwise false.</returns>
  protected abstract bool TryCreateGoo(object value, out IGH_Goo goo);

  /// <summary>
  /// Attempts to create a <see cref="IGH_Structure"/> from the specified value.
  /// </summary>
  /// <param name="value">The value to try and convert to a <see cref="IGH_Structure"/>.</param>
  /// <param name="data">The resulting <see cref="IGH_Structure"/> when the call successfully returns.</param>
  /// <returns>true if the a resulting <see cref="IGH_Structure"/> could be created; otherwise false.</returns>
  public bool TryCreateData(object value, out IGH_Structure data)
  {
    data = null;

    // convert IGH_Structure to IGH_Structure
    if (value is GH_Structure<IGH_Goo> structure)
      return TryCreateData((IGH_Structure)structure, out data);

    // convert IGH_Structure to IGH_Structure
    if (value is IGH_Structure structure1)
      return TryCreateData(structure1, out data);

    // convert IGH_DataTree to IGH_Structure
    if (value is IGH_DataTree dataTree)
      return TryCreateData(dataTree, out data);

    // convert IEnumerable to IGH_Structure
    if (value is System.Collections.IEnumerable enumerable && value is not string)
      return TryCreateData(enumerable, out data);

    // value is not structure or collection
    // convert value to single goo and insert it into a IGH_Structure
    if (TryCreateGoo(value, out IGH_Goo goo))
    {
      var result = new GH_Structure<IGH_Goo>();
      result.Append(goo);

      data = result;
      return true;
    }

    return false;
  }

  /// <summary>
  /// Attempts to create a <see cref="IGH_Structure"/> from the specified <see cref="IGH_Structure"/>.
  /// </summary>
  /// <param name="dataStruct">The structure to try and convert.</param>
  /// <param name="data">The resulting <see cref="IGH_Structure"/> when the call successfully returns.</param>
  /// <returns>true if resulting <see cref="IGH_Structure"/> could be created; otherwise false.</returns>
  public bool TryCreateData(IGH_Structure dataStruct, out IGH_Structure data)
  {
    data = null;

    var structure = new GH_Structure<IGH_Goo>();

    // Paths are copied even when empty, so the branch layout is kept; one failing item fails the
    // whole conversion with data null.
    for (int i = 0; i < dataStruct.PathCount; i++)
    {
      var path = dataStruct.get_Path(i);
      structure.EnsurePath(path);

      // convert each item in the dataStruct to a IGH_Goo and insert it in the IGH_DataTree<IGH_Goo>
      foreach (var item in dataStruct.get_Branch(path))
      {
        if (TryCreateGoo(item, out var value))
          structure.Append(value, path);
        else
        {
          // break operation if we failed to convert value into a IGH_Goo
          return false;
        }
      }
    }

    data = structure;
    return true;
  }

  /// <summary>
  /// Attempts to create a <see cref="IGH_Structure"/> from the specified <see cref="IGH_DataTree"/>.
  /// </summary>
  /// <param name="dataStruct">The DataTree to try and convert.</param>
  /// <param name="data">The resulting <see cref="IGH_Structure"/> when the call successfully returns.</param>
  /// <returns>true if resulting <see cref="IGH_Structure"/> could be created; otherwise false.</returns>
  public bool TryCreateData(IGH_DataTree dataTree, out IGH_Structure data)
  {
    data = null;

    // bail if we have no tree
    if (dataTree is null)
      return false;

    // only try to convert DataTree<>
    if (typeof(DataTree<>) != dataTree.GetType().GetGenericTypeDefinition())
      return false;

    // now use reflection to get the paths collection and the get branch method
    var dataTreeType = dataTree.GetType();
    var paths = dataTreeType.GetProperty("Paths");
    // Looked up by name on the concrete DataTree<T>, since IGH_DataTree does not expose typed
    // paths and branches here.
    var branch = dataTreeType.GetMethod("Branch", [typeof(GH_Path)]);

    var structure = new GH_Structure<IGH_Goo>();

    // enumerate the paths collection of the tree
    foreach (var path in (IEnumerable<GH_Path>)paths.GetValue(dataTree))
    {
      structure.EnsurePath(path);

      // convert each item in the dataTree to a IGH_Goo and insert it in the IGH_Structure<IGH_Goo>
      foreach (var item in (System.Collections.IEnumerable)branch.Invoke(dataTree, [path]))
      {
        if (TryCreateGoo(item, out var value))
          structure.Append(value, path);
        else
        {
          // break operation if we failed to convert value into a IGH_Goo
          return false;
        }
      }
    }

    data = structure;
    return true;
  }

  /// <summary>
  /// Attempts to create a <see cref="IGH_Structure"/> from the specified <see cref="System.Collections.IEnumerable"/>.
  /// </summary>
  /// <param name="dataList">The list to try and convert.</param>
  /// <param name="data">The resulting <see cref="IGH_Structure"/> when the call successfully returns.</param>
  /// <returns>true if resulting <see cref="IGH_Structure"/> could be created; otherwise false.</returns>
  public bool TryCreateData(System.Collections.IEnumerable dataList, out IGH_Structure data)
  {
    data = null;

    var structure = new GH_Structure<IGH_Goo>();
    // A flat list goes into the single branch {0}; an empty list still gives one empty branch.
    var path = new GH_Path(0);
    structure.EnsurePath(path);

    // then we convert each item in the list into a IGH_Goo and insert it into the IGH_List<IGH_Goo>
    foreach (var item in dataList)
    {
      if (TryCreateGoo(item, out var value))
        structure.Append(value, path);
      else
      {
        // break operation if we failed to convert value into a IGH_Goo
        return false;
      }
    }

    data = structure;
    return true;
  }

  /// <summary>
  /// Deserializes data from the specified <see cref="IReader"/>.
  /// </summary>
  /// <param name="reader">The reader from which to deserialize.</param>
  public abstract void Read(IReader reader);

  /// <summary>
  /// Serializes the current script into a specified <see cref="IWriter"/>.
  /// </summary>
  /// <param name="writer">The writer to which to serialize the script.</param>
  public abstract void Write(IWriter writer);
}
