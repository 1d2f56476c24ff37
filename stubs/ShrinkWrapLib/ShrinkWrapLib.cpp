// Stand-in for ShrinkWrapLib, the native level-set library of part 042 (ShrinkWrap), which is not in the
// repository. A small working replacement, written from the plug-in's P/Invoke declarations
// (UnsafeNativeMethods.cs) and their callers (FloatMesh.cs, Volume.cs, Interrupter.cs): each entry point
// hands its work on to OpenVDB (Debian's libopenvdb-dev). Handles are heap objects that the managed
// wrappers own and delete. A volume keeps, beside its level set, a grid of vertex colours (ARGB) when it
// was made from coloured meshes or points; meshing reads them back at each new vertex.
#include <openvdb/openvdb.h>
#include <openvdb/tools/Composite.h>
#include <openvdb/tools/GridTransformer.h>
#include <openvdb/tools/LevelSetFilter.h>
#include <openvdb/tools/MeshToVolume.h>
#include <openvdb/tools/ParticlesToLevelSet.h>
#include <openvdb/tools/VolumeToMesh.h>

#include <algorithm>
#include <atomic>
#include <cmath>
#include <cstdint>
#include <limits>
#include <string>
#include <vector>

using namespace openvdb;

namespace {

using ColorGrid = Grid<tree::Tree4<Vec4s, 5, 4, 3>::Type>; // (a, r, g, b), 0..255 each

struct Init { Init() { openvdb::initialize(); } } g_init;

struct VdbString { std::u16string text; };

// Cancelling the managed token sets the flag; OpenVDB's tools poll it.
struct VdbInterrupter : util::NullInterrupter
{
  std::atomic<bool> interrupted{false};
  bool wasInterrupted(int = -1) override { return interrupted; }
};

struct VdbMesh
{
  std::vector<Vec3s> points;
  std::vector<Vec4I> faces; // a triangle has util::INVALID_IDX as its fourth index
  std::vector<int32_t> colors; // ARGB, one per point or none
  bool closed = false;
};

struct VdbVolume
{
  FloatGrid::Ptr grid;
  ColorGrid::Ptr colors; // null when the volume carries no colours
};

bool Interrupted(VdbInterrupter* interrupter) { return interrupter && interrupter->interrupted; }

Vec4s Unpack(int32_t argb)
{
  auto u = static_cast<uint32_t>(argb);
  return Vec4s(float(u >> 24), float((u >> 16) & 255), float((u >> 8) & 255), float(u & 255));
}

int32_t Pack(const Vec4d& c)
{
  auto ch = [](double v) { return static_cast<uint32_t>(std::lround(std::min(255.0, std::max(0.0, v)))); };
  return static_cast<int32_t>(ch(c[0]) << 24 | ch(c[1]) << 16 | ch(c[2]) << 8 | ch(c[3]));
}

// Closest point of triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5), as barycentric weights.
Vec3d ClosestOnTriangle(const Vec3d& p, const Vec3d& a, const Vec3d& b, const Vec3d& c)
{
  Vec3d ab = b - a, ac = c - a, ap = p - a;
  double d1 = ab.dot(ap), d2 = ac.dot(ap);
  if (d1 <= 0 && d2 <= 0) return Vec3d(1, 0, 0);
  Vec3d bp = p - b;
  double d3 = ab.dot(bp), d4 = ac.dot(bp);
  if (d3 >= 0 && d4 <= d3) return Vec3d(0, 1, 0);
  double vc = d1 * d4 - d3 * d2;
  if (vc <= 0 && d1 >= 0 && d3 <= 0) { double v = d1 / (d1 - d3); return Vec3d(1 - v, v, 0); }
  Vec3d cp = p - c;
  double d5 = ab.dot(cp), d6 = ac.dot(cp);
  if (d6 >= 0 && d5 <= d6) return Vec3d(0, 0, 1);
  double vb = d5 * d2 - d1 * d6;
  if (vb <= 0 && d2 >= 0 && d6 <= 0) { double w = d2 / (d2 - d6); return Vec3d(1 - w, 0, w); }
  double va = d3 * d6 - d5 * d4;
  if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0)
  {
    double w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
    return Vec3d(0, 1 - w, w);
  }
  double denom = 1 / (va + vb + vc), v = vb * denom, w = vc * denom;
  return Vec3d(1 - v - w, v, w);
}

