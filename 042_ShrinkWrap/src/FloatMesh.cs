using System;
using Rhino;
using Rhino.Geometry;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.Linq;

namespace ShrinkWrap
{
  /// <summary>
  /// Represents a floating point polygon mesh that is used to represent level sets.
  /// </summary>
  internal class FloatMesh : IDisposable
  {
    #region members
    /// <summary>
    /// Invalid index indicating that no valid vertex was found.
    /// </summary>
    private static int InvalidIndex
    {
      get
      {
        // int.MinValue + 1 marks "not fetched yet", so the native value is read once and then
        // cached.
        if (g_invalid_index == int.MinValue + 1)
        {
          g_invalid_index = UnsafeNativeMethods.VDB_FloatMesh_InvalidIndex();
        }
        return g_invalid_index;
      }
    }
    /// <summary>
    /// Starts at the sentinel that the getter above tests for; the native call is made on first use
    /// only.
    /// </summary>
    private static int g_invalid_index = int.MinValue + 1;

    private IntPtr m_ptr = IntPtr.Zero;
    /// <summary>
    /// Vertices are stored relative to this point so that large world coordinates keep precision in
    /// single floats; ToMesh adds it back.
    /// </summary>
    private readonly Point3d m_center;
    private const int VERTEX_STRIDE = 3; // vertex float array stride (x,y,z)
    /// <summary>
    /// Four slots per face even for triangles; the fourth holds InvalidIndex when the face has only
    /// three corners.
    /// </summary>
    private const int FACE_STRIDE = 4; // face int array stride (i,i,i,(i))
    #endregion

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="FloatMesh"/> class as a copy of an existing instance.
    /// </summary>
    /// <param name="mesh">An existing FloatMesh to copy.</param>
    public FloatMesh(FloatMesh mesh)
    {
      if (mesh == null) throw new ArgumentNullException("mesh");

      GC.KeepAlive(mesh);

      IntPtr ptr_const_mesh = mesh.ConstPointer();
      m_ptr = UnsafeNativeMethods.VDB_FloatMesh_New(ptr_const_mesh);
      // Copies the center so the copy's relative vertices map back to the same world positions.
      m_center = mesh.m_center;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FloatMesh"/> class from a Rhino mesh.
    /// </summary>
    /// <param name="mesh">The Rhino mesh to convert.</param>
    /// <param name="preserveColors">Whether to transfer vertex colors.</param>
    /// <param name="voxelSize">The voxel size used for subdivision.</param>
    public FloatMesh(Mesh mesh, bool preserveColors, double voxelSize)
    {
      if (mesh is null) throw new ArgumentNullException("mesh");

      GC.KeepAlive(mesh);

      var bbox = mesh.GetBoundingBox(false);
      if (bbox.IsValid)
      {
        // With an invalid box the center stays at the origin, so coordinates are stored unshifted.
        m_center = bbox.Center;
      }

      m_ptr = UnsafeNativeMethods.VDB_FloatMesh_New(IntPtr.Zero);
      if (IntPtr.Zero != m_ptr)
      {
        UnsafeNativeMethods.VDB_FloatMesh_SetClosed(m_ptr, true);

        var vertices = mesh.Vertices.ToPoint3dArray();
        // Three floats per vertex; for example, 100 vertices give 300 entries.
        var array_vertices = new float[mesh.Vertices.Count * VERTEX_STRIDE];
        for (int i = 0; i < vertices.Length; i++)
        {
          array_vertices[i * VERTEX_STRIDE] = (float)(vertices[i].X - m_center.X);
          array_vertices[i * VERTEX_STRIDE + 1] = (float)(vertices[i].Y - m_center.Y);
          array_vertices[i * VERTEX_STRIDE + 2] = (float)(vertices[i].Z - m_center.Z);
        }
        UnsafeNativeMethods.VDB_FloatMesh_AddVertices(m_ptr, array_vertices.Length, array_vertices, voxelSize);

        var faces = mesh.Faces.ToIntArray(false);
        UnsafeNativeMethods.VDB_FloatMesh_AddFaces(m_ptr, faces.Length, faces);

        // Colors are passed on only when there is exactly one per vertex, which keeps color and
        // vertex indices aligned.
        if (preserveColors && mesh.VertexColors.Count == mesh.Vertices.Count)
        {
          var colors = mesh.VertexColors.ToARGBArray();
          UnsafeNativeMethods.VDB_FloatMesh_AddVertexColors(m_ptr, colors.Length, colors);
        }
      }
    }
    #endregion

    #region methods
    public FloatMesh(Volume volume, double isovalue) : this(volume, isovalue, CancellationToken.None)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="FloatMesh"/> class using uniform surfacing.
    /// </summary>
    /// <param name="volume">Signed distance field volume.</param>
    /// <param name="isovalue">The iso value to surface.</param>
    /// <param name="cancelToken">Cancellation token to abort the build.</param>
    public FloatMesh(Volume volume, double isovalue, CancellationToken cancelToken)
    {
      // With a null volume the handle stays zero, so the counts come from a zero pointer and
      // ToMesh returns nothing useful.
      if (null == volume) return;

      IntPtr ptr_const_volume = volume.ConstPointer();
      Interrupter interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
      IntPtr ptr_interrupt = interrupter != null ? interrupter.NonConstPointer() : IntPtr.Zero;
      m_ptr = UnsafeNativeMethods.VDB_FloatGrid_GetUniformFloatMesh(ptr_const_volume, isovalue, ptr_interrupt);
      // Keeps the volume and interrupter reachable until the native call returns, so their handles
      // stay valid during it.
      GC.KeepAlive(volume);
      GC.KeepAlive(interrupter);
      // The interrupter is needed only during surfacing and is released at once.
      interrupter?.Dispose();
    }

    public FloatMesh(Volume volume, double isovalue, double adaptivity, bool relaxDisorientedTriangles) : this(volume, isovalue, adaptivity, relaxDisorientedTriangles, CancellationToken.None)
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="FloatMesh"/> class using adaptive surfacing.
    /// </summary>
    /// <param name="volume">Signed distance field volume.</param>
    /// <param name="isovalue">The iso value to surface.</param>
    /// <param name="adaptivity">Adaptive meshing parameter (0..1).</param>
    /// <param name="relaxDisorientedTriangles">Whether to relax disorientated triangles.</param>
    /// <param name="cancelToken">Cancellation token to abort the build.</param>
    public FloatMesh(Volume volume, double isovalue, double adaptivity, bool relaxDisorientedTriangles, CancellationToken cancelToken)
    {
      // The same null-volume rule applies as in the uniform constructor above.
      if (null == volume) return;

      IntPtr ptr_const_volume = volume.ConstPointer();
      Interrupter interrupter = Interrupter.CreateFromCancellationToken(cancelToken);
      IntPtr ptr_interrupt = interrupter != null ? interrupter.NonConstPointer() : IntPtr.Zero;
      m_ptr = UnsafeNativeMethods.VDB_FloatGrid_GetAdaptiveFloatMesh(ptr_const_volume, isovalue, adaptivity, relaxDisorientedTriangles, ptr_interrupt);
      GC.KeepAlive(volume);
      GC.KeepAlive(interrupter);
      interrupter?.Dispose();
    }

    /// <summary>
    /// A zero pointer is passed in place of a log string.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return UnsafeNativeMethods.VDB_FloatMesh_IsValid(m_ptr, IntPtr.Zero);
      }
    }

