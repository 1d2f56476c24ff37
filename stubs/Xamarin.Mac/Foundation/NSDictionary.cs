// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSDictionary and
// NSMutableDictionary.
using System.Collections;
using System.Collections.Generic;

namespace Foundation
{
  public class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
  {
    /// <summary>
    /// Always zero here, unlike Foundation, which counts the entries.
    /// </summary>
    public nuint Count { get; }

    public static NSDictionary FromObjectsAndKeys(object[] objects, object[] keys) => throw ObjCRuntime.MacOnly.Error;

    public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator() => throw ObjCRuntime.MacOnly.Error;
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class NSMutableDictionary : NSDictionary
  {
    public NSMutableDictionary() { }

    public void Add(NSObject key, NSObject value) => throw ObjCRuntime.MacOnly.Error;
    public void SetValuesForKeysWithDictionary(NSDictionary keyedValues) => throw ObjCRuntime.MacOnly.Error;
  }
}
