using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Collections;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Expressions;
using Grasshopper2.Types.Constraints.Goals;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Icon;
using Math = System.Math;
using Rhino.Geometry;

namespace Grasshopper2.Types.Constraints
{
  public sealed class Editor : FlexControl
  {
    internal enum EditorMode
    {
      None,

      BeginDrag, Dragging,
      BeginYank, Yanking,

      Point,
      LineStart, LineEnd,
      CircleCentre, CircleRadius,
      ArcStart, ArcEnd, ArcBulge
    }

    private readonly EditorResources _resources = new EditorResources();
    private readonly UndoList<ConstraintSystem> _undo = new UndoList<ConstraintSystem>(new ConstraintSystem());
    private ConstraintSystem _currentSystem;

    private CancellationTokenSource _cancelSource;
    private readonly object _solverLock = new object();
    private EditorMode _mode;
    private MouseRecord _record;
    private OrthoGrid _grid;
    private ControlGraphics _graphics;
    private int _solverIteration = -1;
    private readonly HashSet<Guid> NodeSelection = new HashSet<Guid>();
    private readonly HashSet<Guid> EdgeSelection = new HashSet<Guid>();
    private readonly HashSet<Guid> GoalSelection = new HashSet<Guid>();
    private readonly List<GoalDot> _dots = new List<GoalDot>();
    private readonly List<GoalDim> _dims = new List<GoalDim>();

    public Editor(ConstraintSystem initialSystem = null)
    {
      SnapToGrid = false;
      base.AllowPan = true;
      base.AllowZoom = true;

      this.AutoSolve = true;
      Mode = EditorMode.None;
      Draw += DrawHandler;

      AutoWindowSelect = false;
      WindowSelection += WindowSelectHandler;

      ResizeBehaviour = ContentResizeBehaviour.RetainVisible;
      MouseDown += MouseDownHandler;
      MouseMove += MouseMoveHandler;
      MouseUp += MouseUpHandler;
      MouseDoubleClick += MouseDoubleClickHandler;
      KeyDown += KeyDownHandler;

      this.Width = 600;
      this.Height = 500;

      Projection = Projection.SetOrigin(new PointF(300, 250));
      UnderlyingSystem = initialSystem ?? new ConstraintSystem();
    }

    #region floating buttons

    protected override void CreateFloatingButtons()
    {
#if DEBUG
      CreateDebugButtons();
#endif

      CreateElementButtons();
      CreateGoalButtons();

      _resources.HarvestButtons(FloatingButtons);
    }

    private void CreateElementButtons()
    {
      const FloatingPosition pos = FloatingPosition.TopLeft;
      var color = OpenColor.Blue4;

      this.FloatingButtons.Add(pos, "Point",
        "Add a point to the system. " +
        "Invoke this command with the 'P' key.",
        color, EditorResources.NodeIcon, NodeClickHandler);

      this.FloatingButtons.Add(pos, "Line",
        "Add a line to the system. " +
        "Invoke this command with the 'L' key.",
        color, EditorResources.LineIcon, LineClickHandler);

      this.FloatingButtons.Add(pos, "Circle",
        "Add a circle to the system. " +
        "Invoke this command with the 'C' key.",
        color, EditorResources.CircleIcon, CircleClickHandler);

      this.FloatingButtons.Add(pos, "Arc",
        "Add an arc to the system. " +
        "Invoke this command with the 'A' key.",
        color, EditorResources.ArcIcon, ArcClickHandler);
    }

    private void CreateGoalButtons()
    {
      FloatingPosition pos = FloatingPosition.BottomLeft;
      var color = OpenColor.Pink8;

      this.FloatingButtons.Add(pos, "Horizontal",
        "Add a horizontal constraint to a line.",
        color, EditorResources.HorizontalIcon, HorizontalClickHandler);

      this.FloatingButtons.Add(pos, "Vertical",
        "Add a vertical constraint to a line.",
        color, EditorResources.VerticalIcon, VerticalClickHandler);

      this.FloatingButtons.Add(pos, "Tangent",
        "Add a tangent constraint to two edges..",
        color, EditorResources.TangentIcon, TangentClickHandler);

      this.FloatingButtons.Add(pos, "Parallel",
        "Add a parallel constraint to multiple line " +
        "edges, or a concentric constraint to multiple arcs.",
        color, EditorResources.ParallelIcon, ParallelClickHandler);

      this.FloatingButtons.Add(pos, "Perpendicular",
        "Add a perpendicular constraint to two edges.",
        color, EditorResources.PerpendicularIcon, PerpendicularClickHandler);

      this.FloatingButtons.Add(pos, "Coincident",
        "Add a coincidence constraint between a " +
        "node and an edge.",
        color, EditorResources.CoincidentIcon, CoincidentClickHandler);

      this.FloatingButtons.Add(pos, "Equal Length",
        "Add an equal length constraint to a set of edges.",
        color, EditorResources.EqualLengthIcon, EqualLengthClickHandler);

      pos = FloatingPosition.BottomRight;
      color = OpenColor.Grape8;

      this.FloatingButtons.Add(pos, "Height",
        "Add a height constraint to an edge.",
        color, EditorResources.HeightIcon, HeightClickHandler);

      this.FloatingButtons.Add(pos, "Width",
        "Add a width constraint to an edge.",
        color, EditorResources.WidthIcon, WidthClickHandler);

      this.FloatingButtons.Add(pos, "Location",
        "Add a location constraint to a point.",
        color, EditorResources.LocationIcon, LocationClickHandler);

      this.FloatingButtons.Add(pos, "Radius",
        "Add a radius constraint to a set of edges.",
        color, EditorResources.RadiusIcon, RadiusClickHandler);

      this.FloatingButtons.Add(pos, "Length",
        "Add a length constraint to a set of edges.",
        color, EditorResources.LengthIcon, LengthClickHandler);
    }

    [Conditional("DEBUG")]
    private void CreateDebugButtons()
    {
    }

    #endregion

    #region geometry element

    private Response NodeClickHandler(FloatingButton button, MouseEventArgs me)
    {
      Mode = EditorMode.Point;
      return Response.Handled;
    }

    private Response LineClickHandler(FloatingButton button, MouseEventArgs me)
    {
      Mode = EditorMode.LineStart;
      return Response.Handled;
    }

    private Response CircleClickHandler(FloatingButton button, MouseEventArgs me)
    {
      Mode = EditorMode.CircleCentre;
      Invalidate();
      return Response.Handled;
    }

    private Response ArcClickHandler(FloatingButton button, MouseEventArgs me)
    {
      Mode = EditorMode.ArcStart;
      Invalidate();
      return Response.Handled;
    }

    #endregion

    #region goal element