// The colour of a voxel: the mesh's colours interpolated at the closest point of its closest polygon.
Vec4s PolygonColor(const VdbMesh& mesh, const std::vector<Vec3s>& indexPoints, size_t polygon, const Vec3d& p)
{
  const Vec4I& f = mesh.faces[polygon];
  int corners[2][3] = {{0, 1, 2}, {0, 2, 3}};
  int halves = f[3] == util::INVALID_IDX ? 1 : 2;
  double best = std::numeric_limits<double>::max();
  Vec4d color(0.0);
  for (int h = 0; h < halves; h++)
  {
    Index i0 = f[corners[h][0]], i1 = f[corners[h][1]], i2 = f[corners[h][2]];
    Vec3d a = indexPoints[i0], b = indexPoints[i1], c = indexPoints[i2];
    Vec3d w = ClosestOnTriangle(p, a, b, c);
    double d = (a * w[0] + b * w[1] + c * w[2] - p).lengthSqr();
    if (d >= best) continue;
    best = d;
    color = Vec4d(Unpack(mesh.colors[i0])) * w[0] + Vec4d(Unpack(mesh.colors[i1])) * w[1] + Vec4d(Unpack(mesh.colors[i2])) * w[2];
  }
  return Vec4s(color);
}

// The colour at a world position: weighted over the active voxels around it, else the nearest active voxel
// (an offset surface may lie beyond the band the colours were made in).
int32_t ColorAt(const ColorGrid& colors, const Vec3d& world)
{
  auto acc = colors.getConstAccessor();
  Vec3d ip = colors.transform().worldToIndex(world);
  Coord base = Coord::floor(ip);
  Vec3d t = ip - base.asVec3d();
  Vec4d sum(0.0);
  double weights = 0;
  for (int n = 0; n < 8; n++)
  {
    Coord c = base.offsetBy(n & 1, (n >> 1) & 1, (n >> 2) & 1);
    Vec4s v;
    if (!acc.probeValue(c, v)) continue;
    double w = (n & 1 ? t[0] : 1 - t[0]) * (n & 2 ? t[1] : 1 - t[1]) * (n & 4 ? t[2] : 1 - t[2]);
    sum += Vec4d(v) * w;
    weights += w;
  }
  if (weights > 1e-9) return Pack(sum / weights);
  Coord center = Coord::round(ip);
  for (int r = 1; r <= 64; r++)
  {
    double best = std::numeric_limits<double>::max();
    Vec4s found;
    for (int i = -r; i <= r; i++)
      for (int j = -r; j <= r; j++)
        for (int k = -r; k <= r; k += (std::abs(i) == r || std::abs(j) == r) ? 1 : 2 * r)
        {
          Coord c = center.offsetBy(i, j, k);
          Vec4s v;
          if (!acc.probeValue(c, v)) continue;
          double d = (c.asVec3d() - ip).lengthSqr();
          if (d < best) { best = d; found = v; }
        }
    if (best < std::numeric_limits<double>::max()) return Pack(Vec4d(found));
  }
  return Pack(Vec4d(255, 255, 255, 255));
}

// Brings b into a's index space (a level set rebuild) when their transforms differ.
FloatGrid::ConstPtr Matched(const FloatGrid& a, const FloatGrid::ConstPtr& b)
{
  if (a.constTransform() == b->constTransform()) return b;
  FloatGrid::Ptr out = FloatGrid::create(a.background());
  out->setTransform(a.constTransform().copy());
  out->setGridClass(GRID_LEVEL_SET);
  tools::resampleToMatch<tools::BoxSampler>(*b, *out);
  return out;
}

