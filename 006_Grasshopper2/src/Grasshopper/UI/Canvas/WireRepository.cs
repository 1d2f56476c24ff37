/*
 * Builds, caches and draws the wires between a document's parameters, and answers hit tests
 * against the most recently drawn set. Each DrawWires call first stores the frames, then rebuilds
 * the _wires array from the given attributes, computing each wire's Fade from those frames, then
 * paints the wires in layers. WireAt, CanInsertObject, both indexers and MostRecentlyDrawnWires
 * read that latest array. Rebuilding and WireAt hold _lock; the drawing passes and indexers read
 * _wires without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.UI.Skinning;

namespace Grasshopper.UI.Canvas
{
internal sealed class WireRepository
{
public Document Document
{
get;
}

/// <summary>
/// Region in which wires are fully opaque; set by each DrawWires call before wire data is rebuilt.
/// </summary>
public RectangleF InnerFrame
{
get;
private set;
}

/// <summary>
/// Region outside which wires fade out completely; wires between the two frames get a partial fade.
/// </summary>
public RectangleF OuterFrame
{
get;
private set;
}

public WireRepository(Document document)
{
Document = document ?? throw new ArgumentNullException(nameof(document));
}

/// <summary>
/// Returns 1 inside the inner frame, 0 outside the outer frame, and otherwise distance-to-outer
/// divided by the sum of both distances. Example: 30 units from the inner frame and 10 from the
/// outer gives 10 / 40 = 0.25.
/// </summary>
private float FrameFade(PointF point)
{
if (InnerFrame.Contains(point, 0f))
return 1.0f;
if (!OuterFrame.Contains(point, 0f))
return 0.0f;
float range = (float)InnerFrame.DistanceTo(point);
PointF closest = OuterFrame.ClosestPointOn(point);
float total = closest.Distance(point) + range;
return closest.Distance(point) / total;
}
/// <summary>
/// Takes the larger endpoint fade, so a wire stays fully drawn while either end is inside the inner
/// frame.
/// </summary>
private float FrameFade(PointF a, PointF b)
{
return Math.Max(FrameFade(a), FrameFade(b));
}

/// <summary>
/// Returns the index in _wires of the closest wire within radius that passes the optional filter,
/// or -1 when there is none.
/// </summary>
public int WireAt(PointF point, float radius, Func<WireEnds, bool> consider = null)
{
if (_wires.IsNullOrEmpty())
return -1;

// The extra 0.01 lets a wire at exactly radius distance count, since the test below is a strict
// less-than.
float threshold = radius + 0.01f;
int best = -1;

lock (_lock)
{
// Scans from the end, so among equally distant wires the one later in the array wins; later
// matches must be strictly closer.
for (int i = _wires.Length - 1; i >= 0; i--)
{
WireData data = _wires[i];
// Wires faded to 0.1 or less are nearly invisible and cannot be picked.
if (data.Fade <= 0.1f)
continue;
float dist = data.Shape.DistanceTo(point);
if (dist >= threshold)
continue;
if (!(consider?.Invoke(data.Pair) ?? true))
continue;

threshold = dist;
best = i;

// A hit within 2 units ends the search early.
if (threshold <= 2)
return best;
}

return best;
}
}

/// <summary>
/// Guards the rebuild of _wires in CreateWireData and the scan in WireAt.
/// </summary>
private readonly object _lock = new object();

public WireData this[int index] => _wires[index];

/// <summary>
/// Linear search by endpoint ids; when nothing matches it returns a default WireData, whose IsEmpty
/// is true.
/// </summary>
public WireData this[WireEnds ends]
{
get
{
foreach (WireData data in _wires)
{
if (data.Pair.Equals(ends))
{
return data;
}
}
return new WireData();
}
}

/// <summary>
/// An object can be dropped onto a wire only if it is a parameter with both an inlet and an outlet;
/// the wire under the location provides the source and target it would be spliced between.
/// </summary>
public bool CanInsertObject(IDocumentObject obj, PointF location, out IParameter source, out IParameter target)
{
source = null;
target = null;

if (!(obj.Attributes is IParameterAttributes pa))
return false;
if (!pa.HasInlet)
return false;
if (!pa.HasOutlet)
return false;

// Dividing by zoom keeps the pick radius at 10 screen units; at zoom 2 it is 5 canvas units.
int index = WireAt(location, 10f / _lastZoom);
if (index < 0)
return false;

source = _wires[index].Source;
target = _wires[index].Target;
return true;
}

/// <summary>
/// Returns a copy, so callers can enumerate it while a later draw replaces _wires.
/// </summary>
public IEnumerable<WireData> MostRecentlyDrawnWires => _wires.Duplicate();
/// <summary>
/// Only the skinned DrawWires overload updates this, so the simple overload leaves the pick radius
/// at the earlier zoom.
/// </summary>
private float _lastZoom = 1.0f;

private WireData[] _wires;

public void DrawWires(Context context, Skin skin, RectangleF innerFrame, RectangleF outerFrame, IEnumerable<IAttributes> attributes)
{
_lastZoom = context.Zoom;
InnerFrame = innerFrame;
OuterFrame = outerFrame;

// Frames must be assigned before this call, because fades are computed while the wire data is
// built.
CreateWireData(attributes);
// Selection glows are drawn first so the wires themselves paint over them.
DrawSelectionHinting(context.Graphics, skin.Wires);
DrawWireBackground(context.Graphics, skin.Wires, skin.Fades.Wire);
DrawWireForeground(context.Graphics, skin.Wires, skin.Fades.Wire);
}

/// <summary>
/// Replaces the frames with infinite extents, then draws every wire with one pen, ignoring fade and
/// skin.
/// </summary>
public void DrawWires(Context context, Pen pen, IEnumerable<IAttributes> attributes)
{
InnerFrame = new RectangleF(float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity);
OuterFrame = InnerFrame;

CreateWireData(attributes);
DrawWireSimple(context.Graphics, pen);
}

/// <summary>
/// Rebuilds _wires from every object in the family of each attribute owner, collecting wires into
/// each parameter from its inputs and out of it to its outputs.
/// </summary>
private void CreateWireData(IEnumerable<IAttributes> attributes)
{
lock (_lock)
{
const int capacity = 64;
var wires = new List<WireData>(capacity);
var filter = new HashSet<WireEnds>();

foreach (IDocumentObject obj in attributes.Select(static a => a.Owner).SelectMany(static o => o.EntireFamily))
{
if (!(obj is IParameter parameter))
continue;

foreach (Guid id in parameter.Inputs.Forwards)
{
if (CreateWireData(id, parameter, filter, out WireData data))
wires.Add(data);
}
foreach (Guid id in parameter.Outputs.Forwards)
{
if (CreateWireData(parameter, id, filter, out WireData data))
wires.Add(data);
}
}

_wires = wires.ToArray();
}
}
private bool CreateWireData(IParameter source, Guid target, HashSet<WireEnds> filter, out WireData data)
{
var pair = new WireEnds(source.InstanceId, target);
// A wire between two listed parameters is met from both ends; the shared filter keeps the first.
// The pair stays recorded even if the lookup below fails.
if (!filter.Add(pair))
{
data = new WireData();
return false;
}
// Ids that do not resolve to a parameter in the document produce no wire.
IParameter param = Document.Objects.FindParameter(target);
if (param is null)
{
data = new WireData();
return false;
}
data = new WireData(source, param, pair, WiresSkin.ResolveKind(source, param));
data.Fade = FrameFade(data.Shape.Source, data.Shape.Target);
return true;
}
private bool CreateWireData(Guid source, IParameter target, HashSet<WireEnds> filter, out WireData data)
{
var pair = new WireEnds(source, target.InstanceId);
if (!filter.Add(pair))
{
data = new WireData();
return false;
}
IParameter param = Document.Objects.FindParameter(source);
if (param is null)
{
data = new WireData();
return false;
}
data = new WireData(param, target, pair, WiresSkin.ResolveKind(param, target));
data.Fade = FrameFade(data.Shape.Source, data.Shape.Target);
return true;
}

/// <summary>
/// Draws a glow under each selected wire; the selected-wire count allows an early exit when none
/// are selected.
/// </summary>
private void DrawSelectionHinting(Graphics graphics, WiresSkin skin)
{
if (Document.Objects.SelectedWireCount == 0)
return;

foreach (WireData data in _wires)
{
if (!Document.Objects.IsWireSelected(data.Pair.Source, data.Pair.Target))
continue;

WireSkin style = skin[data.Kind];
// The glow is 4 units wider than the skin's outer stroke, so a 2 px margin shows on each side.
using var glow = new Pen(style.SelectedGlow, style.Outer.Width + 4f);
data.Shape.Draw(graphics, glow);
}
}
/// <summary>
/// Draws the outer stroke of every wire, coloured by the selection state of its two ends and
/// blended along the wire when the colours differ.
/// </summary>
private void DrawWireBackground(Graphics graphics, WiresSkin skin, float detailing)
{
foreach (WireData data in _wires)
{
skin[data.Kind].ResolveColours(
data.Source.Selected, data.Target.Selected,
out Color source,
out Color target);

// Fade scales the alpha of both ends; wires with a fade of 0.001 or less are skipped.
if (data.Fade < 1f)
{
if (data.Fade <= 0.001)
continue;
source = source.WithA(source.A * data.Fade);
target = target.WithA(target.A * data.Fade);
}

Pen pen;
if (source.Equals(target))
{
pen = new Pen(source, 1.0f);
}
else
{
var brush = new LinearGradientBrush(source, target, data.Shape.Source, data.Shape.Target);
pen = new Pen(brush, 1.0f);
}
skin[data.Kind].Outer.AssignToPen(pen);
// Below full detail the thickness blends toward 4; detailing 0.5 on a 2-unit pen gives 0.5*4 +
// 0.5*2 = 3.
if (detailing < 1f)
pen.Thickness = (1f - detailing) * 4f + detailing * pen.Thickness;

data.Shape.Draw(graphics, pen);
pen.Dispose();
}
}
/// <summary>
/// Draws the inner stroke for wire kinds whose skin defines one; with no detailing it draws
/// nothing.
/// </summary>
private void DrawWireForeground(Graphics graphics, WiresSkin skin, float detailing)
{
if (detailing <= 0.0f)
return;

foreach (WireData data in _wires)
{
WireSkin skinA = skin[data.Kind];
if (skinA.Inner is null)
continue;

skin[data.Kind].ResolveColours(
data.Source.Selected, data.Target.Selected,
out Color source,
out Color target);

if (data.Fade < 1f)
{
if (data.Fade <= 0.001)
continue;
source = source.WithA(source.A * data.Fade);
target = target.WithA(target.A * data.Fade);
}

// Alpha is scaled by fade before the contrast adjustment and by detailing after it.
source = source.Contrast(0.8f);
target = target.Contrast(0.8f);
if (detailing < 1.0f)
{
source = source.WithA(source.A * detailing);
target = target.WithA(target.A * detailing);
}

Pen pen;
if (source.Equals(target))
{
pen = new Pen(source, 1.0f);
}
else
{
var brush = new LinearGradientBrush(source, target, data.Shape.Source, data.Shape.Target);
pen = new Pen(brush, 1.0f);
}
skinA.Inner.AssignToPen(pen);
data.Shape.Draw(graphics, pen);
pen.Dispose();
}
}

private void DrawWireSimple(Graphics graphics, Pen pen)
{
foreach (WireData data in _wires)
{
data.Shape.Draw(graphics, pen);
}
}

#region Structure: WireData
/// <summary>
/// One wire prepared for drawing and hit testing. Every field except Fade is fixed at construction.
/// </summary>
public struct WireData
{
public readonly IParameter Source;
public readonly IParameter Target;
public readonly WireEnds Pair;
public readonly WireKind Kind;
public readonly WireShape Shape;
public float Fade;

public WireData(IParameter source, IParameter target, WireEnds pair, WireKind kind)
{
// Reference equality, so passing null for both source and target also throws.
if (source == target)
throw new ArgumentException(@"Source and target may not be identical.");

Source = source;
Target = target;
Pair = pair;
Kind = kind;
Fade = 1f;

// A missing source gets a short stub ending at the target inlet, starting 50 units left and 30
// units up from it; a missing target mirrors this from the source outlet.
if (source is null)
{
Shape = WireShape.Create(((IParameterAttributes)target.Attributes).Inlet.Move(-50f, -30f), ((IParameterAttributes)target.Attributes).Inlet);
return;
}
if (target is null)
{
Shape = WireShape.Create(((IParameterAttributes)source.Attributes).Outlet, ((IParameterAttributes)source.Attributes).Outlet.Move(50f, -30f));
return;
}

// WireShape.Create throws unless the source has an outlet and the target has an inlet.
Shape = WireShape.Create((IParameterAttributes)source.Attributes, (IParameterAttributes)target.Attributes);
}

/// <summary>
/// True for default(WireData), which has null parameters and empty ids.
/// </summary>
public bool IsEmpty
{
get
{
if (Source is null || Target is null)
return true;
if (Pair.Source == Guid.Empty || Pair.Target == Guid.Empty)
return true;
return false;
}
}
}
#endregion
}
}
