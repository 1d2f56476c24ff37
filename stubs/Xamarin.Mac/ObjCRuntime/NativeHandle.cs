// Compile-only stand-in for the macOS bindings (Xamarin.Mac): ObjCRuntime.NativeHandle, a native object
// pointer. It keeps its value.
namespace ObjCRuntime
{
  public readonly struct NativeHandle : IEquatable<NativeHandle>
  {
    readonly IntPtr handle;

    public NativeHandle(IntPtr handle) => this.handle = handle;

    public static NativeHandle Zero => default;

    public IntPtr Handle => handle;

    public static implicit operator IntPtr(NativeHandle value) => value.handle;
    public static implicit operator NativeHandle(IntPtr value) => new NativeHandle(value);
    public static bool operator ==(NativeHandle left, NativeHandle right) => left.handle == right.handle;
    public static bool operator !=(NativeHandle left, NativeHandle right) => left.handle != right.handle;

    public bool Equals(NativeHandle other) => handle == other.handle;
    public override bool Equals(object obj) => obj is NativeHandle other && Equals(other);
    public override int GetHashCode() => handle.GetHashCode();
  }
}
