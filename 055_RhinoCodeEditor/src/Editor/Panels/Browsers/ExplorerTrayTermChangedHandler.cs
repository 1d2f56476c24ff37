/*
 * An internal callback that carries the new explorer search criteria.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal delegate void ExplorerTrayTermChangedHandler(LibraryAspectSearchCriteria criteria);