enum class Csg { Union, Difference, Intersection };

// The boolean of two volumes as a new volume in a's transform; each result voxel takes its colour from the
// operand whose surface makes the result there.
VdbVolume* Combine(const VdbVolume* a, const VdbVolume* b, Csg op)
{
  if (!a || !b || !a->grid || !b->grid) return nullptr;
  FloatGrid::ConstPtr bm = Matched(*a->grid, b->grid);
  FloatGrid::Ptr grid = op == Csg::Union ? tools::csgUnionCopy(*a->grid, *bm)
    : op == Csg::Difference ? tools::csgDifferenceCopy(*a->grid, *bm)
    : tools::csgIntersectionCopy(*a->grid, *bm);
  grid->setGridClass(GRID_LEVEL_SET);
  auto result = new VdbVolume{grid, nullptr};
  if (!a->colors && !b->colors) return result;

  result->colors = ColorGrid::create();
  result->colors->setTransform(grid->transform().copy());
  auto out = result->colors->getAccessor();
  auto sa = a->grid->getConstAccessor();
  auto sb = bm->getConstAccessor();
  for (auto it = grid->cbeginValueOn(); it; ++it)
  {
    if (!it.isVoxelValue()) continue;
    Coord ijk = it.getCoord();
    float da = sa.getValue(ijk), db = sb.getValue(ijk);
    bool fromA = op == Csg::Union ? da <= db : op == Csg::Difference ? da >= -db : da >= db;
    Vec3d world = grid->indexToWorld(ijk);
    const ColorGrid* first = fromA ? a->colors.get() : b->colors.get();
    const ColorGrid* second = fromA ? b->colors.get() : a->colors.get();
    const ColorGrid* source = first ? first : second;
    out.setValue(ijk, Unpack(ColorAt(*source, world)));
  }
  return result;
}

struct ParticleList
{
  using PosType = Vec3R;
  std::vector<Vec3R> positions;
  std::vector<Real> radii; // one for all, or one per particle
  size_t size() const { return positions.size(); }
  void getPos(size_t n, Vec3R& xyz) const { xyz = positions[n]; }
  void getPosRad(size_t n, Vec3R& xyz, Real& radius) const
  {
    xyz = positions[n];
    radius = radii.size() == 1 ? radii[0] : radii[n];
  }
  void getAtt(size_t n, Index32& att) const { att = Index32(n); }
};

VdbVolume* FromPoints(int pointCount, const double* points, int radiusCount, const double* radius,
                      const int32_t* colors, int colorCount, double voxelSize, double halfWidth,
                      VdbInterrupter* interrupter)
{
  if (pointCount < 0 || pointCount % 3 != 0 || !(voxelSize > 0) || !(halfWidth > 0)) return nullptr;
  ParticleList list;
  for (int i = 0; i + 2 < pointCount; i += 3) list.positions.emplace_back(points[i], points[i + 1], points[i + 2]);
  if (radiusCount != 1 && radiusCount != int(list.size())) return nullptr;
  list.radii.assign(radius, radius + radiusCount);
  if (colors && colorCount != int(list.size())) return nullptr;

  FloatGrid::Ptr grid = createLevelSet<FloatGrid>(voxelSize, halfWidth);
  ColorGrid::Ptr colorGrid;
  if (colors)
  {
    tools::ParticlesToLevelSet<FloatGrid, Index32, util::NullInterrupter> raster(*grid, interrupter);
    raster.rasterizeSpheres(list);
    raster.finalize(true);
    colorGrid = ColorGrid::create();
    colorGrid->setTransform(grid->transform().copy());
    auto out = colorGrid->getAccessor();
    for (auto it = raster.attributeGrid()->cbeginValueOn(); it; ++it)
      if (it.isVoxelValue()) out.setValue(it.getCoord(), Unpack(colors[*it]));
  }
  else
  {
    tools::ParticlesToLevelSet<FloatGrid, void, util::NullInterrupter> raster(*grid, interrupter);
    raster.rasterizeSpheres(list);
    raster.finalize(true);
  }
  if (Interrupted(interrupter)) return nullptr;
  return new VdbVolume{grid, colorGrid};
}

