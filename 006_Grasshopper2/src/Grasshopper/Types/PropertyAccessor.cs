/*
 * Snapshots, at construction, the public instance properties of an object that have public getters
 * and setters and pass a filter, wrapping each as a TypeProperty bound to that object. A
 * PropertyNumericRangeAttribute on a property, including an inherited one, is copied to the
 * wrapper's AttributeNumericRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Types
{
  public sealed class PropertyAccessor
  {
    private readonly TypeProperty[] _properties;

    /// <summary>
    /// The default filter accepts every readable and writable property.
    /// </summary>
    public PropertyAccessor(object instance) : this(instance, (info) => true) { }

    /// <summary>
    /// Accepts only properties whose declared type is exactly one of allowedTypes; subclasses do
    /// not match, since the check is a set lookup.
    /// </summary>
    public PropertyAccessor(object instance, params Type[] allowedTypes) : this(instance, (new MultiTypeChecker(allowedTypes)).Check) { }

    public PropertyAccessor(object instance, Func<PropertyInfo, bool> filter)
    {
      Instance = instance ?? throw new ArgumentNullException(nameof(instance));
      if (filter == null)
        throw new ArgumentNullException(nameof(filter));

      var probes = instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
      var properties = new List<TypeProperty>(probes.Length);

      foreach (var probe in probes)
      {
        if (probe.CanRead && probe.CanWrite && filter(probe))
        {
          var getter = probe.GetMethod;
          var setter = probe.SetMethod;

          // Only bind if both methods are non-null and public:
          if (getter != null && setter != null && getter.IsPublic && setter.IsPublic)
          {
            var p = new TypeProperty(instance, probe.Name, getter, setter);
            var att = probe.GetCustomAttribute(typeof(PropertyNumericRangeAttribute), true);
            if (att != null)
              p.AttributeNumericRange = ((PropertyNumericRangeAttribute)att).Range;
            properties.Add(p);
          }
        }
      }

      // The list is fixed here and never rediscovered; its order follows GetProperties.
      _properties = properties.ToArray();
    }

    public object Instance { get; }

    public int Count => _properties.Length;

    public TypeProperty this[int index] => _properties[index];

    public IEnumerable<TypeProperty> Properties
    {
      get
      {
        for (int i = 0; i < _properties.Length; i++)
          yield return _properties[i];
      }
    }

    // Special case useful for specifying multiple types when constructing property helpers.
    private sealed class MultiTypeChecker
    {
      private readonly HashSet<Type> _hash;

      public MultiTypeChecker(params Type[] types)
      {
        _hash = new HashSet<Type>();
        foreach (var type in types)
          _hash.Add(type);
      }

      public bool Check(PropertyInfo info) => _hash.Contains(info.PropertyType);
    }
  }
}
