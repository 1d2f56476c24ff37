using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

using static Grasshopper2.UI.Icon.AbstractIcon;
using static GripFlourish;
using static GripShape;
using static HandleType;

/// <summary>
/// Every spline node owns a block of three grip indices: the node at a multiple of 3, its incoming
/// tangent at +1 and its outgoing tangent at +2. All index arithmetic in this class relies on that
/// layout.
/// </summary>
[IoId("00000000-a65a-46eb-be1b-08eac074df6e")]
sealed class SplineFunctionUi : FunctionUi<SplineFunction>
{
  /// <summary>
  /// The snapped location lies on the current curve, so a new handle appears where the user sees
  /// the spline rather than at the raw click height.
  /// </summary>
  public override bool CanInsertVector(Point2d location, out Point2d actualLocation)
  {
    actualLocation = new Point2d(location.X, Function.Y(location.X));
    return true;
  }

  /// <summary>
  /// Scans the node slots 0, 3, 6, ... and takes the first free one, so gaps left by deleted
  /// handles are reused. Slot order need not match x order, since SplineFunction receives the
  /// handles as a list.
  /// </summary>
  public override bool TryInsertVector(Point2d location)
  {
    int index = 0;

    while (index < int.MaxValue)
    {
      if (!Arguments.Contains(index))
        break; // Found an empty grip index.

      index += 3; // Next index
    }

    // A new handle always starts as Natural, which needs no tangent children, so only the node
    // slot is filled.
    Arguments.AddVector(index, int.MinValue, CentralNomen(Natural), location, SolidDisc, GripFlourish.None);
    return true;
  }

  /// <summary>
  /// Gets the number of "main" grips in the graphical representation,
  /// i.e. those which represent spline handles rather than tangents.
  /// </summary>
  private int MainGripCount
  {
    get
    {
      int count = 0;

      // Only grips at multiples of 3 count, so tangent grips never inflate the total.
      foreach (VectorArgument arg in Arguments.AllVectors)
      {
        if (arg.Index % 3 == 0)
          count += 1; // Found a parent.
      }

      return count;
    }
  }

  protected override bool CanRemoveVector(VectorArgument vector)
  {
    if (vector.Index % 3 != 0)
      return false; // Not a parent.

    // Tangent grips can never be removed on their own. They disappear only with their node or when
    // the node is retyped.
    return MainGripCount > 1; // Can't delete the last spline handle.
  }

  public override bool TryRemoveVectors(VectorArgument[] vectors)
  {
    List<int> changes = new();
    // Events are suspended so each deletion does not fire ArgumentsChangedHandler on a
    // half-removed block. A single combined notification is raised afterwards.
    Arguments.SuspendEvents = true;

    foreach (VectorArgument vector in vectors)
    {
      // MainGripCount is re-read on each pass, so when every node is selected the last one
      // survives. For example, with 3 nodes selected, 2 are deleted.
      if ((vector.Index % 3 == 0) && (MainGripCount > 1))
      {
        // Delete parent and any children.
        Arguments.Delete(vector.Index, true);
        // All three slots are reported even if the node had no tangents, so listeners see the
        // whole block as changed.
        changes.Add(vector.Index); 
        changes.Add(vector.Index + 1); 
        changes.Add(vector.Index + 2); 
      }
    }

    Arguments.SuspendEvents = false;

    if (changes.Count > 0)
      Arguments.OnArgumentsChanged(changes.ToArray());

    // Returning true even when nothing was deleted stops the caller from falling back to its own
    // deletion path.
    return true; // We processed deletion, even if we can't delete anything.
  }