VdbVolume* FromMesh(const VdbMesh* mesh, bool withColors, double voxelSize, double exteriorBandWidth,
                    double interiorBandWidth, unsigned flags, VdbInterrupter* interrupter)
{
  if (!mesh || mesh->points.empty() || mesh->faces.empty() || !(voxelSize > 0)) return nullptr;
  math::Transform::Ptr xform = math::Transform::createLinearTransform(voxelSize);
  std::vector<Vec3s> indexPoints;
  indexPoints.reserve(mesh->points.size());
  for (const Vec3s& p : mesh->points) indexPoints.push_back(Vec3s(xform->worldToIndex(p)));
  // An open mesh has no inside: its field is unsigned.
  if (!mesh->closed) flags |= tools::UNSIGNED_DISTANCE_FIELD;

  tools::QuadAndTriangleDataAdapter<Vec3s, Vec4I> adapter(indexPoints, mesh->faces);
  withColors = withColors && mesh->colors.size() == mesh->points.size();
  Int32Grid::Ptr polygons = withColors ? Int32Grid::create() : nullptr;
  util::NullInterrupter none;
  util::NullInterrupter& interrupt = interrupter ? static_cast<util::NullInterrupter&>(*interrupter) : none;
  FloatGrid::Ptr grid = tools::meshToVolume<FloatGrid>(interrupt, adapter, *xform, float(exteriorBandWidth),
    float(interiorBandWidth), int(flags), polygons.get());
  if (Interrupted(interrupter) || !grid) return nullptr;
  if (!(flags & tools::UNSIGNED_DISTANCE_FIELD)) grid->setGridClass(GRID_LEVEL_SET);

  ColorGrid::Ptr colorGrid;
  if (withColors)
  {
    colorGrid = ColorGrid::create();
    colorGrid->setTransform(xform->copy());
    auto out = colorGrid->getAccessor();
    for (auto it = polygons->cbeginValueOn(); it; ++it)
    {
      if (!it.isVoxelValue() || *it < 0 || size_t(*it) >= mesh->faces.size()) continue;
      out.setValue(it.getCoord(), PolygonColor(*mesh, indexPoints, size_t(*it), it.getCoord().asVec3d()));
    }
  }
  return new VdbVolume{grid, colorGrid};
}

VdbMesh* ToMesh(const VdbVolume* volume, double isovalue, double adaptivity, bool relax, bool uniform,
                VdbInterrupter* interrupter)
{
  if (!volume || !volume->grid || Interrupted(interrupter)) return nullptr;
  std::vector<Vec3s> points;
  std::vector<Vec3I> triangles;
  std::vector<Vec4I> quads;
  if (uniform) tools::volumeToMesh(*volume->grid, points, quads, isovalue);
  else tools::volumeToMesh(*volume->grid, points, triangles, quads, isovalue, adaptivity, relax);
  if (Interrupted(interrupter)) return nullptr;

  // OpenVDB winds its polygons clockwise seen from outside; the host's meshes wind them counter-clockwise.
  auto mesh = new VdbMesh();
  mesh->closed = true;
  mesh->points = std::move(points);
  for (const Vec4I& q : quads) mesh->faces.emplace_back(q[3], q[2], q[1], q[0]);
  for (const Vec3I& t : triangles) mesh->faces.emplace_back(t[2], t[1], t[0], util::INVALID_IDX);
  if (volume->colors)
  {
    mesh->colors.resize(mesh->points.size());
    for (size_t i = 0; i < mesh->points.size(); i++) mesh->colors[i] = ColorAt(*volume->colors, mesh->points[i]);
  }
  return mesh;
}

} // namespace