    public bool IsValidWithLog(out string log)
    {
      log = null;
      using(StringHelper sh = new StringHelper())
      {
        var rc = UnsafeNativeMethods.VDB_FloatMesh_IsValid(m_ptr, sh.NonConstPointer());
        if (!rc)
        {
          // Text is read from the native string only on failure; on success the log stays null.
          log = sh.ToString();
        }
        return rc;
      }
    }

    public int VertexCount
    {
      get { return UnsafeNativeMethods.VDB_FloatMesh_VertexCount(m_ptr); }
    }

    public int FaceCount
    {
      get { return UnsafeNativeMethods.VDB_FloatMesh_FaceCount(m_ptr); }
    }

    public int VertexColorCount
    {
      get { return UnsafeNativeMethods.VDB_FloatMesh_VertexColorCount(m_ptr); }
    }

    public void ScaleVertices(double scale)
    {
      UnsafeNativeMethods.VDB_FloatMesh_ScaleVertices(m_ptr, scale);
    }

    public Mesh ToMesh()
    {
      int cnt_vertices = VertexCount;
      int cnt_faces = FaceCount;
      // Null is returned for an empty result rather than an empty mesh.
      if (0 == cnt_vertices || 0 == cnt_faces) return null;

      var positions = new float[cnt_vertices * VERTEX_STRIDE];
      if (!UnsafeNativeMethods.VDB_FloatMesh_GetVertices(m_ptr, positions.Length, positions))
      {
        return null;
      }

      var indices = new int[cnt_faces * FACE_STRIDE];
      if (!UnsafeNativeMethods.VDB_FloatMesh_GetFaces(m_ptr, indices.Length, indices))
      {
        return null;
      }

      int[] colors = null;
      // Colors are fetched only when there is exactly one per vertex; any other count drops them.
      if (cnt_vertices == VertexColorCount)
      {
        colors = new int[VertexColorCount];
        if (!UnsafeNativeMethods.VDB_FloatMesh_GetVertexColors(m_ptr, colors.Length, colors))
        {
          return null;
        }
      }

      var rc = new Mesh();
      for (int i = 0; i < positions.Length; i += VERTEX_STRIDE)
      {
        // Adds the center back, undoing the shift applied when the mesh was stored.
        double x = positions[i] + m_center.X;
        double y = positions[i + 1] + m_center.Y;
        double z = positions[i + 2] + m_center.Z;
        rc.Vertices.Add(x, y, z);
      }
      for (int i = 0; i < indices.Length; i += FACE_STRIDE)
      {
        int a = indices[i];
        int b = indices[i + 1];
        int c = indices[i + 2];
        int d = indices[i + 3];
        // A triangle is passed with its third index repeated, which is how a three-sided face is
        // stored in a four-index face.
        rc.Faces.AddFace(a, b, c, d != InvalidIndex ? d : c);
      }
      if (colors != null)
      {
        var cols = colors.Select(x => Color.FromArgb(x)).ToArray();
        rc.VertexColors.AppendColors(cols);
      }

      // Repairs run only when the raw mesh is invalid: welding, then removing collapsed faces,
      // then removing orphaned vertices, since welding is what creates the degenerate and unused
      // items.
      if (!rc.IsValid)
      {
        rc.Vertices.CombineIdentical(true, true);
        rc.Faces.CullDegenerateFaces();
        rc.Vertices.CullUnused();

        rc.RebuildNormals();
        if (!rc.IsValidWithLog(out string log))
        {
          RhinoApp.WriteLine(log);
          return null;
        }
      }

      rc.Normals.ComputeNormals();
      // A result that is closed but faces inward is flipped so its normals point outward.
      if (-1 == rc.SolidOrientation()) rc.Flip(true, true, true);

      return rc;
    }