  public override void PopulateMenu(ContextMenu menu, Point2d coordinate, Argument argument)
  {
    if (argument is VectorArgument vector)
    {
      // Only node grips get the handle-type menu. Tangent grips fall through to the base menu.
      if (vector.Index % 3 == 0)
      {
        Nomen natural = CentralNomen(Natural);
        Nomen planar = CentralNomen(Planar);
        Nomen smooth = CentralNomen(Smooth);
        Nomen sharp = CentralNomen(Sharp);
        HandleType type = GripType(vector);

        menu.AddItem(Cmd.CreateCheck(natural.Name, natural.Info, (type == Natural), delegate (object? sender, EventArgs args)
        {
          MakeNatural(vector);
        }));

        menu.AddItem(Cmd.CreateCheck(planar.Name, planar.Info, (type == Planar), delegate (object? sender, EventArgs args)
        {
          MakeFlat(vector);
        }));

        menu.AddItem(Cmd.CreateCheck(smooth.Name, smooth.Info, (type == Smooth), delegate (object? sender, EventArgs args)
        {
          MakeSoft(vector);
        }));

        menu.AddItem(Cmd.CreateCheck(sharp.Name, sharp.Info, (type == Sharp), delegate (object? sender, EventArgs args)
        {
          MakeCusp(vector);
        }));

        return;
      }
    }

    base.PopulateMenu(menu, coordinate, argument);
  }

  /// <summary>
  /// Natural and Planar handles carry no tangent grips, so switching to them removes slots +1 and
  /// +2. Their slopes come from the spline solve or are fixed at zero.
  /// </summary>
  private void MakeNatural(VectorArgument handle)
  {
    if (GripType(handle) == Natural)
      return;

    // The shape is the only stored record of the handle type, because GripType reads it back, so
    // it must be set before anything queries the type.
    handle.Shape = SolidDisc;
    handle.Nomen = CentralNomen(Natural);

    Arguments.SuspendEvents = true;
    Arguments.Delete(handle.Index + 1, false);
    Arguments.Delete(handle.Index + 2, false);
    Arguments.SuspendEvents = false;

    OnFunctionChanged();
  }

  private void MakeFlat(VectorArgument handle)
  {
    if (GripType(handle) == Planar)
      return;

    handle.Shape = SolidDiamond;
    handle.Nomen = CentralNomen(Planar);

    Arguments.SuspendEvents = true;
    Arguments.Delete(handle.Index + 1, false);
    Arguments.Delete(handle.Index + 2, false);
    Arguments.SuspendEvents = false;

    OnFunctionChanged();
  }

  /// <summary>
  /// When the handle has no tangents yet, they are seeded from the current curve slope at unit
  /// length. For example, a slope of 1 places them at ±(0.707, 0.707) from the node, so the curve
  /// barely changes on retype.
  /// </summary>
  private void MakeSoft(VectorArgument handle)
  {
    if (GripType(handle) == Smooth)
      return;

    handle.Shape = OpenDisc;
    handle.Nomen = CentralNomen(Smooth);

    // Generate tangent grips if necessary.
    if (!Arguments.Contains(handle.Index + 1))
    {
      // Evaluated before the grips are added, while the curve still reflects the old handle type.
      double derivative = Function.Derivative.Y(handle.Location.X);
      var direction = new Vector2d(1.0, derivative);
      direction.Unitize();
      Point2d pt0 = handle.Location - direction;
      Point2d pt1 = handle.Location + direction;

      Arguments.SuspendEvents = true;
      Arguments.AddVector(handle.Index + 1, handle.Index, IncomingNomen, pt0, SolidDisc, LineFromParent);
      Arguments.AddVector(handle.Index + 2, handle.Index, OutgoingNomen, pt1, SolidArrow, LineFromParent);
      Arguments.SuspendEvents = false;
    }
    else // Already have tangent grips, so constrain their shapes.
    {
      // Existing tangents from a Sharp handle may point in different directions. Averaging them
      // makes them collinear, as Smooth requires.
      ConstrainSmoothTangents(handle);
      Handle(handle.Index + 1).Shape = SolidDisc;
      Handle(handle.Index + 2).Shape = SolidArrow;
    }

    OnFunctionChanged();
  }

