/* Stand-in for ShapeMapLib, the native flattening and mapping solver of part 010 (not in the
 * repository). Every entry point takes the signature the part's P/Invoke declarations give and
 * answers with its failure value: no solve, no map, no points, no curves. The components then take
 * their own failure paths (status 3 "could not be solved", mapping errors).
 * Build: gcc -shared -fPIC -o libShapeMapLib.so ShapeMapLib.c */
#include <string.h>

typedef struct { unsigned int a; unsigned short b, c; unsigned char d[8]; } guid_t;
typedef struct { double x, y, z; } point3d_t;
typedef struct { point3d_t from, to; } line_t;
typedef struct { point3d_t origin, xaxis, yaxis, zaxis; } plane_t;

static void no_id(guid_t *id) { if (id) memset(id, 0, sizeof *id); }

int ON_MeshTree_IntersectLine(void *mesh, line_t *line, void *points) { return 0; }
int ON_Brep_VertexCount(const void *brep) { return 0; }
unsigned char ON_NurbsCurve_Inspect(const void *curve, int *pointCount, int *knotCount) { return 0; }
void *SM_Unwrap_Mesh(void *mesh, int um, double s) { return 0; }

unsigned char SM_Handle_Brep(void *brep, plane_t *symmetry, int mode, double fineness, double fix, int *errCode, guid_t *uuid)
{
  no_id(uuid);
  return 0;
}

unsigned char SM_Handle_Mesh(void *mesh, plane_t *symmetry, int mode, double fix, int *errCode, guid_t *uuid)
{
  no_id(uuid);
  return 0;
}

void SM_CleanCacheData(void *guids) { }

unsigned char SM_PlaceMapBorder(guid_t uuid, point3d_t point, plane_t plane, double scale, void *curves, guid_t *newUuid)
{
  no_id(newUuid);
  return 0;
}

unsigned char SM_PlaceMapBorder2Lines(guid_t uuid, line_t *line1, line_t *line2, int keepArea, void *curves, guid_t *newUuid)
{
  no_id(newUuid);
  return 0;
}

int SM_GetPointsOnTarget(guid_t uuid, void *inputPoints, void *outputPoints, void *outputNormals, int pull, int from3dTo2d, double nsDomainMin, double nsDomainMax)
{
  return 0;
}

unsigned char SM_PlaceMapBorder2Planes(guid_t uuid, plane_t *plane0, plane_t *plane1, double scale, void *curves, guid_t *newUuid)
{
  no_id(newUuid);
  return 0;
}

void SM_FreeString(void *p) { }
