using System.Runtime.CompilerServices;
using System.Threading;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2.Display;

/// <summary>
/// Gives each GH-side <see cref="Mesh"/> an identifier that stays with it for its life.
/// Nothing here keeps a mesh alive: rows go when the garbage collector takes their mesh.
/// </summary>
static class MeshGpuRegistry
{
  /// <summary>Per-mesh state, arriving together on a single reference.</summary>
  private sealed class Entry
  {
    /// <summary>
    /// The counter starts at 0 and is always incremented before use, so issued tokens start at 1.
    /// </summary>
    public readonly ulong Token;   // 0 is reserved for "no mesh"
    /// <summary>
    /// Written before the volatile flag, so a reader that sees the flag also sees the value.
    /// </summary>
    public uint Signature;         // forced by HasSignature — value first, then the flag
    public volatile bool HasSignature;

    public Entry(ulong token) { Token = token; }
  }

  static readonly ConditionalWeakTable<Mesh, Entry> _entries = new();
  static long _nextToken = 0L;

  /// <summary>One table lookup instead of one per question asked of a mesh.</summary>
  private static Entry GetEntry(Mesh mesh) => _entries.GetValue(mesh,
    _ => new Entry((ulong)Interlocked.Increment(ref _nextToken)));

  /// <summary>Token for the mesh, or 0 for no mesh.</summary>
  internal static ulong GetOrCreateToken(Mesh mesh)
    => mesh is null ? 0ul : GetEntry(mesh).Token;

  /// <summary>Attribute signature of the mesh, computed once per mesh.</summary>
  internal static uint GetOrComputeSignature(Mesh mesh)
  {
    if (mesh is null) return 0u;
    var entry = GetEntry(mesh);
    // Two threads may both compute the signature; each stores the same value for the same mesh.
    if (!entry.HasSignature)
    {
      var nativeMesh = Rhino.Runtime.Interop.NativeGeometryConstPointer(mesh);
      entry.Signature = UnsafeNativeMethods.RHC_GH2_MeshAttributeSignature(nativeMesh);
      entry.HasSignature = true;
    }
    return entry.Signature;
  }

  /// <summary>
  /// Hash identifying a run of meshes, built up token by token and finished with
  /// the run's signature and size.
  /// </summary>
  internal struct BatchId
  {
    private const ulong Seed     = 0xcbf29ce484222325;
    private const ulong RangeBit = 0x4000000000000000; // top bit of 62
    private const ulong RangeMask  = 0x3FFFFFFFFFFFFFFF; // below it

    private ulong _h;
    private int _count;

    internal static BatchId Begin() => new() { _h = Seed, _count = 0 };

    /// <summary>
    /// The order of the tokens changes the hash, so the same meshes in a different order give a
    /// different id.
    /// </summary>
    internal void Add(ulong token) { _h = Mix(_h ^ token); _count++; }

    internal ulong Finish(uint signature)
    {
      var z = Mix(_h ^ signature);
      z = Mix(z ^ (ulong)_count); // a shared token means nothing without how many share it
      // The top bit is always set and the bit above it always cleared, so ids stay in one fixed
      // range.
      return RangeBit | (z & RangeMask);
    }

    private static ulong Mix(ulong z)
    {
      z = (z ^ (z >> 30)) * 0xbf58476d1ce4e5b9;
      z = (z ^ (z >> 27)) * 0x94d049bb133111eb;
      return z ^ (z >> 31);
    }
  }
}
