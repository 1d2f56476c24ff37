/*
 * Holds the parameters ShrinkMacViewModel passes to Volume creation, offset, smoothing and
 * meshing. VoxelSize raises change notification through SetProperty. VoxelSize and UseMeshVertices
 * start from the plugin's persistent settings.
 */
using Rhino.Geometry;
using Rhino.UI;

namespace ShrinkWrap
{
  class VolumeSettings : ViewModel
  {
    double m_voxel_size = ShrinkWrapPlugin.Instance.Settings.GetDouble("Resolution", 0.5);
    public double VoxelSize { get { return m_voxel_size; } set {SetProperty(value, ref m_voxel_size); } }
    public double Bandwidth { get; set; } = 3.0f;
    public double IsoValue { get; set; }
    public double Adaptivity { get; set; }
    public bool Smooth { get; set; }
    public double SmoothAmount { get; set; }
    public bool Offset { get; set; }
    public double OffsetAmount { get; set; }
    public bool UseMeshVertices { get; set; } = ShrinkWrapPlugin.Instance.Settings.GetBool("UserVerts", false);
  }
}
