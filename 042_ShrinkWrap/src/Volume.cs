/*
 * Wraps a native float grid handle so that mesh or point input can be turned into a volume, edited
 * in place, and turned back into a mesh. The Create methods send geometry, voxel size and band
 * widths to UnsafeNativeMethods and wrap the returned pointer. Offset, Smooth, Transform and the
 * in-place booleans then act on that same pointer, and ToMesh hands the volume to FloatMesh to
 * extract a surface. ShrinkWrapForRhinoCommon calls these in the order create, optional offset,
 * optional Laplacian smoothing, then ToMesh. Each token-taking method builds an Interrupter for
 * one native call and disposes it afterwards.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace ShrinkWrap
{
    /// <summary>
    /// Owns the native grid held in m_ptr, which is deleted once, either by Dispose or by the
    /// finalizer.
    /// </summary>
    class Volume : IDisposable
    {
        #region members
        /// <summary>
        /// Native grid handle. IntPtr.Zero means no grid is held; it is the state after
        /// InternalDispose and the value InternalDispose checks before deleting.
        /// </summary>
        IntPtr m_ptr = IntPtr.Zero;
        #endregion

        #region enums
        /// <summary>
        /// These are bit flags, so values combine with |. For example, UnsignedDistanceField |
        /// DisableRenormalization is 1 | 4 = 5, and CreateFromMesh passes that to the native call
        /// as (uint)5.
        /// </summary>
        [Flags]
        public enum MeshToVolumeFlags : int
        {
            None = 0,
            UnsignedDistanceField = 1 << 0,
            DisableIntersectingVoxelRemoval = 1 << 1,
            DisableRenormalization = 1 << 2,
            DisableNarrowBandTrimming = 1 << 3
        }

        /// <summary>
        /// Values are numbered implicitly from Gaussian = 0. Laplacian, the type the shrink wrap
        /// uses, reaches the native Smooth call as (uint)1 and Median as 4, so inserting or
        /// reordering members changes what is sent.
        /// </summary>
        public enum SmoothType : uint
        {
            Gaussian = 0,
            Laplacian,
            Mean,
            MeanCurvature,
            Median
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Takes ownership of a pointer returned by a native create call, and this Volume deletes
        /// it on disposal. Wrapping the same pointer in two Volumes would delete it twice.
        /// </summary>
        internal Volume(IntPtr ptr)
        {
            m_ptr = ptr;
        }

        public Volume()
        {
            // IntPtr.Zero as the source asks the native side for a grid with no source volume. The
            // constructor below uses the same call with a real source.
            m_ptr = UnsafeNativeMethods.VDB_FloatGrid_New(IntPtr.Zero);
        }

        public Volume(Volume volume)
            {
            // A null source falls back to the same native call as the parameterless constructor
            // instead of throwing.
            if (volume == null)
            {
                m_ptr = UnsafeNativeMethods.VDB_FloatGrid_New(IntPtr.Zero);
            }
            else
            {
                IntPtr ptrSrc = volume.ConstPointer();
                m_ptr = UnsafeNativeMethods.VDB_FloatGrid_New(ptrSrc);
            }
            // Keeps the source, and so its finalizer that deletes its grid, from running before
            // VDB_FloatGrid_New has returned.
            GC.KeepAlive(volume);
        }
        #endregion

        #region Transform and Cleanup
        
        /// <summary>
        /// An invalid transform returns false without any native call. Otherwise the 4x4 matrix is
        /// flattened to 16 doubles and their count is passed alongside. The create methods use this
        /// to shift a new grid by a center offset.
        /// </summary>
        public bool Transform(Transform xform)
        {
            if (!xform.IsValid)
                return false;

            double[] data = xform.ToDoubleArray(false);
            return UnsafeNativeMethods.VDB_FloatGrid_Transform(m_ptr, data.Length, data);
        }
        #endregion

        #region Boolean
        /// <summary>
        /// Edits this volume's grid in place and returns the native result flag. The argument is
        /// passed by its const pointer and must not be null.
        /// </summary>
        public bool BooleanUnion(Volume volume)
        {
            if (volume == null)
                throw new ArgumentNullException(nameof(volume));
            
            IntPtr ptrSrc = NonConstPointer();
            IntPtr ptrOtherSrc = volume.ConstPointer();
            var rc = UnsafeNativeMethods.VDB_FloatGrid_BooleanUnion(ptrSrc, ptrOtherSrc);
            // This runs after the native call, so volume stays alive through the call.
            GC.KeepAlive(volume);
            return rc;
        }

        /// <summary>
        /// Same pattern as BooleanUnion: this grid is edited, and the other volume is kept
        /// reachable until the call returns.
        /// </summary>
        public bool BooleanDifference(Volume volume)
        {
            if (volume == null)
                throw new ArgumentNullException(nameof(volume));

            IntPtr ptrSrc = NonConstPointer();
            IntPtr ptrOtherSrc = volume.ConstPointer();
            var rc = UnsafeNativeMethods.VDB_FloatGrid_BooleanDifference(ptrSrc, ptrOtherSrc);
            GC.KeepAlive(volume);
            return rc;
        }

        public bool BooleanIntersection(Volume volume)
        {
            if (volume == null)
                throw new ArgumentNullException(nameof(volume));

            IntPtr ptrSrc = NonConstPointer();
            IntPtr ptrOtherSrc = volume.ConstPointer();
            var rc = UnsafeNativeMethods.VDB_FloatGrid_BooleanIntersection(ptrSrc, ptrOtherSrc);
            GC.KeepAlive(volume);
            return rc;
        }
        #endregion

        #region Offset, Smooth
        /// <summary>
        /// Passes IntPtr.Zero as the interrupter, so this call cannot be cancelled. DoShrinkWrap
        /// uses the token overload instead.
        /// </summary>
        public bool Offset(double offset)
        {
            IntPtr ptrSrc = NonConstPointer();
            return UnsafeNativeMethods.VDB_FloatGrid_Offset(ptrSrc, offset, IntPtr.Zero);
        }

        /// <summary>
        /// Interrupter.CreateFromCancellationToken may give null, in which case IntPtr.Zero is
        /// passed just as in the token-free overload. The interrupter is disposed only after the
        /// native call has returned.
        /// </summary>
        public bool Offset(double offset, CancellationToken cancelToken)
        {
            var interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
            var ptrInter = null != interrupter ? interrupter.NonConstPointer() : IntPtr.Zero;
            IntPtr ptrSrc = NonConstPointer();
            var rc = UnsafeNativeMethods.VDB_FloatGrid_Offset(ptrSrc, offset, ptrInter);
            interrupter?.Dispose();

            return rc;
        }

        public bool Smooth(SmoothType smoothType, int iterations, int width)
                {
            IntPtr ptrSrc = NonConstPointer();
            return UnsafeNativeMethods.VDB_FloatGrid_Smooth(ptrSrc, (uint)smoothType, iterations, width, IntPtr.Zero); 
        }

        /// <summary>
        /// iterations is passed through unchanged. The point-cloud shrink wrap converts
        /// SmoothingIterations with Convert.ToInt16 first, so values above 32767 throw there before
        /// reaching this call.
        /// </summary>
        public bool Smooth(SmoothType smoothType, int iterations, int width, CancellationToken cancelToken)
        {
            var interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
            var ptrInter = null != interrupter ? interrupter.NonConstPointer() : IntPtr.Zero;
            IntPtr ptrSrc = NonConstPointer();
            var rc = UnsafeNativeMethods.VDB_FloatGrid_Smooth(ptrSrc, (uint)smoothType, iterations, width, ptrInter);
            interrupter?.Dispose();

            return rc;
        }
        #endregion

        #region ToMesh 

        public Mesh ToMesh(double isovalue)
        {
            return ToMesh(isovalue, CancellationToken.None);
        }

        /// <summary>
        /// The FloatMesh is disposed when the block ends, after its Rhino mesh has been produced.
        /// Null is returned when extraction gave an invalid FloatMesh.
        /// </summary>
        public Mesh ToMesh(double isovalue, CancellationToken cancelToken)
        {
            using (var floatMesh = new FloatMesh(this, isovalue, cancelToken))
            {
                return floatMesh.IsValid ? floatMesh.ToMesh() : null;
            }
        }

        public Mesh ToMesh(double isovalue, double adaptivity)
        {
            return ToMesh(isovalue, adaptivity, CancellationToken.None);
        }

        /// <summary>
        /// The second argument is adaptivity, not the isovalue. The shrink wrap passes 0.0 as
        /// isovalue and PolygonOptimization * 0.002 here, so a setting of 50 gives 0.1.
        /// </summary>
        public Mesh ToMesh(double isovalue, double adaptivity, CancellationToken cancelToken)
        {
            using (var floatMesh = new FloatMesh(this, isovalue, adaptivity, true, cancelToken))
            {
                return floatMesh.IsValid ? floatMesh.ToMesh() : null;
            }
        }
        
        /// <summary>
        /// Maps IsoValue and Adaptivity in that order, with no cancellation.
        /// </summary>
        public Mesh ToMesh(VolumeSettings settings)
        {
            return ToMesh(settings.IsoValue, settings.Adaptivity);
        }

        public Mesh ToMesh(VolumeSettings settings, CancellationToken cancelToken)
        {
            return ToMesh(settings.IsoValue, settings.Adaptivity, cancelToken);
        }
        #endregion

        #region Create

        /// <summary>
        /// Reads voxel size and band widths from ShrinkWrapPlugin.Instance.Settings. Instance is
        /// set only in the plugin constructor, so the plugin must exist before this is called.
        /// </summary>
        public static Volume CreateFromMesh(Mesh mesh)
        {
            var parameters = new VolumeParameters(ShrinkWrapPlugin.Instance.Settings);
            return CreateFromMesh(mesh, parameters.VoxelSize, parameters.ExteriorBandWidth, parameters.InteriorBandWidth, MeshToVolumeFlags.None);
        }

        public static Volume CreateFromMesh(Mesh mesh, double voxelSize, double exteriorBandWidth, double interiorBandWidth, MeshToVolumeFlags meshToVolumeFlags)
        {
            return CreateFromMesh(mesh, false, voxelSize, exteriorBandWidth, interiorBandWidth, meshToVolumeFlags, CancellationToken.None);
        }

        public static Volume CreateFromMesh(Mesh mesh, bool preserveColors, double voxelSize, double exteriorBandWidth, double interiorBandWidth, MeshToVolumeFlags meshToVolumeFlags, CancellationToken cancelToken)
        {
            if (mesh == null)
                return null;

            // Colors are kept only when there is one per vertex. For example, a mesh with 8
            // vertices and no vertex colors falls back to the plain create call.
            if (preserveColors && mesh.VertexColors.Count != mesh.Vertices.Count)
            {
                preserveColors = false;
            }

            // FloatMesh converts the Rhino mesh using voxelSize. If the conversion is invalid,
            // null is returned before any native grid is made.
            using (var convertMesh = new FloatMesh(mesh, preserveColors, voxelSize))
            {
                if (!convertMesh.IsValid)
                    return null;

                var interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
                var ptrInter = null != interrupter ? interrupter.NonConstPointer() : IntPtr.Zero;
                IntPtr ptrMesh = convertMesh.ConstPointer();
                
                IntPtr rc = preserveColors ?
                    UnsafeNativeMethods.VDB_FloatGrid_CreateFromMeshWithColors(ptrMesh, voxelSize, exteriorBandWidth, interiorBandWidth, (uint)meshToVolumeFlags, ptrInter) :
                    UnsafeNativeMethods.VDB_FloatGrid_CreateFromMesh(ptrMesh, voxelSize, exteriorBandWidth, interiorBandWidth, (uint)meshToVolumeFlags, ptrInter);
                
                // make sure mesh doesn't get collected while we're using the pointer to it
                GC.KeepAlive(mesh);
                GC.KeepAlive(convertMesh);
                GC.KeepAlive(interrupter);
                // The interrupter is disposed only now, after the native create has returned.
                interrupter?.Dispose();

                // A zero pointer from either create call yields null, and no Volume is made to own
                // it.
                if (IntPtr.Zero == rc)
                    return null;
                
                Volume v = new Volume(rc);
                // The new grid is shifted by the vector from the origin to convertMesh.Center, the
                // same way CreateFromPoints moves its grid back after centering the points.
                v.Transform(Rhino.Geometry.Transform.Translation(convertMesh.Center - Point3d.Origin));
                return v;
            }
        }

        public static Volume CreateFromMesh(Mesh mesh, VolumeSettings settings)
        {
            // Uses the single Bandwidth for both exterior and interior widths, with colors off and
            // no cancellation.
            return CreateFromMesh(mesh, settings.VoxelSize, settings.Bandwidth, settings.Bandwidth, MeshToVolumeFlags.None);
        }
        public static Volume CreateFromMesh(Mesh mesh, VolumeSettings settings, CancellationToken cancelToken)
        {
            return CreateFromMesh(mesh, false, settings.VoxelSize, settings.Bandwidth, settings.Bandwidth, MeshToVolumeFlags.None, cancelToken);
        }
        public static Volume CreateFromMesh(Mesh mesh, bool preserveColors, VolumeSettings settings, CancellationToken cancelToken)
        {
            return CreateFromMesh(mesh, preserveColors, settings.VoxelSize, settings.Bandwidth, settings.Bandwidth, MeshToVolumeFlags.None, cancelToken);
        }

        public static Volume CreateFromPoints(IEnumerable<Point3d> points, double radius, double voxelSize, double halfWidth)
        {
            // The single radius becomes a one-element array, so the native call gets a radius
            // count of 1. The point-cloud shrink wrap instead repeats its radius once per point.
            return CreateFromPoints(points, new[] { radius }, voxelSize, halfWidth);
        }

        public static Volume CreateFromPoints(IEnumerable<Point3d> points, double radius, double voxelSize, double halfWidth, CancellationToken cancelToken)
        {
            return CreateFromPoints(points, new[] { radius }, voxelSize, halfWidth, cancelToken );
        }

        public static Volume CreateFromPoints(IEnumerable<Point3d> points, IEnumerable<double> radius, double voxelSize, double halfWidth)
        {
            return CreateFromPoints(points, radius, voxelSize, halfWidth, CancellationToken.None);
        }

        public static Volume CreateFromPoints(IEnumerable<Point3d> points, IEnumerable<double> radius, double voxelSize, double halfWidth, CancellationToken cancelToken)
        {
            // Null points or radii return null, but an empty point list is still sent to the
            // native call.
            if (points == null || radius == null)
                return null;

            // Coordinates are sent relative to the bounding-box center and moved back afterwards.
            // For example, points (0,0,0) and (10,2,4) have center (5,1,2), are sent as
            // -5,-1,-2,5,1,2, and the grid is then translated by (5,1,2).
            BoundingBox bbox = new BoundingBox(points);
            // An invalid box falls back to the origin, and the closing translation is then
            // skipped.
            Point3d center = bbox.IsValid ? bbox.Center : Point3d.Origin;

            var coords = new List<double>();
            foreach( var p in points)
            {
                coords.Add(p.X - center.X);
                coords.Add(p.Y - center.Y);
                coords.Add(p.Z - center.Z);
            }

            var interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
            var ptrInter = null != interrupter ? interrupter.NonConstPointer() : IntPtr.Zero;
            // coords.Count is three times the point count, because each point adds X, Y and Z.
            // Here 2 points give 6.
            IntPtr rc = UnsafeNativeMethods.VDB_FloatGrid_CreateFromPoints(coords.Count, coords.ToArray(), radius.Count(), radius.ToArray(), voxelSize, halfWidth, ptrInter);
            
            // keep the input alive while the native call uses it
            GC.KeepAlive(points);
            GC.KeepAlive(radius);
            GC.KeepAlive(interrupter);
            interrupter?.Dispose();

            if (rc == IntPtr.Zero)
                return null;

            Volume v = new Volume(rc);
            if (bbox.IsValid)
            {
                v.Transform(Rhino.Geometry.Transform.Translation(center - Point3d.Origin));
            }
            return v;
        }

        public static Volume CreateFromPoints(IEnumerable<Point3d> points, IEnumerable<Color> colors, IEnumerable<double> radius, double voxelSize, double halfWidth, CancellationToken cancelToken)
        {
            // Colors must match points one to one. For example, 3 points with 2 colors return null
            // before any native call.
            if (points == null || colors == null || radius == null || points.Count() != colors.Count())
                return null;

            var bbox = new BoundingBox(points);
            Point3d center = bbox.IsValid ? bbox.Center : Point3d.Origin;

            var coords = new List<double>();
            foreach (var p in points)
            {
                coords.Add(p.X - center.X);
                coords.Add(p.Y - center.Y);
                coords.Add(p.Z - center.Z);
            }
            var newColors = new List<int>();
            foreach(var c in colors)
            {
                // Each Color is packed into a single ARGB int for the native call.
                newColors.Add(c.ToArgb());
            }

            var interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
            var ptrInter = null != interrupter ? interrupter.NonConstPointer() : IntPtr.Zero;
            IntPtr rc = UnsafeNativeMethods.VDB_FloatGrid_CreateFromPointsWithColors(coords.Count, coords.ToArray(), radius.Count(), radius.ToArray(), newColors.Count, newColors.ToArray(), voxelSize, halfWidth, ptrInter);
            
            // Make sure to keep data around 
            GC.KeepAlive(points);
            GC.KeepAlive(colors);
            GC.KeepAlive(radius);
            GC.KeepAlive(interrupter);
            interrupter?.Dispose();

            if (rc == IntPtr.Zero)
                return null;

            Volume v = new Volume(rc);
            if (bbox.IsValid)
            {
                v.Transform(Rhino.Geometry.Transform.Translation(center - Point3d.Origin));
            }
            return v;
        }

        
        public static Volume CreateFromPoints(IEnumerable<Point3d> points, IEnumerable<double> radius, VolumeSettings settings)
        {
            // Settings.Bandwidth is passed as halfWidth, with no cancellation.
            return CreateFromPoints(points, radius, settings.VoxelSize,settings.Bandwidth);
        }
        public static Volume CreateFromPoints(IEnumerable<Point3d> points, IEnumerable<double> radius, VolumeSettings settings, CancellationToken cancelToken)
        {
            return CreateFromPoints(points, radius, settings.VoxelSize, settings.Bandwidth, cancelToken);
        }

        /// <summary>
        /// Unlike the in-place booleans, this builds a new grid from two const pointers. It returns
        /// a new Volume that owns that grid, or null when the native call returns zero.
        /// </summary>
        public static Volume CreateFromBooleanUnion(Volume volume0, Volume volume1)
        {
            if (volume0 == null)
                throw new ArgumentNullException(nameof(volume0));
            if (volume1 == null)
                throw new ArgumentNullException(nameof(volume1));

            IntPtr ptr0 = volume0.ConstPointer();
            IntPtr ptr1 = volume1.ConstPointer();
            IntPtr ptrUnion = UnsafeNativeMethods.VDB_FloatGrid_CreateFromBooleanUnion(ptr0, ptr1);
            GC.KeepAlive(volume0);
            GC.KeepAlive(volume1);
            return (IntPtr.Zero != ptrUnion) ? new Volume(ptrUnion) : null;
        }

        /// <summary>
        /// Same pattern as CreateFromBooleanUnion, giving a new owning Volume or null.
        /// </summary>
        public static Volume CreateFromBooleanDifference(Volume volume0, Volume volume1)
        {
            if (volume0 == null)
                throw new ArgumentNullException(nameof(volume0));
            if (volume1 == null)
                throw new ArgumentNullException(nameof(volume1));

            IntPtr ptr0 = volume0.ConstPointer();
            IntPtr ptr1 = volume1.ConstPointer();
            IntPtr ptrDiff = UnsafeNativeMethods.VDB_FloatGrid_CreateFromBooleanDifference(ptr0, ptr1);
            GC.KeepAlive(volume0);
            GC.KeepAlive(volume1);
            return (IntPtr.Zero != ptrDiff) ? new Volume(ptrDiff) : null;
        }

        
        /// <summary>
        /// Same pattern again. Both inputs are kept reachable until the native intersection
        /// returns.
        /// </summary>
        public static Volume CreateFromBooleanIntersection(Volume volume0, Volume volume1)
        {
            if (volume0 == null)
                throw new ArgumentNullException(nameof(volume0));
            if (volume1 == null)
                throw new ArgumentNullException(nameof(volume1));

            IntPtr ptrA = volume0.ConstPointer();
            IntPtr ptrB = volume1.ConstPointer();
            IntPtr ptrIntersection = UnsafeNativeMethods.VDB_FloatGrid_CreateFromBooleanIntersection(ptrA, ptrB);
            GC.KeepAlive(volume0);
            GC.KeepAlive(volume1);
            return (IntPtr.Zero != ptrIntersection) ? new Volume(ptrIntersection) : null;
        }
        #endregion

        #region Boilerplate

        /// <summary>
        /// Both accessors return the same m_ptr, which is IntPtr.Zero after disposal.
        /// </summary>
        public IntPtr ConstPointer()
        {
            return m_ptr;
        }
        public IntPtr NonConstPointer()
        {
            return m_ptr;
        }

        public void Dispose()
        
        {
            InternalDispose();
            // Finalization is suppressed because the finalizer would only repeat InternalDispose.
            GC.SuppressFinalize(this);
        }
        
        ~Volume()
        {
            // Releases the native grid when Dispose was never called.
            InternalDispose();
        }
        
        private void InternalDispose()
        {
            if (IntPtr.Zero != m_ptr)
            {
                UnsafeNativeMethods.VDB_FloatGrid_Delete(m_ptr);
                // Zeroing after the delete makes later Dispose calls and the finalizer do nothing.
                m_ptr = IntPtr.Zero;
            }
        }
        #endregion
    }

    }
