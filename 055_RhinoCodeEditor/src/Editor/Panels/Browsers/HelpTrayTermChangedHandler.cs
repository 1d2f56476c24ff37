/*
 * An internal callback that carries the new help search criteria.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

internal delegate void HelpTrayTermChangedHandler(HelpTrayCriteria criteria);
