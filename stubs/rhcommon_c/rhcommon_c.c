/* Stand-in for rhcommon_c, the host's native core library (not in the repository), for the Windows
 * Forms parts that run under Mono: only the display-scale entry points that part 041's
 * RhinoWindows.Forms.Dpi calls. There is one screen at 96 dpi with no scaling, as on the headless Eto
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