    private Response HorizontalClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var postcon = system.GoalCount;
      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0)
        {
          if (cm.Type == EdgeType.Line || cm.Type == EdgeType.Arc)
          {
            system = system.Add(
              new HorizontalGoal(cm));
          }
        }
      }

      if (system.GoalCount > postcon)
      {
        UnderlyingSystem = system;
      }

      return Response.Handled;
    }

    private Response VerticalClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var postcon = system.GoalCount;
      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0)
        {
          if (cm.Type == EdgeType.Line || cm.Type == EdgeType.Arc)
          {
            system = system.Add(
              new VerticalGoal(cm));
          }
        }
      }

      if (system.GoalCount > postcon)
      {
        UnderlyingSystem = system;
      }


      return Response.Handled;
    }

    private Response ParallelClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var cms = new List<Edge>();
      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0)
        {
          cms.Add(cm);
        }
      }

      if (cms.Count > 1)
      {
        try
        {
          system = system.Add(
            new ParallelGoal(cms.ToArray()));
          UnderlyingSystem = system;
        }
        catch
        {
        }
      }
      return Response.Handled;
    }

    private Response PerpendicularClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system != null && EdgeSelection.Count == 2)
      {
        var ids = EdgeSelection.ToArrayUnsafe();
        if (system.FindEdge(ids[0], out var cm1) >= 0 &&
            system.FindEdge(ids[1], out var cm2) >= 0 &&
            cm1.Type == EdgeType.Line &&
            cm2.Type == EdgeType.Line)
        {
          system = system.Add(
            new PerpendicularGoal(cm1, cm2));
          UnderlyingSystem = system;
        }
      }

      return Response.Handled;
    }

    private Response TangentClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system != null && EdgeSelection.Count == 2)
      {
        var ids = EdgeSelection.ToArrayUnsafe();
        if (system.FindEdge(ids[0], out var cm1) >= 0 &&
            system.FindEdge(ids[1], out var cm2) >= 0)
        {
          system = system.Add(new TangentGoal(cm1, cm2));
          UnderlyingSystem = system;
        }
      }

      return Response.Handled;
    }

    private Response CoincidentClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      if (EdgeSelection.Count >= 1 && NodeSelection.Count == 1)
      {
        var cms = new List<Edge>(EdgeSelection.Count);
        foreach (var id in EdgeSelection)
        {
          if (system.FindEdge(id, out var cm) >= 0)
          {
            cms.Add(cm);
          }
        }

        if (system.FindNode(NodeSelection.ToArrayUnsafe()[0], out var nd) >= 0)
        {
          system = system.Add(new CoincidentGoal(nd, cms.ToArray()));
        }

        var postsz = system.GoalCount;
        if (presz != postsz)
        {
          UnderlyingSystem = system;
        }
      }

      return Response.Handled;
    }

    private Response EqualLengthClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      var cms = new List<Edge>();
      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0)
        {
          cms.Add(cm);
        }
      }

      if (cms.Count > 1)
      {
        system = system.Add(new EqualLengthGoal(cms.ToArray()));
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    private Response WidthClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0 &&
            cm.Type == EdgeType.Line &&
            system.FindNode(cm.NodeA, out var nodeA) >= 0 &&
            system.FindNode(cm.NodeB, out var nodeB) >= 0)
        {
          var ax = nodeB.Location.X - nodeA.Location.X;
          var wx = Math.Abs(ax);
          var wt = wx.ToString("0.0#");
          system = system.Add(new WidthGoal(cm, decimal.Parse(wt)));
        }
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    private Response HeightClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0 &&
            cm.Type == EdgeType.Line &&
            system.FindNode(cm.NodeA, out var nodeA) >= 0 &&
            system.FindNode(cm.NodeB, out var nodeB) >= 0)
        {
          var ay = nodeB.Location.Y - nodeA.Location.Y;
          var wx = Math.Abs(ay);
          var wt = wx.ToString("0.0#");
          system = system.Add(new HeightGoal(cm, decimal.Parse(wt)));
        }
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    private Response LengthClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0)
        {
          var ax = system.EdgeLength(cm);
          var wx = ax.ToString("0.0#");
          system = system.Add(new LengthGoal(cm, decimal.Parse(wx)));
        }
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    private Response RadiusClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      foreach (var id in EdgeSelection)
      {
        if (system.FindEdge(id, out var cm) >= 0 && cm.Type != EdgeType.Line)
        {
          var ax = system.EdgeRadius(cm);
          var wx = ax.ToString("0.0#");
          system = system.Add(new RadiusGoal(cm, decimal.Parse(wx)));
        }
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    private Response AngleClickHandler(FloatingButton button, MouseEventArgs me)
    {
      return Response.Handled;
    }

    private Response LocationClickHandler(FloatingButton button, MouseEventArgs me)
    {
      var system = CurrentSystem;
      if (system == null)
        return Response.Handled;

      var presz = system.GoalCount;

      foreach (var id in NodeSelection)
      {
        var i = system.FindNode(id, out var node);
        if (i >= 0)
        {
          var expr = Expression.Variable($"P{i + 1}");
          system = system.Add(new LocationGoal(node.Id, Value.CreateExpression(expr)));
        }
      }

      if (system.GoalCount > presz)
      {
        UnderlyingSystem = system;
      }
      return Response.Handled;
    }

    #endregion

    public ConstraintSystem CurrentSystem
    {
      get => _currentSystem;
      private set
      {
        _currentSystem = value;
        Application.Instance?.InvokeAsync(Invalidate);
      }
    }

    public ConstraintSystem UnderlyingSystem
    {
      get => _undo.Current;
      set
      {
        if (value == null) value = new ConstraintSystem();
        if (ReferenceEquals(value, _undo.Current)) return;
        _undo.Current = value;
        CurrentSystem = value;

        _resources.UpdateButtons(Mode, DescribeSelection());
        if (AutoSolve)
          BeginSolve();
      }
    }

    public bool AutoSolve { get; set; }

    public Task<ConstraintSystem> BeginSolve()
    {
      ConstraintSystem cs;
      CancellationTokenSource source;
      lock (_solverLock)
      {
        _cancelSource?.Cancel();
        _cancelSource = null;
        _solverIteration = -1;

        cs = CurrentSystem;
        if (cs == null) return Task.FromResult<ConstraintSystem>(new ConstraintSystem());

        source = new CancellationTokenSource();
        _cancelSource = source;

      }

      return Task.Run(() => SolverProcess(cs, source.Token));
    }

    private ConstraintSystem SolverProcess(ConstraintSystem underlying, CancellationToken token)
    {
      var system = underlying;

      void UpdateCurrentSystem()
      {
        lock (_solverLock)
        {
          if (!token.IsCancellationRequested)
          {
            CurrentSystem = system;
          }
        }
      }

      try
      {
        for (int iteration = 1; iteration < 1000; iteration++)
        {
          token.ThrowIfCancellationRequested();
          _solverIteration = iteration;
          var eval = Resolver.Empty;
          system = system.Iterate(eval, token, out var err);

          UpdateCurrentSystem();

          if (err < 1e-8)
          {
            lock (_solverLock)
            {
              if (!token.IsCancellationRequested)
              {
                _solverIteration = -1;
                _cancelSource = null;
              }
            }

            return system;
          }
        }
      }
      catch (OperationCanceledException)
      {
        return system;
      }
      catch (Exception)
      {
        throw;
      }

      return system;
    }

    private Node AddOrMatch(Point2d point, ref ConstraintSystem system)
    {
      return AddOrMatch(point, NodeType.Free, ref system);
    }

    private Node AddOrMatch(Point2d point, NodeType type, ref ConstraintSystem system)
    {
      var newnd = (Node)null;
      if (system != null && system.NodeAt(point, NodePickRadius, out newnd) >= 0)
      {
        return newnd;
      }

      if (type == NodeType.Fixed) newnd = Node.CreateFixed(point, Guid.Empty);
      else if (type == NodeType.Free) newnd = Node.CreateFree(point, Guid.Empty);

      if (system == null) system = new ConstraintSystem();
      system = system.Add(newnd);
      return newnd;
    }

    private bool AddCurrentPick()
    {
      var system = CurrentSystem;

      var recs = _record;
      if (recs == null) return false;

      switch (Mode)
      {
        case EditorMode.Point:
          if (system == null) system = new ConstraintSystem();
          system = system.Add(Node.CreateFree(recs.Click2d(0), Guid.Empty));
          break;

        case EditorMode.LineEnd:
          var acl = AddOrMatch(recs.Click2d(0), ref system);
          var bcl = AddOrMatch(recs.Click2d(1), ref system);
          system = system.Add(Edge.CreateLine(acl, bcl));
          break;

        case EditorMode.CircleRadius:
          var acc = AddOrMatch(recs.Click2d(0), ref system);
          var bcc = AddOrMatch(recs.Click2d(1), ref system);
          system = system.Add(Edge.CreateCircle(acc, bcc));
          break;

        case EditorMode.ArcBulge:
          var aca = AddOrMatch(recs.Click2d(0), ref system);
          var bca = AddOrMatch(recs.Click2d(1), ref system);
          var csa = Scalar.Create(Curve.ComputeBulgeFlexible(
            recs.Click2d(0), recs.Click2d(1), recs.Click2d(2)), 0);
          system = system.Add(csa);
          system = system.Add(Edge.CreateArc(aca, bca, csa));
          break;

        default:
          return false;
      }

      UnderlyingSystem = system;
      Mode = EditorMode.None;
      return true;
    }

    internal readonly struct SelectionDescription
    {
      public readonly Node[] Nodes;
      public readonly Edge[] Lines;
      public readonly Edge[] Circles;
      public readonly Edge[] Arcs;

      public SelectionDescription(
        ConstraintSystem system,
        HashSet<Guid> nodes,
        HashSet<Guid> edges,
        HashSet<Guid> goals)
      {
        if (system == null)
        {
          Nodes = new Node[0];
          Lines = new Edge[0];
          Circles = new Edge[0];
          Arcs = new Edge[0];
          return;
        }

        var nds = new List<Node>();
        foreach (var id in nodes)
        {
          if (system.FindNode(id, out var nd) >= 0)
          {
            nds.Add(nd);
          }
        }

        Nodes = nds.ToArray();

        var cmt1 = new List<Edge>();
        var cmt2 = new List<Edge>();
        var cmt3 = new List<Edge>();
        foreach (var id in edges)
        {
          if (system.FindEdge(id, out var cm) >= 0)
          {
            switch (cm.Type)
            {
              case EdgeType.Line: cmt1.Add(cm); break;
              case EdgeType.Circle: cmt2.Add(cm); break;
              case EdgeType.Arc: cmt3.Add(cm); break;
              default: break;
            }
          }
        }

        Lines = cmt1.ToArray();
        Circles = cmt2.ToArray();
        Arcs = cmt3.ToArray();
      }

      public int NodeCount => Nodes.Length;

      public int FixedCount
      {
        get
        {
          int cnt = 0;
          foreach (var nd in Nodes)
            if (nd.Type == NodeType.Fixed)
              cnt++;
          return cnt;
        }
      }

      public int EdgeCount => LineCount + CircleCount + ArcCount;

      public int LineCount => Lines.Length;

      public int CircleCount => Circles.Length;

      public int ArcCount => Arcs.Length;

      public int GoalCount => 0;
    }

    private SelectionDescription DescribeSelection()
    {
      return new SelectionDescription(CurrentSystem, NodeSelection, EdgeSelection, GoalSelection);
    }

    private void DeselectAll()
    {
      NodeSelection.Clear();
      EdgeSelection.Clear();
      GoalSelection.Clear();
    }

    private bool YankBegin(PointF point)
    {
      if (!CanYank)
        return false;

      var sz = new Pick(this, point, false, false, false, true);
      if (sz.Dim == null) return false;

      if (sz.Dim.IsOnLabel(point, out var howmuch))
      {
        var gd = sz.Dim;
        if (gd != null)
        {
          Mode = EditorMode.BeginYank;
          _record = new MouseRecord(this);
          _record.AddClick(point);
          _record.AddYanker(gd.Goal, howmuch);
          return true;
        }
      }

      return false;
    }

    private bool PickSelect(PointF point)
    {
      var md = KeyboardExtensionMethods.ImpliedSelectionMode();

      var pick = new Pick(this, point);

      switch (md)
      {
        case SelectionMode.Promote:
          switch (pick.State)
          {
            case 0:
              DeselectAll();
              RefreshButtons();
              BeginWindowSelect();
              return true;
            case 1:
              if (!NodeSelection.Contains(pick.Node.Id))
              {
                DeselectAll();
                NodeSelection.Add(pick.Node.Id);
                RefreshButtons();
              }
              Mode = EditorMode.BeginDrag;

              return true;
            case 2:
              if (!EdgeSelection.Contains(pick.Edge.Id))
              {
                DeselectAll();
                EdgeSelection.Add(pick.Edge.Id);
                RefreshButtons();
              }
              Mode = EditorMode.BeginDrag;
              return true;
            case 3:
              if (!GoalSelection.Contains(pick.Dot.Goal.Id))
              {
                DeselectAll();
                GoalSelection.Add(pick.Dot.Goal.Id);
                RefreshButtons();
              }
              return true;
            case 4:
              if (!GoalSelection.Contains(pick.Dim.Goal.Id))
              {
                DeselectAll();
                GoalSelection.Add(pick.Dim.Goal.Id);
                RefreshButtons();
              }
              return true;
          }
          break;

        case SelectionMode.Include:
          switch (pick.State)
          {
            case 0:
              return true; // no behaviour for pure inclusion
            case 1:
              NodeSelection.Add(pick.Node.Id); RefreshButtons(); return true;
            case 2:
              EdgeSelection.Add(pick.Edge.Id); RefreshButtons(); return true;
            case 3:
              GoalSelection.Add(pick.Dot.Goal.Id); return true;
            case 4:
              GoalSelection.Add(pick.Dim.Goal.Id); return true;
          }
          break;

        case SelectionMode.Exclude:
          switch (pick.State)
          {
            case 0: return true; // no behaviour for pure exclusion
            case 1:
              NodeSelection.Remove(pick.Node.Id); RefreshButtons(); return true;
            case 2:
              EdgeSelection.Remove(pick.Edge.Id); RefreshButtons(); return true;
            case 3:
              GoalSelection.Remove(pick.Dot.Goal.Id); return true;
            case 4:
              GoalSelection.Remove(pick.Dim.Goal.Id); return true;
          }
          break;

        case SelectionMode.Inverse:
          switch (pick.State)
          {
            case 0: return true; // no behaviour for pure inversion
            case 1:
              NodeSelection.Toggle(pick.Node.Id); RefreshButtons(); return true;
            case 2:
              EdgeSelection.Toggle(pick.Edge.Id); RefreshButtons(); return true;
            case 3:
              GoalSelection.Toggle(pick.Dot.Goal.Id); return true;
            case 4:
              GoalSelection.Toggle(pick.Dim.Goal.Id); return true;
          }
          break;
      }

      return true;
    }

    private static bool OnMac => Rhino.Runtime.HostUtils.RunningOnOSX;

    private static bool CanYank
    {
      get
      {
        if (OnMac) return KeyboardExtensionMethods.IsShift(Keyboard.Modifiers);
        return KeyboardExtensionMethods.IsControl(Keyboard.Modifiers);
      }
    }

    private EditorMode Mode
    {
      get
      {
        return _mode;
      }
      set
      {
        _mode = value;
        switch (value)
        {
          case EditorMode.None:
            Cursor = Cursors.Default;
            _record = null;
            break;

          case EditorMode.Point:
          case EditorMode.LineStart:
          case EditorMode.CircleCentre:
          case EditorMode.ArcStart:
            _record = new MouseRecord(this);
            Cursor = Cursors.Crosshair;
            break;

          case EditorMode.BeginDrag:
            _record = new MouseRecord(this);
            _record.AddClick(PointFromScreen(Mouse.Position));
            Cursor = Cursors.Crosshair;
            break; // brief state, handled directly by mousemove

          case EditorMode.Dragging:
          case EditorMode.BeginYank:
          case EditorMode.Yanking:
          case EditorMode.LineEnd:
          case EditorMode.CircleRadius:
          case EditorMode.ArcEnd:
          case EditorMode.ArcBulge:
            Cursor = Cursors.Crosshair;
            break;

          default:
            Cursor = Cursors.Move;
            break;
        }

        _resources.UpdateButtons(Mode, DescribeSelection());
        Invalidate();
      }
    }

    private void KeyDownHandler(object sender, KeyEventArgs e)
    {
      if (e.Modifiers.HasCommand())
      {
        MouseDownCtrlKeyDownHandler(e);
        return;
      }

      if (e.Key == Keys.P)
      {
        NodeClickHandler(null, null);
      }
      else if (e.Key == Keys.L)
      {
        LineClickHandler(null, null);
      }
      else if (e.Key == Keys.C)
      {
        CircleClickHandler(null, null);
      }
      else if (e.Key == Keys.A)
      {
        ArcClickHandler(null, null);
      }
      else if (e.Key == Keys.H)
      {
        HorizontalClickHandler(null, null);
      }
      else if (e.Key == Keys.V)
      {
        VerticalClickHandler(null, null);
      }
      else if (e.Key == Keys.Q)
      {
        EqualLengthClickHandler(null, null);
      }
      else if (e.Key == Keys.Escape)
      {
        Invalidate();
        if (Mode == EditorMode.Dragging)
        {
          CurrentSystem = UnderlyingSystem;
          if (AutoSolve)
            BeginSolve();

          Mode = EditorMode.None;
        }
        else if (Mode != EditorMode.None)
        {
          Mode = EditorMode.None;
        }
        else
        {
          NodeSelection.Clear();
          EdgeSelection.Clear();
          GoalSelection.Clear();
          Invalidate();
        }
        e.Handled = true;
      }
      else if (e.Key == Keys.Delete || e.Key == Keys.Backspace)
      {
        var system = CurrentSystem;
        if (system != null)
        {
          var ids = new List<Guid>();
          ids.AddRange(NodeSelection);
          ids.AddRange(EdgeSelection);
          ids.AddRange(GoalSelection);

          NodeSelection.Clear();
          EdgeSelection.Clear();
          GoalSelection.Clear();

          if (ids.Count > 0)
          {
            var remed = system.Remove(ids.ToArray());
            if (!ReferenceEquals(remed, system))
            {
              UnderlyingSystem = remed;
            }
          }
        }

        Invalidate();
        e.Handled = true;
      }
      else
      {
        return;
      }
      e.Handled = true;
    }

    private void MouseDownCtrlKeyDownHandler(KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Keys.Y:
          if (_undo.CanRedo)
          {
            _undo.PerformRedo();
            _resources.UpdateButtons(Mode, DescribeSelection());
            CurrentSystem = UnderlyingSystem;
            if (AutoSolve)
              BeginSolve();
            Invalidate();
          }
          e.Handled = true;
          break;

        case Keys.Z:
          if (_undo.CanUndo)
          {
            _undo.PerformUndo();
            _resources.UpdateButtons(Mode, DescribeSelection());
            CurrentSystem = UnderlyingSystem;
            if (AutoSolve)
              BeginSolve();
            Invalidate();
          }
          e.Handled = true;
          break;

        case Keys.A:
          var sys = CurrentSystem;
          if (sys != null)
          {
            for (int i = 0; i < sys.NodeCount; i++)
              NodeSelection.Add(sys.NodeAt(i).Id);
            for (int i = 0; i < sys.EdgeCount; i++)
              EdgeSelection.Add(sys.EdgeAt(i).Id);
            for (int i = 0; i < sys.GoalCount; i++)
              GoalSelection.Add(sys.GoalAt(i).Id);
            _resources.UpdateButtons(Mode, DescribeSelection());
            Invalidate();
          }
          e.Handled = true;
          break;

        case Keys.D:
          if (CurrentSystem != null)
          {
            NodeSelection.Clear();
            EdgeSelection.Clear();
            GoalSelection.Clear();
            _resources.UpdateButtons(Mode, DescribeSelection());
            Invalidate();
          }
          e.Handled = true;
          break;
      }
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      var btns = e.Buttons;
      if (btns != MouseButtons.Primary) return;
      MouseDownHandlerPrimary(e);
    }

    private void MouseDownHandlerPrimary(MouseEventArgs e)
    {
      switch (Mode)
      {
        case EditorMode.None:
          if (!YankBegin(e.Location))
          {
            if (!PickSelect(e.Location))
            {
              DeselectAll();
              _resources.UpdateButtons(Mode, DescribeSelection());

              BeginWindowSelect();
            }
          }
          break;

        case EditorMode.Point:
          _record?.AddClick(e.Location);
          AddCurrentPick();
          break;

        case EditorMode.LineStart:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            Mode = EditorMode.LineEnd;
            break;
          }

        case EditorMode.LineEnd:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            AddCurrentPick();
            break;
          }

        case EditorMode.CircleCentre:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            Mode = EditorMode.CircleRadius;
            break;
          }

        case EditorMode.CircleRadius:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            AddCurrentPick();
            break;
          }

        case EditorMode.ArcStart:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            Mode = EditorMode.ArcEnd;
            break;
          }

        case EditorMode.ArcEnd:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            Mode = EditorMode.ArcBulge;
            break;
          }

        case EditorMode.ArcBulge:
          {
            _record?.AddClick(PullAndSnap(e.Location));
            AddCurrentPick();
            break;
          }
      }

      Invalidate();
    }


    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      if (_record != null) _record.Move = e.Location;
      if (Mode == EditorMode.None) return;

      if (Mode == EditorMode.BeginDrag)
      {
        var cs = CurrentSystem;
        void Add(Guid id)
        {
          if (id != Guid.Empty && cs.FindNode(id, out var nd) >= 0)
          {
            _record.AddDragNode(nd);
          }
        }

        if (cs == null)
        {
          Mode = EditorMode.None;
          return;
        }

        Mode = EditorMode.Dragging;
        foreach (var id in NodeSelection)
        {
          Add(id);
        }
        foreach (var id in EdgeSelection)
        {
          if (cs.FindEdge(id, out var cm) >= 0)
          {
            Add(cm.NodeA);
            Add(cm.NodeB);
          }
        }
      }

      if (Mode == EditorMode.Dragging)
      {
        DragHandler(e);
        return;
      }
      else if (Mode == EditorMode.BeginYank)
      {
        if (CurrentSystem == null)
        {
          Mode = EditorMode.None;
          return;
        }

        Mode = EditorMode.Yanking;
      }

      if (Mode == EditorMode.Yanking)
      {
        YankHandler(e);
        return;
      }

      if (Mode >= EditorMode.LineStart && Mode <= EditorMode.ArcBulge)
      {
        if (_record != null)
          _record.Move = Push(PullAndSnap(e.Location));
      }
      Invalidate();
      return;
    }

    private void DragHandler(MouseEventArgs e)
    {
      var radar = _record;
      if (radar == null) return;

      if (radar.DragNodeCount > 0)
      {
        var from = Pull(e.Location);
        var by = from - radar.Click2d(0);

        var system = CurrentSystem;

        var nodes = new List<Node>();
        for (int i = 0; i < radar.DragNodeCount; i++)
        {
          var nd0 = radar.DragNode(i);
          var nd1 = Node.CreateFixed(nd0.Location + by, nd0.Id);
          nodes.Add(nd1);
        }

        system = system.ReplaceNodes(nodes);
        CurrentSystem = system;
        if (AutoSolve)
          BeginSolve();
      }

      Invalidate();
    }

    private void DragEndHandler(MouseEventArgs e)
    {
      var radar = _record;
      if (radar == null) return;

      var system = CurrentSystem;

      var nodes = new List<Node>();
      for (int i = 0; i < radar.DragNodeCount; i++)
      {
        var cand0 = radar.DragNode(i);
        if (system.FindNode(cand0.Id, out var cand1) >= 0)
        {
          var nd1 = cand0.WithLocation(cand1.Location, double.NaN);
          nodes.Add(nd1);
        }
      }

      system = system.ReplaceNodes(nodes);
      UnderlyingSystem = system;

      Invalidate();
    }

    private void YankHandler(MouseEventArgs e)
    {
      var record = _record;
      if (record == null) return;

      if (record.YankGoal != null)
      {
        var haus = e.Location.X - Push(record.Click2d(0)).X;
        var pooy = record.YankIncrement * (int)(haus / 5);
        var valu = record.YankAnchor + pooy;

        var cns = CurrentSystem;
        var fus = cns.ReplaceGoalValue(record.YankGoal.Id, valu);
        if (ReferenceEquals(cns, fus)) return;

        CurrentSystem = fus;

        if (AutoSolve)
          BeginSolve();
      }

      Invalidate();
    }

    private void YankEndHandler(MouseEventArgs e)
    {
      if (_record == null) return;

      var cns = CurrentSystem;
      UnderlyingSystem = cns;

      Invalidate();
    }

    private void MouseUpHandler(object sender, MouseEventArgs e)
    {
      switch (_mode)
      {
        case EditorMode.BeginDrag:
        case EditorMode.BeginYank:
          Mode = EditorMode.None;
          return;

        case EditorMode.Dragging:
          DragEndHandler(e);
          Mode = EditorMode.None;
          return;

        case EditorMode.Yanking:
          YankEndHandler(e);
          Mode = EditorMode.None;
          return;
      }
    }

    private void MouseDoubleClickHandler(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        var system = CurrentSystem;
        var postn = Pull(e.Location);

        if (HandleDimDoubleClick(system, postn)) return;
        if (HandleNodeDoubleClick(system, postn)) return;
        if (HandleEdgeDoubleClick(system, postn)) return;

        return;
      }
    }

    private bool HandleDimDoubleClick(ConstraintSystem system, Point2d point)
    {
      var screen = Push(point);
      for (int i = _dims.Count - 1; i >= 0; i--)
      {
        if (_dims[i].IsOnLabel(screen))
        {
          if (_dims[i].EditValue(out var v))
          {
            UnderlyingSystem = CurrentSystem.ReplaceGoalValue(_dims[i].Goal.Id, v);
            return true;
          }
        }
      }
      return false;
    }

    private bool HandleNodeDoubleClick(ConstraintSystem system, Point2d point)
    {
      var at = system.NodeAt(point, NodePickRadius, out var nd);
      if (at >= 0)
      {
        system = system.ToggleNodeFixing(at);
        UnderlyingSystem = system;
        return true;
      }
      return false;
    }

    private bool HandleEdgeDoubleClick(ConstraintSystem system, Point2d point)
    {
      var at = system.EdgeAt(point, EdgePickRadius, out var cm);
      if (at >= 0)
      {
        system = system.ToggleEdgeConstruction(at);
        UnderlyingSystem = system;
        return true;
      }
      return false;
    }

    private void WindowSelectHandler(object sender, WindowSelectionEventArgs e)
    {
      _resources.UpdateButtons(Mode, DescribeSelection());
    }

    private PointF Push(Point2d point)
    {
      _grid.GridToControl(point.X, point.Y, out var x, out var y);
      return new PointF((float)x, (float)y);
    }

    private Point2d Pull(PointF point)
    {
      _grid.ControlToGrid(point.X, point.Y, out var x, out var y);
      return new Point2d(x, y);
    }

    private Point2d PullAndSnap(PointF point)
    {
      var z = Pull(point);
      var s = CurrentSystem;
      if (s != null)
      {
        if (s.NodeAt(z, NodePickRadius, out var node) >= 0)
        {
          z = node.Location;
        }
        else if (SnapToGrid && _grid.ResolveSnapping(out var x, out var y))
        {
          z.X = Maths.Multiple(z.X, x);
          z.Y = Maths.Multiple(z.Y, y);
        }
      }

      return z;
    }

    private bool SnapToGrid { get; set; }

    private double PixelSize => 0.02 * Projection.ZoomInverse;
    private float NodeSizeUI => 5f;
    private float EdgeSizeUI => 3f;
    private double NodeSize => PixelSize * NodeSizeUI;
    private double NodePickRadius => PixelSize * 5;
    private double EdgeSize => PixelSize * EdgeSizeUI;
    private double EdgePickRadius => PixelSize * 4;


    private sealed class Pick
    {
      public Pick(Editor editor, PointF point,
        bool includeNodes = true, bool includeEdges = true,
        bool includeDots = true, bool includeDims = true)
      {
        PointUI = point;
        Point = editor.Pull(point);

        var system = editor.CurrentSystem;
        if (system != null)
        {
          if (includeDots)
            Dot = ResolveDot(editor, point);

          if (Dot == null)
          {
            if (includeNodes)
              Node = ResolveNode(editor, system, Point);

            if (Node == null)
            {
              if (includeEdges)
                Edge = ResolveEdge(editor, system, Point);

              if (Edge == null)
              {
                if (includeDims)
                  Dim = ResolveDim(editor, PointUI);
              }
            }
          }
        }
      }

      private static GoalDot ResolveDot(Editor editor, PointF point)
      {
        foreach (var dot in editor._dots)
        {
          if (dot.Disc.Contains(point))
            return dot;
        }
        return null;
      }

      private static Node ResolveNode(Editor editor, ConstraintSystem system, Point2d point)
      {
        var at = system.NodeAt(point, editor.NodePickRadius, out var nd);
        if (at >= 0)
          return nd;

        return null;
      }

      private static Edge ResolveEdge(Editor editor, ConstraintSystem system, Point2d point)
      {
        var at = system.EdgeAt(point, editor.EdgePickRadius, out var cm);
        if (at >= 0)
          return cm;

        return null;
      }

      private static GoalDim ResolveDim(Editor editor, PointF point)
      {
        foreach (var dim in editor._dims)
        {
          if (dim.Pick(point))
            return dim;
        }
        return null;
      }

      public PointF PointUI { get; }

      public Point2d Point { get; }
      public Node Node { get; }
      public Edge Edge { get; }
      public GoalDot Dot { get; }

      public GoalDim Dim { get; }

      public int State
      {
        get
        {
          if (Node != null) return 1;
          if (Edge != null) return 2;
          if (Dot != null) return 3;
          if (Dim != null) return 4;
          return 0;
        }
      }
    }

    private sealed class MouseRecord
    {
      private readonly Editor _editor;
      private PointF _move;
      private readonly List<Point2d> _clicks = new List<Point2d>();
      private readonly List<Node> _dragNodes = new List<Node>();


      public MouseRecord(Editor editor)
      {
        _editor = editor ?? throw new ArgumentNullException(nameof(editor));
        Current = editor.CurrentSystem;
        Underlying = editor.UnderlyingSystem;
      }

      public ConstraintSystem Underlying { get; }
      public ConstraintSystem Current { get; }
      public PointF Move
      {
        get
        {
          return _move;
        }
        set
        {
          _move = value;
          Move2d = _editor.Pull(value);
        }
      }

      public Point2d Move2d { get; private set; }

      public Point2d Click2d(int index)
      {
        return _clicks[index];
      }

      public int Clicks => _clicks.Count;


      public void AddClick(PointF point)
      {
        AddClick(_editor.Pull(point));
      }

      public void AddClick(Point2d point)
      {
        _clicks.Add(point);
      }

      public GoalDim DragGoal { get; set; }

      public void AddDragNode(Node node)
      {
        if (node.Id == Node.OriginId) return;

        foreach (var nd in _dragNodes)
        {
          if (nd.Id == node.Id) return;
        }
        _dragNodes.Add(node);
      }

      public int DragNodeCount => _dragNodes.Count;
      public Node DragNode(int index) => _dragNodes[index];
      public IEnumerable<Node> DragNodes => _dragNodes;

      public IEnumerable<Guid> DragNodeIds
      {
        get
        {
          for (int i = 0; i < _dragNodes.Count; i++)
          {
            yield return _dragNodes[i].Id;
          }
        }
      }

      public GoalWithValue YankGoal { get; private set; }
      public decimal YankAnchor { get; private set; }
      public decimal YankIncrement { get; private set; }

      public void AddYanker(GoalWithValue goal, decimal increment)
      {
        YankGoal = goal ?? throw new ArgumentNullException(nameof(goal));
        YankAnchor = goal.Value.Number;
        YankIncrement = increment;

        if (goal.Value.Type != ValueKind.Number)
          throw new ArgumentException("Only goals with numeric values may be scrubbed.");
        if (increment == 0M)
          throw new ArgumentException("Zero increment is not allowed.");
      }
    }

    private IEnumerable<CircleF> EdgeIconPositions(ConstraintSystem system, Edge edge)
    {
      var curve = system.EdgeCurve(edge);
      if (curve.Type == EdgeType.None) yield break;

      // get endpoints
      system.FindNode(edge.NodeA, out var nd0);
      system.FindNode(edge.NodeB, out var nd1);
      var nds = new NodeScreen
      {
        nA = Push(nd0.Location),
        nB = Push(nd1.Location)
      };

      var rx = (float)PixelSize * 7.0f;

      if (curve.Type == EdgeType.Line)
      {
        var line = curve.ToLine();
        var dist = line.UnitTangent * (2.0 * rx);

        var pt3d = line.PointAt(0.5);
        var ct0 = Push(pt3d.To2d());
        if (ClearOfNodes(ct0, ref nds))
        {
          yield return DotDisc(ct0);
        }

        for (int i = 1; i < 100; i++)
        {
          var ct1 = Push((pt3d + i * dist).To2d());
          if (ClearOfNodes(ct1, ref nds))
          {
            yield return DotDisc(ct1);
          }
          else break;

          var ct2 = Push((pt3d - i * dist).To2d());
          if (ClearOfNodes(ct2, ref nds))
          {
            yield return DotDisc(ct2);
          }
          else break;
        }
      }
      else if (curve.Type == EdgeType.Circle)
      {
        var cm = curve.ToCircle();
        var df = cm.Circumference / (2.0 * rx);
        df = 2.0 * Math.PI / df;

        var pt3d = cm.PointAt(Math.PI);
        var ct0 = Push(pt3d.To2d());
        if (ClearOfNodes(ct0, ref nds))
        {
          yield return DotDisc(ct0);
        }

        for (int i = 1; i < 100; i++)
        {
          var ct1 = Push(cm.PointAt(Math.PI + i * df).To2d());
          if (ClearOfNodes(ct1, ref nds))
          {
            yield return DotDisc(ct1);
          }
          else break;

          var ct2 = Push(cm.PointAt(Math.PI - i * df).To2d());
          if (ClearOfNodes(ct2, ref nds))
          {
            yield return DotDisc(ct2);
          }
          else break;
        }
      }
      else if (curve.Type == EdgeType.Arc)
      {
        var cm = curve.ToArc();
        var df = cm.Circumference / (2.0 * rx);
        df = 2.0 * Math.PI / df;

        var pt3d = cm.PointAt(cm.AngleDomain.Mid);
        var ct0 = Push(pt3d.To2d());
        if (ClearOfNodes(ct0, ref nds))
        {
          yield return DotDisc(ct0);
        }

        for (int i = 1; i < 100; i++)
        {
          var ct1 = Push(cm.PointAt(cm.AngleDomain.Mid + i * df).To2d());
          if (ClearOfNodes(ct1, ref nds))
          {
            yield return DotDisc(ct1);
          }
          else break;

          var ct2 = Push(cm.PointAt(cm.AngleDomain.Mid - i * df).To2d());
          if (ClearOfNodes(ct2, ref nds))
          {
            yield return DotDisc(ct2);
          }
          else break;
        }
      }
    }

    private void LayoutGoals(ConstraintSystem system)
    {
      _dots.Clear();
      _dims.Clear();

      foreach (var goal in system.Goals)
      {
        if (goal is TangentGoal ||
            goal is ParallelGoal ||
            goal is VerticalGoal ||
            goal is HorizontalGoal ||
            goal is EqualLengthGoal ||
            goal is PerpendicularGoal)
        {
          for (int i = 0; i < goal.EdgeCount; i++)
          {
            _dots.Add(new GoalDot(goal, goal.Edge(i)));
          }
        }
        else if (goal is WidthGoal ||
                goal is HeightGoal ||
                goal is LengthGoal ||
                goal is RadiusGoal)
        {
          for (int i = 0; i < goal.EdgeCount; i++)
          {
            _dims.Add(new GoalDim((GoalWithValue)goal));
          }
        }
        else if (goal is LocationGoal)
        {
          _dims.Add(new GoalDim((GoalWithValue)goal));
        }
        else
        {
          continue;
        }
      }

      // Add layout later, sorted by edge to keep lisibility always maximal
      var ls = new List<GoalDot>();
      foreach (var cm in system.Edges)
      {
        foreach (var dot in _dots)
        {
          if (dot.Edge.Id == cm.Id)
          {
            ls.Add(dot);
          }
        }

        if (ls.Count == 0) continue;

        LayoutGoalDots(system, cm, ls);
        ls.Clear();
      }
    }

    private void LayoutGoalDots(ConstraintSystem system, Edge edge,
      List<GoalDot> icons)
    {
      if (icons.Count == 0) return;

      int i = 0;
      foreach (var pos in EdgeIconPositions(system, edge))
      {
        if (!OverlapsDot(pos))
        {
          icons[i++].Disc = pos;
          if (i >= icons.Count) break;
        }
      }
    }

    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      _graphics = e.Graphics;

      DrawGrid(e.Graphics);
      DrawSystem(e.Graphics);
      DrawStatistics(e.Graphics);
      DrawUI(e.Graphics);

      _graphics = null;
    }

    private void DrawGrid(ControlGraphics cg)
    {
      var bounds = cg.AssociatedControl.InnerBounds;
      if (bounds.IsEmpty)
        return;

      _grid = OrthoGrid.DefaultTight;
      _grid.Setup(bounds, Projection.Origin,
        new SizeF(Projection.Zoom * 50, Projection.Zoom * 50));
      _grid.Draw(cg.ControlContext, GridElements.All);
    }

    private void DrawSystem(ControlGraphics cg)
    {
      var system = CurrentSystem;
      if (system == null)
        return;

      DrawEdges(system, cg.Control);
      DrawNodes(system, cg.Control);
      DrawGoals(system, cg.Control);
    }

    private void DrawEdges(ConstraintSystem system, Graphics graphics)
    {
      foreach (var cm in system.Edges)
      {
        if (!EdgeSelection.Contains(cm.Id))
        {
          var crv = system.EdgeCurve(cm);
          if (crv.Type != EdgeType.None)
          {
            DrawEdge(crv,
              selected: false,
              tentative: false,
              construction: cm.Construction);
          }
        }
      }

      foreach (var cm in system.Edges)
      {
        if (EdgeSelection.Contains(cm.Id))
        {
          var crv = system.EdgeCurve(cm);
          if (crv.Type != EdgeType.None)
          {
            DrawEdge(crv,
              selected: true,
              tentative: false,
              construction: cm.Construction);
          }
        }
      }
    }

    private Pen EdgePen(bool selected, bool tentative, bool construction)
    {
      var color = OpenColor.Gray7;
      if (selected) color = OpenColor.Yellow7;
      else if (tentative) color = OpenColor.Blue7;

      var pen = new Pen(color, EdgeSizeUI);
      if (construction)
      {
        pen.Thickness -= 1.5f;
        pen.SetDash(2, 3);
      }
      return pen;
    }

    private void DrawEdge(Curve curve, bool selected, bool tentative, bool construction)
    {
      if (curve.Type == EdgeType.Line)
      {
        var ln3 = curve.ToLine();
        var ipt0 = Push(ln3.From.To2d());
        var ipt1 = Push(ln3.To.To2d());
        DrawEdge(
          new LineF(ipt0, ipt1),
          selected: selected,
          tentative: tentative,
          construction: construction);
      }
      else if (curve.Type == EdgeType.Circle)
      {
        var crcl = curve.ToCircle();
        var ctr = Push(crcl.Center.To2d());
        var rad = Push(crcl.PointAt(0.0).To2d()).Distance(ctr);
        DrawEdge(
          new CircleF(ctr, rad),
          selected: selected,
          tentative: tentative,
          construction: construction);
      }
      else if (curve.Type == EdgeType.Arc)
      {
        var arc1 = curve.ToArc();
        var st0 = Push(arc1.StartPoint.To2d());
        var mi0 = Push(arc1.MidPoint.To2d());
        var en0 = Push(arc1.EndPoint.To2d());
        var arc2 = ArcF.CreateThreePoint(st0, mi0, en0);
        DrawEdge(
          arc2,
          selected: selected,
          tentative: tentative,
          construction: construction);
      }
    }

    private void DrawEdge(LineF line, bool selected, bool tentative, bool construction)
    {
      if (line.Length < 1)
        return;

      var graphics = _graphics?.Control;
      if (graphics is null)
        return;

      using var pen = EdgePen(selected, tentative, construction);
      graphics.DrawLine(pen, line);
    }

    private void DrawEdge(CircleF circle, bool selected, bool tentative, bool construction)
    {
      if (circle.Radius < 1)
        return;

      var graphics = _graphics?.Control;
      if (graphics is null)
        return;

      using var pen = EdgePen(selected, tentative, construction);
      graphics.DrawCircle(pen, circle);
    }

    private void DrawEdge(ArcF arc, bool selected, bool tentative, bool construction)
    {
      if (arc.Radius < 1)
        return;

      if (arc.Length < 1)
        return;

      var graphics = _graphics?.Control;
      if (graphics is null)
        return;

      using var pen = EdgePen(selected, tentative, construction);
      graphics.DrawArc(pen, arc);
    }

    private void DrawNode(Point2d location, NodeType type, bool selected, bool tentative)
    {
      if (!location.IsValid) return;
      var point = Push(location);
      if (!InnerBounds.Contains(point)) return;

      var graphics = _graphics?.Control;
      if (graphics is null) return;

      var fill = OpenColor.Gray0;
      var edge = OpenColor.Gray7;

      if (selected)
      {
        fill = OpenColor.Yellow3;
        edge = OpenColor.Yellow7;
      }
      else if (tentative)
      {
        fill = OpenColor.Blue2;
        edge = OpenColor.Blue7;
      }

      switch (type)
      {
        case NodeType.Origin:
          using (var edgepen = new Pen(edge, 6))
          {
            using (var fillpen = new Pen(fill, 2))
            {
              graphics.DrawLine(edgepen, point.Move(-4, 0), point.Move(+4, 0));
              graphics.DrawLine(edgepen, point.Move(0, -4), point.Move(0, +4));
              graphics.DrawLine(fillpen, point.Move(-4, 0), point.Move(+4, 0));
              graphics.DrawLine(fillpen, point.Move(0, -4), point.Move(0, +4));
            }
          }
          break;

        case NodeType.Free:
          var crc = new CircleF(point, NodeSizeUI);

          graphics.FillCircle(fill, crc);
          using (var edgepen = new Pen(edge, 2))
          {
            graphics.DrawCircle(edgepen, crc);
          }
          break;

        case NodeType.Fixed:
          graphics.FillDiamond(edge, point, NodeSizeUI + 3);
          graphics.FillDiamond(fill, point, NodeSizeUI);
          break;
      }
    }

    private void DrawNodeError(Point2d location, double error)
    {
      if (!location.IsValid) return;
      if (error < 1E-4) return;

      var graphics = _graphics?.Control;
      if (graphics is null) return;

      var point = Push(location);
      if (!InnerBounds.Contains(point)) return;

      var perr = Push(location + new Vector2d(error, 0));
      var rerr = Math.Max(perr.Distance(point), NodeSizeUI + 1);

      double hz = System.DateTime.UtcNow.Millisecond * 0.001 * 2.0 * Math.PI;
      hz = 0.4 * Math.Sin(hz) + 0.5;

      var fill = OpenColor.Red8.WithA((float)hz);

      using (var crcl = new GraphicsPath())
      {
        crcl.AddCircle(new CircleF(point, rerr));

        graphics.FillMotif(crcl, MotifFlavour.Dots,
          MotifStrength.Weak, fill);

        using (var edgepen = new Pen(fill, 2))
        {
          graphics.DrawPath(edgepen, crcl);
        }
      }

      _graphics.AssociatedControl.ScheduleRedraw();
    }

    private static bool ClearOfNodes(PointF p, ref NodeScreen a)
    {
      return p.Distance(a.nA) > 14
          && p.Distance(a.nB) > 14;
    }

    internal static CircleF DotDisc(PointF p)
    {
      return new CircleF(p, 7);
    }

    private bool OverlapsDot(CircleF circle)
    {
      for (int i = 0; i < _dots.Count; i++)
      {
        if (_dots[i].Intersects(circle))
        {
          return true;
        }
      }

      return false;
    }

    struct NodeScreen
    {
      public PointF nA;
      public PointF nB;
    };


    private void DrawNodes(ConstraintSystem system, Graphics graphics)
    {
      for (int i = 0; i < system.NodeCount; i++)
      {
        var node = system.NodeAt(i);
        if (node.Type == NodeType.Free && node.Error > 0)
        {
          DrawNodeError(node.Location, node.Error);
        }
      }

      for (int i = 0; i < system.NodeCount; i++)
      {
        var node = system.NodeAt(i);
        if (!NodeSelection.Contains(node.Id))
          DrawNode(node.Location, node.Type, false, false);
      }

      for (int i = 0; i < system.NodeCount; i++)
      {
        var node = system.NodeAt(i);
        if (NodeSelection.Contains(node.Id))
          DrawNode(node.Location, node.Type, true, false);
      }
    }

    private void DrawGoals(ConstraintSystem system, Graphics graphics)
    {
      LayoutGoals(system);

      var dimsUnselected = new List<GoalDim>(_dims.Count);
      var dimsSelected = new List<GoalDim>(_dims.Count);
      var dotsUnselected = new List<GoalDot>(_dots.Count);
      var dotsSelected = new List<GoalDot>(_dots.Count);

      foreach (var dim in _dims)
      {
        if (GoalSelection.Contains(dim.Goal.Id))
          dimsSelected.Add(dim);
        else dimsUnselected.Add(dim);
      }

      foreach (var dot in _dots)
      {
        if (GoalSelection.Contains(dot.Goal.Id))
          dotsSelected.Add(dot);
        else dotsUnselected.Add(dot);
      }

      for (int i = 0; i < dotsSelected.Count - 1; i++)
      {
        for (int j = i + 1; j < dotsSelected.Count; j++)
        {
          if (dotsSelected[i].Goal.Id == dotsSelected[j].Goal.Id)
          {
            dotsSelected[i].DrawConnection(graphics, OpenColor.Yellow6, dotsSelected[j]);
          }
        }
      }

      foreach (var dim in dimsUnselected)
      {
        dim.Update(system, 25, Push);
        dim.Draw(graphics, OpenColor.Cyan7);
      }

      foreach (var dim in dimsSelected)
      {
        dim.Update(system, 25, Push);
        dim.Draw(graphics, OpenColor.YellowX);
      }

      foreach (var dot in dotsUnselected)
      {
        var color = EdgeSelection.Contains(dot.Edge.Id) ?
                    OpenColor.Yellow9 :
                    OpenColor.Cyan7;

        graphics.FillCircle(color, dot.Disc);

        var ctx = new IconContext(Context.CreateFromGraphics(graphics, color), dot.Disc.Bounds, color);
        dot.Goal.Icon.Draw(ctx);
      }

      foreach (var dot in dotsSelected)
      {
        var color = OpenColor.Yellow9;

        graphics.FillCircle(color, dot.Disc);

        var ctx = new IconContext(Context.CreateFromGraphics(graphics, color), dot.Disc.Bounds, color);
        dot.Goal.Icon.Draw(ctx);
      }
    }

    private void DrawUI(ControlGraphics cg)
    {
      DrawPicks(cg.Control);
      DrawLabel(cg.Control);
    }

    private void DrawPicks(Graphics graphics)
    {
      var record = _record;
      if (record == null) return;

      if (record.YankGoal != null) return;

      var click0 = Point2d.Unset;
      if (record.Clicks > 0) { click0 = record.Click2d(0); }

      var click1 = Point2d.Unset;
      if (record.Clicks > 1) { click1 = record.Click2d(1); }

      var click2 = Point2d.Unset;
      if (record.Clicks > 2) { click2 = record.Click2d(2); }

      switch (Mode)
      {
        case EditorMode.None:
        case EditorMode.BeginDrag:
        case EditorMode.Dragging:
          return;

        case EditorMode.LineStart:
        case EditorMode.CircleCentre:
        case EditorMode.ArcStart:
          return; // no tentative linework from first click yet

        case EditorMode.LineEnd:
        case EditorMode.ArcEnd:
          DrawEdge(new LineF(Push(click0), record.Move), selected: false, tentative: true, construction: false);
          break;

        case EditorMode.ArcBulge:
          var arc = ArcF.CreateThreePoint(Push(click0), record.Move, Push(click1));
          if (arc.IsUnset)
          {
            DrawEdge(new LineF(Push(click0), Push(click1)), selected: false, tentative: true, construction: false);
          }
          else
          {
            DrawEdge(arc, selected: false, tentative: true, construction: false);
          }
          break;

        case EditorMode.CircleRadius:
          var circ = new CircleF(Push(click0), Push(click0).Distance(record.Move));
          DrawEdge(circ, selected: false, tentative: true, construction: false);
          break;
      }

      if (click0.IsValid) DrawNode(click0, NodeType.Free, false, true);
      if (click1.IsValid) DrawNode(click1, NodeType.Free, false, true);
      if (click2.IsValid) DrawNode(click2, NodeType.Free, false, true);
    }

    private void DrawLabel(Graphics graphics)
    {
      var record = _record;
      if (record == null)
        return;

      string label = null;
      switch (Mode)
      {
        case EditorMode.Point: label = "point"; break;
        case EditorMode.LineStart: label = "start"; break;
        case EditorMode.LineEnd: label = "end"; break;
        case EditorMode.ArcStart: label = "start"; break;
        case EditorMode.ArcEnd: label = "end"; break;
        case EditorMode.ArcBulge: label = "bend"; break;
        case EditorMode.CircleCentre: label = "centre"; break;
        case EditorMode.CircleRadius: label = "radius"; break;
      }

      if (!string.IsNullOrWhiteSpace(label))
      {
        graphics.DrawBalloonLabel(
          record.Move.Move(0, -5), label,
          StandardFonts.Sans(FontSize.Normal),
          OpenColor.Blue7);
      }
    }

    private void DrawStatistics(ControlGraphics cg)
    {
      var iteration = _solverIteration;
      if (iteration >= 0)
      {
        cg.Control.DrawAnchoredText(
          StandardFonts.Sans(FontSize.Normal), SystemColors.ControlText.WithA(0.5f),
          iteration.ToString(), TextAnchor.UpperRight,
          cg.AssociatedControl.InnerBounds.TopRight.Move(-5, +1));
      }
    }

    void RefreshButtons()
    {
      _resources.UpdateButtons(Mode, DescribeSelection());
    }
  }
}
