/*
 * Declares two delegate types for theme notifications: one handed the changed Theme, and one
 * parameterless, so its handlers receive no theme.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

using Eto.Drawing;
using Eto.Forms;

using Rhino;

using RhinoCodeEditor.Controls;

using MessageBox = Eto.Forms.MessageBox;

namespace RhinoCodeEditor.Themes;

public delegate void ThemeChanged(Theme theme);

internal delegate void ThemeRegistryActiveThemeHandler();
