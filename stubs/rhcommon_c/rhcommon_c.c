/* Stand-in for rhcommon_c, the host's native core library (not in the repository), for the Windows
 * Forms parts that run under Mono: only the display-scale entry points that part 041's
 * RhinoWindows.Forms.Dpi calls, and the toolbar hooks and licence query of part 028's Toolbars
 * assembly (below). There is one screen at 96 dpi with no scaling, as on the headless Eto
 * platform: the scale is 100 percent and scaled sizes are the sizes given. Other entry points of the
 * core are not here (EntryPointNotFoundException).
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
