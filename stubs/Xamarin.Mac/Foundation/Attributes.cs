// Compile-only stand-in for the macOS bindings (Xamarin.Mac): the attributes that register managed
// classes and methods with the Objective-C runtime (Register, Export) and keep them from the linker
// (Preserve). They only carry their values.
namespace Foundation
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
  public sealed class RegisterAttribute : Attribute
  {
    public RegisterAttribute(string name) => Name = name;
    public string Name { get; }
  }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
  public class ExportAttribute : Attribute
  {
    public ExportAttribute(string selector) => Selector = selector;
    public string Selector { get; }
  }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class PreserveAttribute : Attribute
  {
    public bool Conditional { get; set; }
  }
}