#define EXPORT extern "C" __attribute__((visibility("default")))
// No exception crosses into managed code: a failure gives the caller's null or false.
template<typename F> auto Guarded(F body) -> decltype(body())
{
  try { return body(); } catch (...) { return decltype(body())(); }
}

EXPORT const char* VDB_Version() { return getLibraryVersionString(); }

EXPORT VdbString* VDB_String_New() { return new VdbString(); }
EXPORT const char16_t* VDB_String_Get(VdbString* s) { return s ? s->text.c_str() : nullptr; }
EXPORT void VDB_String_Delete(VdbString* s) { delete s; }

EXPORT VdbInterrupter* VDB_Interrupter_New() { return new VdbInterrupter(); }
EXPORT void VDB_Interrupter_Interrupt(VdbInterrupter* i) { if (i) i->interrupted = true; }
EXPORT void VDB_Interrupter_Delete(VdbInterrupter* i) { delete i; }

EXPORT int VDB_FloatMesh_InvalidIndex() { return static_cast<int>(util::INVALID_IDX); }

EXPORT VdbMesh* VDB_FloatMesh_New(const VdbMesh* source) { return source ? new VdbMesh(*source) : new VdbMesh(); }
EXPORT void VDB_FloatMesh_Delete(VdbMesh* mesh) { delete mesh; }
EXPORT void VDB_FloatMesh_SetClosed(VdbMesh* mesh, bool closed) { if (mesh) mesh->closed = closed; }

// The voxel size goes unused: meshToVolume takes polygons of any size, so none are subdivided.
EXPORT void VDB_FloatMesh_AddVertices(VdbMesh* mesh, int count, const float* vertices, double)
{
  if (!mesh || !vertices) return;
  for (int i = 0; i + 2 < count; i += 3) mesh->points.emplace_back(vertices[i], vertices[i + 1], vertices[i + 2]);
}

// Four indices a face; a triangle repeats its third (the host's form) or gives the invalid index.
EXPORT void VDB_FloatMesh_AddFaces(VdbMesh* mesh, int count, const int* faces)
{
  if (!mesh || !faces) return;
  for (int i = 0; i + 3 < count; i += 4)
  {
    Index d = faces[i + 3] == faces[i + 2] ? util::INVALID_IDX : Index(faces[i + 3]);
    mesh->faces.emplace_back(Index(faces[i]), Index(faces[i + 1]), Index(faces[i + 2]), d);
  }
}

EXPORT void VDB_FloatMesh_AddVertexColors(VdbMesh* mesh, int count, const int* colors)
{
  if (mesh && colors) mesh->colors.insert(mesh->colors.end(), colors, colors + count);
}

EXPORT bool VDB_FloatMesh_IsValid(const VdbMesh* mesh, VdbString* log)
{
  const char16_t* problem = nullptr;
  if (!mesh) problem = u"No mesh.";
  else if (mesh->points.empty()) problem = u"The mesh has no vertices.";
  else if (mesh->faces.empty()) problem = u"The mesh has no faces.";
  else if (!mesh->colors.empty() && mesh->colors.size() != mesh->points.size())
    problem = u"The mesh has not one colour per vertex.";
  else
  {
    for (const Vec3s& p : mesh->points)
      if (!std::isfinite(p[0]) || !std::isfinite(p[1]) || !std::isfinite(p[2])) { problem = u"A vertex is not finite."; break; }
    for (const Vec4I& f : mesh->faces)
    {
      if (problem) break;
      for (int k = 0; k < 4; k++)
        if (f[k] >= mesh->points.size() && !(k == 3 && f[k] == util::INVALID_IDX)) { problem = u"A face index is out of range."; break; }
    }
  }
  if (problem && log) log->text = problem;
  return !problem;
}