    public Point3d Center
    {
      get { return m_center; }
    }
    #endregion

    #region implementation IDisposable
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
      // Shared by Dispose and the finalizer; zeroing the pointer makes a second call do nothing.
      InternalDispose();
      GC.SuppressFinalize(this);
    }

    ~FloatMesh()
    {
      InternalDispose();
    }

    private void InternalDispose()
    {
      if (IntPtr.Zero != m_ptr)
      {
        UnsafeNativeMethods.VDB_FloatMesh_Delete(m_ptr);
        m_ptr = IntPtr.Zero;
      }
    }
    #endregion
  }

  /// <summary>
  /// Represents a string object that is used to exchange string data 
  /// between managed and unmanaged code.
  /// </summary>
  internal class StringHelper : IDisposable
  {
    private IntPtr m_ptr = IntPtr.Zero;
    public StringHelper()
    {
      m_ptr = UnsafeNativeMethods.VDB_String_New();
    }
    public override string ToString()
    {
      var ptr_const_char = UnsafeNativeMethods.VDB_String_Get(m_ptr);
      // The native string is read as UTF-16.
      return Marshal.PtrToStringUni(ptr_const_char);
    }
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
      GC.SuppressFinalize(this);
    }

    ~StringHelper()
    {
      InternalDispose();
    }

    private void InternalDispose()
    {
      if (IntPtr.Zero != m_ptr)
      {
        UnsafeNativeMethods.VDB_String_Delete(m_ptr);
        m_ptr = IntPtr.Zero;
      }
    }
  }
}