  /// <summary>
  /// Identical seeding to MakeSoft, but both children are arrows, and existing tangents are only
  /// pushed into their half-planes, never averaged, so they stay independent.
  /// </summary>
  private void MakeCusp(VectorArgument handle)
  {
    if (GripType(handle) == Sharp)
      return;

    handle.Shape = OpenDiamond;
    handle.Nomen = CentralNomen(Sharp);

    // Generate tangent grips if necessary.
    if (!Arguments.Contains(handle.Index + 1))
    {
      double derivative = Function.Derivative.Y(handle.Location.X);
      var direction = new Vector2d(1.0, derivative);
      direction.Unitize();
      Point2d pt0 = handle.Location - direction;
      Point2d pt1 = handle.Location + direction;

      Arguments.SuspendEvents = true;
      Arguments.AddVector(handle.Index + 1, handle.Index, IncomingNomen, pt0, SolidArrow, LineFromParent);
      Arguments.AddVector(handle.Index + 2, handle.Index, OutgoingNomen, pt1, SolidArrow, LineFromParent);
      Arguments.SuspendEvents = false;
    }
    else // Already have tangent grips, so constrain their shapes.
    {
      ConstrainTangentsToHalfPlane(handle);
      Handle(handle.Index + 1).Shape = SolidArrow;
      Handle(handle.Index + 2).Shape = SolidArrow;
    }

    OnFunctionChanged();
  }

  /// <summary>
  /// Constructs a new spline UI from the specified <paramref name="function"/>.
  /// </summary>
  public SplineFunctionUi(SplineFunction function)
    : base(function, FromName("SplineFunction"))
  {
    int seed = 0;

    foreach (SplineHandle handle in function.Handles)
    {
      //    Main grips have indices: 0, 3, 6, ...
      // First tangent grips have indices: 1, 4, 7, ...
      // Second tangent grips have indices: 2, 5, 8, ...

      int index = 3 * seed;

      // The node grip's shape encodes the handle type and is the only record GripType reads back
      // later.
      Arguments.AddVector(index, CentralNomen(handle.Type), handle.Point).Shape = Shape(handle.Type);

      // For things like "smooth" vectors, the tangents should be lines
      // flowing directly out of their 'parents'.
      switch (handle.Type)
      {
        case Natural: break;
        case Planar: break;

        case Smooth:
          // Tangent0 is stored as pointing into the node, so the incoming grip is placed behind
          // the node. This mirrors HandleFromArgument, which takes node - t0.
          Arguments.AddVector(index + 1, index, IncomingNomen, handle.Point - handle.Tangent0,
            SolidDisc, LineFromParent);

          Arguments.AddVector(index + 2, index, OutgoingNomen, handle.Point + handle.Tangent1,
            SolidArrow, LineFromParent);
          break;

        case Sharp:
          Arguments.AddVector(index + 1, index, IncomingNomen, handle.Point - handle.Tangent0,
            SolidArrow, LineFromParent);

          Arguments.AddVector(index + 2, index, OutgoingNomen, handle.Point + handle.Tangent1,
            SolidArrow, LineFromParent);
          break;
      }

      seed++;
    }

    // After we've initialised all the parent grips, we iterate over
    // them again, ensuring that their child (tangent) grips have correct placement.

    foreach (VectorArgument parent in AllParentHandles)
    {
      switch (GripType(parent))
      {
        case Smooth: ConstrainSmoothTangents(parent); break;
        case Sharp: ConstrainTangentsToHalfPlane(parent); break;
      }
    }

    // This handler enforces tangent rules after every edit. The reader constructor attaches it
    // too, so restored UIs behave the same way.
    Arguments.ArgumentsChanged += ArgumentsChangedHandler;
  }

  /// <summary>
  /// Reconstructs a spline UI from the specified <paramref name="reader"/>.
  /// </summary>
  public SplineFunctionUi(IReader reader)
    : base(reader)
  {
    Arguments.ArgumentsChanged += ArgumentsChangedHandler;
  }

  /// <summary>
  /// Gets a nomenclature instance that describes the specified spline <paramref name="type"/>.
  /// </summary>
  /// <param name="type">The spline type of interest.</param>
  private static Nomen CentralNomen(HandleType type) => type switch
  {
    Natural => new Nomen("Natural handle","Smooth handle whose tangent is based on the spline tension."),
    Planar => new Nomen("Planar handle", "Smooth handle whose tangent is horizontal on either side."),
    Smooth => new Nomen("Smooth handle", "Smooth handle with a single custom tangent."),
    Sharp => new Nomen("Sharp handle", "Sharp handle with independent tangents on either side."),
    _ => throw new InvalidOperationException($"Unrecognised spline handle type: {type}"),
  };

  /// <summary>
  /// Gets an <see cref="Grasshopper2.UI.Nomen"/> instance which represents the
  /// incoming (zeroth) tangent to a spline handle.
  /// </summary>
  private static Nomen IncomingNomen => new("Tangent", "Incoming tangent for spline handle");

