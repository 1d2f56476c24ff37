// Compile-only stand-in for the macOS bindings (Xamarin.Mac): Foundation.NSUserDefaults, the user's
// preferences database (a property list of the application's domain).
namespace Foundation
{
  public enum NSUserDefaultsType
  {
    UserName,
    SuiteName,
  }

  public class NSUserDefaults : NSObject
  {
    /// <summary>
    /// Ignores both arguments and throws through NSObject's constructor; the real one opens the
    /// named user's or suite's defaults.
    /// </summary>
    public NSUserDefaults(string name, NSUserDefaultsType type) { }

    public static NSUserDefaults StandardUserDefaults => throw ObjCRuntime.MacOnly.Error;

    public NSObject this[string key] { get => throw ObjCRuntime.MacOnly.Error; set => throw ObjCRuntime.MacOnly.Error; }

    public bool BoolForKey(string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public string StringForKey(string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public NSDictionary DictionaryForKey(string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public NSDictionary ToDictionary() => throw ObjCRuntime.MacOnly.Error;
    public void SetString(string value, string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public void SetBool(bool value, string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public void SetInt(nint value, string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public void SetDouble(double value, string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public void RemoveObject(string defaultName) => throw ObjCRuntime.MacOnly.Error;
    public bool Synchronize() => throw ObjCRuntime.MacOnly.Error;
  }
}
