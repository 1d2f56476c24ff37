/*
 * Builds a new IronPython PythonList from an outgoing enumerable, optionally running each non-null
 * item through a second converter. Strings and incoming conversions are declined by returning
 * false, while other non-enumerables raise a conversion error.
 */
using System;
using System.Collections;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  /// <summary>
  /// marshals from IEnumerable to IronPython.List
  /// </summary>
  public class IronPythonListMarsh : ParamValueCollectionConverter
  {
    /// <summary>
    /// Converter to use on list items
    /// </summary>
    private readonly IParamValueConverter _itemConverter;

    /// <summary>
    /// flag whether the marsh has item converter
    /// </summary>
    private readonly bool _hasConverter;

    /// <summary>
    /// default ctor
    /// </summary>
    public IronPythonListMarsh(
    ) : base(
        new ParamConverterIdentity(new Guid("98eff0b7-88d2-4d84-aaaa-d99f0b6beb62"), "IronPython List Converter", "teltera.rhinocode.ironpython"),
        new ParamType(typeof(global::IronPython.Runtime.PythonList)),
        ParamType.Any
      )
    {
      Category = "Data Structures";
      Description = "Converts given enumerable to an IronPython \"list\"";
    }

    /// <summary>
    /// marsh with the given item converter
    /// </summary>
    /// <param name="itemConverter">converter to use for the items</param>
    public IronPythonListMarsh(IParamValueConverter itemConverter) : this()
    {
      _itemConverter = itemConverter;
      // _hasConverter is set only here, so with the parameterless constructor items are added
      // unconverted.
      _hasConverter = true;
      Description = $"Converts to IronPython \"list\" and applies \"{itemConverter.Id.Name}\" converter to each item of given enumerable";
    }

    /// <inheritdoc />
    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      // A string is itself IEnumerable, so it is rejected before the enumerable check; otherwise
      // it would become a list of characters.
      if (data is string)
      {
        target = null;
        return false;
      }
      if (direction == ConvertDirection.Incoming)
      {
        target = null;
        return false;
      }
      if (!(data is IEnumerable enumerable))
      {
        throw data is null ? new ParamConvertException("null", this) : new ParamConvertException(data.GetType(), this);
      }

      // TargetType is the PythonList type given to the base constructor. The list is created with
      // its parameterless constructor and filled through IList.Add.
      var lst = (IList)Activator.CreateInstance(TargetType.Type);
      try
      {
        foreach (var o in enumerable)
        {
          // Nulls are added as they are and never reach the item converter.
          if (o is null)
          {
            lst.Add(o);
          }
          else if (!_hasConverter)
          {
            lst.Add(o);
          }
          else
          {
            // Items the item converter fails to cast are dropped, so three inputs with one failure
            // give a two-item list.
            if (_itemConverter.Cast(direction, o, out var item))
            {
              lst.Add(item);
            }
          }
        }
      }
      catch (ArgumentNullException)
      {
        throw new ParamConvertException("list", this);
      }

      target = lst;
      return true;
    }
  }
}