EXPORT int VDB_FloatMesh_VertexCount(const VdbMesh* mesh) { return mesh ? int(mesh->points.size()) : 0; }
EXPORT int VDB_FloatMesh_FaceCount(const VdbMesh* mesh) { return mesh ? int(mesh->faces.size()) : 0; }
EXPORT int VDB_FloatMesh_VertexColorCount(const VdbMesh* mesh) { return mesh ? int(mesh->colors.size()) : 0; }

EXPORT void VDB_FloatMesh_ScaleVertices(VdbMesh* mesh, double scale)
{
  if (mesh) for (Vec3s& p : mesh->points) p *= float(scale);
}

EXPORT bool VDB_FloatMesh_GetVertices(const VdbMesh* mesh, int count, float* vertices)
{
  if (!mesh || !vertices || size_t(count) != mesh->points.size() * 3) return false;
  for (size_t i = 0; i < mesh->points.size(); i++)
    for (int k = 0; k < 3; k++) vertices[i * 3 + k] = mesh->points[i][k];
  return true;
}

EXPORT bool VDB_FloatMesh_GetFaces(const VdbMesh* mesh, int count, int* faces)
{
  if (!mesh || !faces || size_t(count) != mesh->faces.size() * 4) return false;
  for (size_t i = 0; i < mesh->faces.size(); i++)
    for (int k = 0; k < 4; k++) faces[i * 4 + k] = static_cast<int>(mesh->faces[i][k]);
  return true;
}

EXPORT bool VDB_FloatMesh_GetVertexColors(const VdbMesh* mesh, int count, int* colors)
{
  if (!mesh || !colors || size_t(count) != mesh->colors.size()) return false;
  std::copy(mesh->colors.begin(), mesh->colors.end(), colors);
  return true;
}

EXPORT VdbVolume* VDB_FloatGrid_New(const VdbVolume* source)
{
  return Guarded([&]() -> VdbVolume* {
    if (!source) return new VdbVolume{createLevelSet<FloatGrid>(), nullptr};
    return new VdbVolume{source->grid ? source->grid->deepCopy() : nullptr,
                         source->colors ? source->colors->deepCopy() : nullptr};
  });
}

EXPORT void VDB_FloatGrid_Delete(VdbVolume* volume) { delete volume; }

// Sixteen numbers: the host's matrix column by column, which is OpenVDB's row-vector matrix row by row.
EXPORT bool VDB_FloatGrid_Transform(VdbVolume* volume, int count, const double* xform)
{
  return Guarded([&]() -> bool {
    if (!volume || !volume->grid || count != 16 || !xform) return false;
    math::Mat4d m(xform);
    volume->grid->transform().postMult(m);
    if (volume->colors) volume->colors->transform().postMult(m);
    return true;
  });
}

static bool CombineInPlace(VdbVolume* volume, const VdbVolume* other, Csg op)
{
  return Guarded([&]() -> bool {
    VdbVolume* result = Combine(volume, other, op);
    if (!result) return false;
    *volume = *result;
    delete result;
    return true;
  });
}

EXPORT bool VDB_FloatGrid_BooleanUnion(VdbVolume* v, const VdbVolume* o) { return CombineInPlace(v, o, Csg::Union); }
EXPORT bool VDB_FloatGrid_BooleanDifference(VdbVolume* v, const VdbVolume* o) { return CombineInPlace(v, o, Csg::Difference); }
EXPORT bool VDB_FloatGrid_BooleanIntersection(VdbVolume* v, const VdbVolume* o) { return CombineInPlace(v, o, Csg::Intersection); }

