/*
 * Declares only an internal parameterless callback delegate.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.UI;

internal delegate void ThemeRegistryActiveThemeHandler();
