/*
 * Owns a native mesh conduit. The constructor creates it from pinned shaded settings, and
 * AppendMeshes passes mesh batches to it. Enable and Disable switch it on or off and request a
 * redraw, while Dispose or the finalizer disables and deletes it. Native calls and the Enabled
 * flag are guarded by _sync, and the conduit's native memory size is reported to the GC as memory
 * pressure.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime.InteropWrappers;
using Grasshopper2.Display;
using Grasshopper2.Extensions;

namespace Grasshopper2
{
    internal sealed class G2MeshConduit : IDisposable
    {
        /// <summary>
        /// IntPtr.Zero marks the conduit as disposed, which EnsureNotDisposed_NoLock checks.
        /// </summary>
        private  IntPtr _native;
        /// <summary>
        /// Bytes last reported by the native conduit; this is the amount removed from GC memory
        /// pressure on dispose.
        /// </summary>
        private ulong _memory;
        private RhinoDoc _doc;

        public bool Enabled { get; private set; }
        private readonly object _sync = new object();

        public G2MeshConduit(ShadedDisplaySettings settings, RhinoDoc doc, bool rhino = false)
        {
            // Pinning lasts only for the create call; the handle is freed in finally even when
            // creation fails and the constructor throws.
            var pinned = System.Runtime.InteropServices.GCHandle.Alloc(settings, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                _native = UnsafeNativeMethods.RHC_GH2_CreateG2MeshConduit(pinned.AddrOfPinnedObject(), rhino);
                if (_native == IntPtr.Zero)
                    throw new InvalidOperationException("Failed to create native G2 mesh conduit.");
            }
            finally
            {
                pinned.Free();
            }

            Enabled = false;
            _memory = 0;
            this._doc = doc;
        }

        ~G2MeshConduit()
        {
            try
            {
                // The disposing flag is not consulted, so the finalizer runs the same native
                // teardown as Dispose.
                Dispose(false);
            }
            catch
            {
                // never throw from finalizer
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            lock (_sync)
            {
                // A zero handle means the conduit is already disposed, so repeated Dispose calls
                // do nothing.
                if (_native == IntPtr.Zero)
                    return;

                if (Enabled)
                {
                    // A failure to disable is ignored so that deletion still proceeds.
                    try { UnsafeNativeMethods.RHC_GH2_DisableG2MeshConduit(_native); } catch { /* ignore */ }
                    Enabled = false;
                }

                try
                {
                    UnsafeNativeMethods.RHC_GH2_DeleteG2MeshConduit(_native);
                    _native = IntPtr.Zero;
                    if (_memory > 0)
                        GC.RemoveMemoryPressure((long)_memory);
                    _memory = 0;
                }
                finally
                {
                    // Clearing the handle in finally marks the object disposed even if the native
                    // delete throws, so a later Dispose does not delete it again.
                    _native = IntPtr.Zero;
                }
            }
        }

        public void AppendMeshes(IEnumerable<Mesh> meshes)
        {
            // Snapshot meshes list so we don't hold references in a weird way
            var list = new List<GeometryBase>();
            // Null meshes are skipped; if none remain, the method returns without taking the lock
            // or calling native code.
            foreach (var m in meshes)
                if (m != null) list.Add(m);

            if (list.Count == 0) return;

            lock (_sync)
            {
                EnsureNotDisposed_NoLock();

                // The geometry array wrapper is disposed right after the append call, so its
                // native array lives only for that call.
                using (var array = new Rhino.Runtime.InteropWrappers.SimpleArrayGeometryPointer(list))
                {
                    UnsafeNativeMethods.RHC_GH2_AppendToG2MeshConduit(_native, array.ConstPointer());
                }

                // These keep the managed meshes reachable until the native append has finished
                // with their pointers.
                GC.KeepAlive(meshes);
                GC.KeepAlive(list);

                var current = UnsafeNativeMethods.RHC_GH2_G2MeshConduitMemory(_native);
                // Only growth is added as pressure: going from 1000 to 1500 bytes adds 500, while
                // a drop to 800 adds nothing and just records 800.
                if (_memory < current)
                    GC.AddMemoryPressure((long)(current - _memory));

                _memory = current;
            }
        }

        public void Enable()
        {
            lock (_sync)
            {
                EnsureNotDisposed_NoLock();

                // The native enable runs only on a change from disabled to enabled, but a redraw
                // is requested on every call.
                if (!Enabled)
                {
                    UnsafeNativeMethods.RHC_GH2_EnableG2MeshConduit(_native);
                    Enabled = true;
                }
            }
            // outside lock to avoid lock-order inversions
            _doc.RedrawAndReturnImmediately();
        }

        public void Disable()
        {
            lock (_sync)
            {
                // Unlike Dispose, Disable throws on a disposed conduit, and it calls native
                // disable only when the conduit is currently enabled.
                EnsureNotDisposed_NoLock();

                if (Enabled)
                {
                    UnsafeNativeMethods.RHC_GH2_DisableG2MeshConduit(_native);
                    Enabled = false;
                }
            }
            _doc.RedrawAndReturnImmediately();
        }

        private void EnsureNotDisposed_NoLock()
        {
            if (_native == IntPtr.Zero)
                throw new ObjectDisposedException(nameof(G2MeshConduit));
        }
    }
}
