/* Stand-in for rhcommon_c, the host's native core library (not in the repository), for the Windows
 * Forms parts that run under Mono: only the display-scale entry points that part 041's
 * RhinoWindows.Forms.Dpi calls, and the toolbar hooks and licence query of part 028's Toolbars
 * assembly (below). There is one screen at 96 dpi with no scaling, as on the headless Eto
 * platform: the scale is 100 percent and scaled sizes are the sizes given. The host example (net10.0)
 * loads it too, for the display and kernel entry points of part 006 (at the end). Other entry points of
 * the core are not here (EntryPointNotFoundException).
 * Build: gcc -shared -fPIC -o librhcommon_c.so rhcommon_c.c */

static const int screen_dpi = 96;

int RHC_RhinoScreenDpi(void) { return screen_dpi; }

int RHC_RhinoDpiScale(void) { return screen_dpi * 100 / 96; }

unsigned char RHC_RhinoDpiScaleIsOne(void) { return RHC_RhinoDpiScale() == 100; }

int RHC_RhinoDpiScaleInt(int x) { return x * RHC_RhinoDpiScale() / 100; }

void RHC_RhinoDpiTreeViewExpandIconSize(void *hwnd, int *cx, int *cy, unsigned char scale)
{
  if (scale)
  {
    *cx = RHC_RhinoDpiScaleInt(*cx);
    *cy = RHC_RhinoDpiScaleInt(*cy);
  }
}

/* Part 028's Toolbars assembly hands the core its callbacks. The core keeps them; it has no frame,
 * menus or dock bars here, so the only one it calls is the one that loads the toolbar files, which
 * the core does at start-up once it has the hooks (here, when they are handed over). */
typedef void (*callback)(void);
static callback export_block_overwrite_warning;
static callback menu_hooks[4];
static callback rhino_ui_file_hooks[12];

void CRhCmnToolBarsCallbacks_SetHooks(callback exportBlockOverwriteWarning)
{
  export_block_overwrite_warning = exportBlockOverwriteWarning;
}

void CRhCmnToolBarsCallbacks_SetMenuHooks(callback menuWmCommand, callback getMenuItemMessage, callback wmInitMenuPopUp, callback plugInFromMenuItem)
{
  menu_hooks[0] = menuWmCommand;
  menu_hooks[1] = getMenuItemMessage;
  menu_hooks[2] = wmInitMenuPopUp;
  menu_hooks[3] = plugInFromMenuItem;
}

void CRhCmnToolBarsCallbacks_SetRhinoUiFileHooks(callback fileInt, callback fileGuid, callback fileVoid, callback fileSize,
  callback bitmapSizes, callback popUpToolBar, callback loadRuiFiles, callback onLoadPlugIn, callback convertToolBarFiles,
  callback getBitmapHandle, callback registerModified, callback showCommandDockSite)
{
  callback hooks[12] = { fileInt, fileGuid, fileVoid, fileSize, bitmapSizes, popUpToolBar, loadRuiFiles, onLoadPlugIn,
    convertToolBarFiles, getBitmapHandle, registerModified, showCommandDockSite };
  for (int i = 0; i < 12; i++)
    rhino_ui_file_hooks[i] = hooks[i];
  if (loadRuiFiles)
    loadRuiFiles();
}

/* A pop-up toolbar may take the focus during a pick: the core has no pick of its own here. */
void RHC_RhSetToolbarHasFocusInGet(void) { }

/* The licence mode of an expiry message: there is no licence here, so no valid mode (-1). */
int CRhRhinoExpiredMessage_ModeFromSerialNumber(int messageSerialNumber) { return -1; }

/* Part 006 (the node editor) draws its preview meshes through the core's display (DirectDrawing,
 * MeshDisplayCache, MeshGpuRegistry). The renderer is not here: nothing is drawn or cached. (Its draw call,
 * RHC_GH2_MeshDrawDirect, is not here: 006 makes it only for a pipeline with a native pointer, and the
 * host's pipelines have none.) */
#include <stdint.h>

/* The cache holds nothing: there is nothing to clear. */
void RHC_GH2_RequestClearCache(void *pipeline) { }

/* No attribute layout is known: every mesh gets 0, as the classic path's cache items have. */
uint32_t RHC_GH2_MeshAttributeSignature(const void *mesh) { return 0; }

/* The core's kernels that 006's maths call (components of parts 019, 026, 027): a plain stand-in that
 * reports failure, so that 006 takes its own failure path ("Tesselation Failed", "Voronoi Failure",
 * "Surface Fit Failed"). */
void *RHC_GH2_Mesh2dPointsAndEdges_V01_R8SR11(const void *points, int pointCount, const void *boundaryEdges, int boundaryEdgeCount,
  const void *holeEdges, int holeEdgeCount, const void *hardEdges, int hardEdgeCount, unsigned char permitVertexAdditions,
  unsigned char permitEdgeSplitting, double tolerance) { return 0; }

int RHC_GH2_WeightedVoronoi2d(int siteCount, const void *sites, const double *multiplicativeWeights, const double *additiveWeights,
  double t, void *clipBox, double tolerance, void *cancellationCallback, int64_t id, void *edges, void *edgeSites, void *cells,
  void *cellSites) { return -1; }

void *RHC_GH2_BertFitSurface(const void *mesh, const void *corners, int cvCountU, int cvCountV, unsigned char meanValueWeights,
  int *errorCode, int *warningFlags, double *cornerSnapDistance) { return 0; }