// A positive offset moves the surface outward (OpenVDB's filter takes the opposite sign).
EXPORT bool VDB_FloatGrid_Offset(VdbVolume* volume, double offset, VdbInterrupter* interrupter)
{
  return Guarded([&]() -> bool {
    if (!volume || !volume->grid) return false;
    tools::LevelSetFilter<FloatGrid, FloatGrid, util::NullInterrupter> filter(*volume->grid, interrupter);
    filter.offset(float(-offset));
    return !Interrupted(interrupter);
  });
}

// Smooth types in the order of Volume.SmoothType: Gaussian, Laplacian, Mean, MeanCurvature, Median.
EXPORT bool VDB_FloatGrid_Smooth(VdbVolume* volume, unsigned smoothType, int iterations, int width,
                                 VdbInterrupter* interrupter)
{
  return Guarded([&]() -> bool {
    if (!volume || !volume->grid || smoothType > 4) return false;
    tools::LevelSetFilter<FloatGrid, FloatGrid, util::NullInterrupter> filter(*volume->grid, interrupter);
    for (int i = 0; i < iterations && !Interrupted(interrupter); i++)
    {
      switch (smoothType)
      {
        case 0: filter.gaussian(width); break;
        case 1: filter.laplacian(); break;
        case 2: filter.mean(width); break;
        case 3: filter.meanCurvature(); break;
        default: filter.median(width); break;
      }
    }
    return !Interrupted(interrupter);
  });
}

EXPORT VdbMesh* VDB_FloatGrid_GetUniformFloatMesh(const VdbVolume* volume, double isovalue, VdbInterrupter* interrupter)
{
  return Guarded([&] { return ToMesh(volume, isovalue, 0, false, true, interrupter); });
}

EXPORT VdbMesh* VDB_FloatGrid_GetAdaptiveFloatMesh(const VdbVolume* volume, double isovalue, double adaptivity,
                                                   bool relaxDisorientedTriangles, VdbInterrupter* interrupter)
{
  return Guarded([&] { return ToMesh(volume, isovalue, adaptivity, relaxDisorientedTriangles, false, interrupter); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromMesh(const VdbMesh* mesh, double voxelSize, double exteriorBandWidth,
                                               double interiorBandWidth, unsigned flags, VdbInterrupter* interrupter)
{
  return Guarded([&] { return FromMesh(mesh, false, voxelSize, exteriorBandWidth, interiorBandWidth, flags, interrupter); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromMeshWithColors(const VdbMesh* mesh, double voxelSize, double exteriorBandWidth,
                                                         double interiorBandWidth, unsigned flags, VdbInterrupter* interrupter)
{
  return Guarded([&] { return FromMesh(mesh, true, voxelSize, exteriorBandWidth, interiorBandWidth, flags, interrupter); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromPoints(int pointCount, const double* points, int radiusCount, const double* radius,
                                                 double voxelSize, double halfWidth, VdbInterrupter* interrupter)
{
  return Guarded([&] { return FromPoints(pointCount, points, radiusCount, radius, nullptr, 0, voxelSize, halfWidth, interrupter); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromPointsWithColors(int pointCount, const double* points, int radiusCount,
                                                           const double* radius, int colorCount, const int* colors,
                                                           double voxelSize, double halfWidth, VdbInterrupter* interrupter)
{
  return Guarded([&]() -> VdbVolume* {
    if (!colors) return nullptr;
    return FromPoints(pointCount, points, radiusCount, radius, colors, colorCount, voxelSize, halfWidth, interrupter);
  });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromBooleanUnion(const VdbVolume* a, const VdbVolume* b)
{
  return Guarded([&] { return Combine(a, b, Csg::Union); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromBooleanDifference(const VdbVolume* a, const VdbVolume* b)
{
  return Guarded([&] { return Combine(a, b, Csg::Difference); });
}

EXPORT VdbVolume* VDB_FloatGrid_CreateFromBooleanIntersection(const VdbVolume* a, const VdbVolume* b)
{
  return Guarded([&] { return Combine(a, b, Csg::Intersection); });
}