  /// <summary>
  /// Gets an <see cref="Grasshopper2.UI.Nomen"/> instance which represents the
  /// outgoing (first) tangent to a spline handle.
  /// </summary>
  private static Nomen OutgoingNomen => new("Tangent", "Outgoing tangent for spline handle");

  /// <summary>
  /// Gets the <see cref="GripShape"/> to be associated with a spline handle with the specified <paramref name="type"/>.
  /// </summary>
  /// <param name="type">The HandleType of the handle to consider.</param>
  private static GripShape Shape(HandleType type) => type switch
  {
    Natural => SolidDisc,
    Planar => SolidDiamond,
    Smooth => OpenDisc,
    Sharp => OpenDiamond,
    _ => throw new ArgumentException($"Unrecognised spline handle type: {type}"),
  };

  /// <summary>
  /// Infers the <see cref="HandleType"/> of a grip based on its shape.
  /// </summary>
  /// <param name="grip">The grip to consider.</param>
  /// <returns>The type of <see cref="SplineHandle"/> associated with this grip.</returns>
  private static HandleType GripType(VectorArgument grip) => grip.Shape switch
  {
    SolidDisc => Natural,
    SolidDiamond => Planar,
    OpenDisc => Smooth,
    OpenDiamond => Sharp,
    _ => throw new ArgumentException($"{grip.Shape} vector arguments are not associated with any handle types."),
  };

  /// <summary>
  /// Yields the 'parent' vectors, which represent the graphical handles.
  /// This excludes the 'child' (tangent) vectors.
  /// </summary>
  private IEnumerable<VectorArgument> AllParentHandles
  {
    get
    {
      foreach (VectorArgument vector in Arguments.AllVectors)
      {
        // Parent vectors are those with indices divisible by 3.
        if (vector.Index % 3 == 0)
          yield return vector;
      }
    }
  }

  /// <summary>
  /// Retrieves the graphical <see cref="VectorArgument"/>s which form
  /// the graphical representation of a spline handle, be it a tangent or point.
  /// </summary>
  /// <param name="index">
  /// The index of the VectorArgument to find. This should be 3 times the seed index of the desired spline handle.
  /// </param>
  private VectorArgument Handle(int index) => Arguments[index] as VectorArgument;

  /// <summary>
  /// Retrieves the direction of a tangent vector based on its (child) index.
  /// </summary>
  private Vector2d GetTangentVector(int index)
  {
    var tangent = Handle(index);

    if (index % 3 == 1)
      return tangent.Location - Handle(index - 1).Location;

    if (index % 3 == 2)
      return tangent.Location - Handle(index - 2).Location;

    throw new InvalidOperationException($"Index {index} is a not a tangent handle.");
  }

  private void ConstrainTangentVectors()
  {
    foreach (VectorArgument v in AllParentHandles)
    {
      switch (GripType(v))
      {
        case Sharp:
        case Smooth: ConstrainTangentsToHalfPlane(v); break;
      }
    }
  }

  /// <summary>
  /// Helper function for smooth spline tangent vector placement.
  /// Tangent positions are ensured to lie to the left and right of the spline node,
  /// and are mirrored about the node using their average direction.
  /// </summary>
  /// <param name="parent">The grip grommeting the tangent grips to be constrained.</param>
  private void ConstrainSmoothTangents(VectorArgument parent)
  {
    // The half-plane clamp runs first, so the averaged tangent has a positive x-component and the
    // mirrored grips keep ta left of the node and tb right of it.
    ConstrainTangentsToHalfPlane(parent);

    var ta = (VectorArgument)Arguments[parent.Index + 1];
    var tb = (VectorArgument)Arguments[parent.Index + 2];

    var ampa = parent.Location - ta.Location;
    var ampb = tb.Location - parent.Location;

    // Compute average tangent.
    Vector2d avg = 0.5 * ampa + 0.5 * ampb;

    // Ensure average amplitude is reflected either side of a node.
    ta.TryAssignValue(parent.Location - avg);
    tb.TryAssignValue(parent.Location + avg);
  }

