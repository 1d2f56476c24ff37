/*
 * Extension methods that hand a Rhino display pipeline's native pointer, found through
 * DisplayPipelinePtr, to native routines that draw a mesh batch with shaded settings or that query
 * and clear a cache.
 */
using System;
using Grasshopper2.Display;
using Rhino.Display;
using Rhino.Runtime.InteropWrappers;

namespace Grasshopper2
{
    internal static class DirectDrawing
    {
        public static bool DrawG2(this DisplayPipeline pipe, SimpleArrayGeometryPointer meshes, ShadedDisplaySettings ds, ulong batchId)
        {
            // A null mesh array means nothing to draw and reports success; false is kept for when
            // no native pipeline pointer is found.
            if (meshes == null) return true; 

            IntPtr display = DisplayPipelinePtr.TryGet(pipe);
            if (display == IntPtr.Zero) return false;

            // Pinning keeps the settings' address fixed while the native call reads it, and the
            // finally block unpins it even if the call throws.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(ds, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                return UnsafeNativeMethods.RHC_GH2_MeshDrawDirect(display, meshes.ConstPointer(), handle.AddrOfPinnedObject(), batchId);
            }
            finally
            {
                handle.Free();
            }
        }

        public static void ClearCache(this DisplayPipeline pipe)
        {
            UnsafeNativeMethods.RHC_GH2_RequestClearCache(DisplayPipelinePtr.TryGet(pipe));
        }

        public static int CacheCount(this DisplayPipeline pipe)
        {
            return UnsafeNativeMethods.RHC_GH2_CacheCount(DisplayPipelinePtr.TryGet(pipe));
        }
    }
}