  /// <summary>
  /// Helper function for spline tangent vector placement.
  /// The first tangent is ensured to lie to the left of the spline node,
  /// and the second tangent to the right of it.
  /// </summary>
  /// <param name="parent">The grip grommeting the tangent grips to be constrained.</param>
  private void ConstrainTangentsToHalfPlane(VectorArgument parent)
  {
    var ta = (VectorArgument)Arguments[parent.Index + 1];
    var tb = (VectorArgument)Arguments[parent.Index + 2];

    // Compute direction from node to each tangent.
    var ampa = ta.Location - parent.Location;
    var ampb = tb.Location - parent.Location;

    // Ensure first tangent lies to the left of the parent.
    ampa.X = Math.Min(ampa.X, -0.001);

    // Ensure second tangent lies to the right of the parent.
    ampb.X = Math.Max(ampb.X, +0.001);

    // Reapply new constrained tangents.
    ta.TryAssignValue(parent.Location + ampa);
    tb.TryAssignValue(parent.Location + ampb);
  }

  private void ArgumentsChangedHandler(object? sender, ArgumentEventArgs e)
  {
    // Events are suspended because the assignments below would otherwise re-enter this handler
    // recursively.
    Arguments.SuspendEvents = true;
    ConstrainTangentVectors();

    foreach (VectorArgument parent in AllParentHandles)
    {
      if (GripType(parent) is Smooth)
      {
        bool changedTangentZero = e.Arguments.Contains(parent.Index + 1);
        bool changedTangentOne = e.Arguments.Contains(parent.Index + 2);

        // When only one tangent was dragged, that one leads and the other is mirrored through the
        // node, keeping its length equal. When both or neither moved, the two are averaged.
        if (changedTangentZero == changedTangentOne) // Both or neither.
        {
          ConstrainSmoothTangents(parent);
          continue;
        }

        if (changedTangentZero) // Constrain tangent 1 from tangent 0.
        {
          Vector2d tangent = GetTangentVector(parent.Index + 1);
          // Subtracting the incoming offset from the node mirrors the dragged tangent to the
          // opposite side.
          Handle(parent.Index + 2).TryAssignValue(parent.Location - tangent);
          continue;
        }
        
        if (changedTangentOne) // Constrain tangent 0 from tangent 1.
        {
          Vector2d tangent = GetTangentVector(parent.Index + 2);
          Handle(parent.Index + 1).TryAssignValue(parent.Location - tangent);
          continue;
        }
      }
    }

    Arguments.SuspendEvents = false;
  }

  protected override SplineFunction CreateFromArguments()
  {
    // Extract the graphical representation of the spline.
    List<SplineHandle> handles = new();
    // The handle order follows the argument order, not the x order. Sorting, if any, is left to
    // SplineFunction.
    foreach (VectorArgument vector in Arguments.AllVectors)
    {
      // Parent vectors are determined by their index.
      if (vector.Index % 3 == 0)
        handles.Add(HandleFromArgument(vector));
    }

    return new SplineFunction(handles);
  }

  /// <summary>
  /// Reads a <paramref name="grip"/> and reconstructs the corresponding
  /// <see cref="SplineHandle"/> that it represents.
  /// </summary>
  /// <param name="grip">
  /// The graphical representation of the node and its associated tangents.
  /// This must correspond to an index divisible by 3.
  /// </param>
  /// <returns>
  /// A <see cref="SplineHandle"/> instance which captures the information
  /// reflected in the graphical UI.
  /// </returns>
  private SplineHandle HandleFromArgument(VectorArgument grip)
  {
    if (grip.Index % 3 != 0)
      throw new ArgumentException("Only parent grips can be converted to handles.");

    Point2d node = grip.Location;
    var t0 = Arguments[grip.Index + 1] as VectorArgument;
    var t1 = Arguments[grip.Index + 2] as VectorArgument;

    return GripType(grip) switch
    {
      Natural => SplineHandle.CreateNatural(node),
      Planar => SplineHandle.CreatePlanar(node),
      Smooth => SplineHandle.CreateSmooth(node, t1.Location - t0.Location),
      Sharp => SplineHandle.CreateCusp(node, node - t0.Location, t1.Location - node),
      _ => throw new ArgumentException($"Unrecognised handle type: {GripType(grip)}"),
    };
  }
}
