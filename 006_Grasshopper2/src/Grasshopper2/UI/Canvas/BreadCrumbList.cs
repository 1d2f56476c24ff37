/*
 * Shows a strip of crumbs for the nested documents in the stack that the document bag last floated
 * or restored, and lets the user leave those documents. The strip's height eases to 21 px when the
 * stack has a nested head, and to 0 otherwise. Each draw writes the rounded animated height into
 * Height. Each draw also first lays out the crumbs, storing name, button and full boxes on each
 * Crumb. The mouse handlers hit-test those stored boxes to set hover, pop documents from the bag
 * with or without accepting, or show tooltips.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.UI.Canvas;

/// <summary>
/// Displays the stack of nested documents currently being edited.
/// The user can navigate back to a parent document, or accept (✓) or reject (x)
/// the changes made in the innermost document.
/// </summary>
public sealed class BreadCrumbList : FlexControl
{
  /// <summary>
  /// Per-document entry holding the document, its hover state, animated button emphasis, and the
  /// boxes that StackFullCrumbs recomputes on every draw for painting and mouse hit tests.
  /// </summary>
  private sealed class Crumb
  {
    public Crumb(Grasshopper2.Doc.Document document)
    {
      Document = document;
      Hover = false;
    }

    public Grasshopper2.Doc.Document Document { get; }
    /// <summary>
    /// A root document shows its file's display text with no asterisk; a nested one is named after
    /// the object that owns it, with "*" appended while it is modified.
    /// </summary>
    public string Text
    {
      get
      {
        if (Document.Parent == null)
        {
          return Document.File.DisplayText;
        }

        var name = ParentName(Document.Parent);
        if (Document.Modified)
        {
          name += "*";
        }

        return name;
      }
    }

    /// <summary>
    /// A null parent gives "document". A parent with a ParentObject, or one that is itself an
    /// IDocumentObject, goes to the object overload. Anything else gives its type name plus "
    /// document".
    /// </summary>
    static string ParentName(IDocumentParent? parent)
    {
      if (parent == null)
      {
        return "document";
      }

      if (parent.ParentObject != null)
      {
        return ParentName(parent.ParentObject);
      }

      if (parent is IDocumentObject idoc)
      {
        return ParentName(idoc);
      }

      return $"{parent.GetType().Name} document";
    }

    /// <summary>
    /// When the display name is blank, clusters become "loop" or "cluster" depending on
    /// LoopSolution, and other objects use their Nomen name.
    /// </summary>
    static string ParentName(IDocumentObject obj)
    {
      string name = obj.DisplayName;
      if (string.IsNullOrWhiteSpace(name))
      {
        if (obj is Cluster cluster)
        {
          name = cluster.LoopSolution ? "loop" : "cluster";
        }
        else
        {
          name = obj.Nomen.Name;
        }
      }

      return name;
    }

    public bool Hover { get; set; }
    /// <summary>
    /// Hover emphasis for the reject button, eased toward 1 while the pointer is over it and toward
    /// 0 otherwise; DrawButton turns it into icon size and fade.
    /// </summary>
    public Grasshopper2.UI.Animation.Animated<float> RejectUx = Animators.Finished(0f, Duration.Normal, Motion.Bounce);
    public Grasshopper2.UI.Animation.Animated<float> AcceptUx = Animators.Finished(0f, Duration.Normal, Motion.Bounce);
    public Rectangle NameBox { get; set; }
    public Rectangle AcceptBox { get; set; }
    public Rectangle RejectBox { get; set; }
    public Rectangle Box { get; set; }
  }

  /// <summary>
  /// Strip height in pixels; the strip animates to this plus 1 while a nested document is open.
  /// </summary>
  private const int IdealHeight = 20;
  /// <summary>
  /// Animated strip height; it starts finished at 0, so the list stays hidden until a stack with a
  /// nested head arrives.
  /// </summary>
  Animated<float> _uxSize;
  readonly List<Crumb> _crumbs = new();
  /// <summary>
  /// -1 never equals a rounded height, so the first draw always assigns Height.
  /// </summary>
  int _assignedHeight = -1;
  readonly IIcon _iconReject = AbstractIcon.FromName("CrumbReject_12");
  readonly IIcon _iconAccept = AbstractIcon.FromName("CrumbAccept_12");

  public BreadCrumbList(DocumentBag bag)
  {
    _uxSize = Animators.Finished(0f, Duration.Normal, Motion.Linear);

    Bag = bag ?? throw new ArgumentNullException(nameof(bag));
    bag.Changed += BagChangedHandler;
    bag.DocumentModified += DocumentModifiedHandler;

    Draw += DrawHandler;
    MouseMove += MouseMoveHandler;
    MouseDown += MouseDownHandler;
    MouseLeave += MouseLeaveHandler;
    MouseDwell += MouseDwellHandler;
  }

  public DocumentBag Bag { get; }
  public DocumentStack? Stack { get; private set; }

  /// <summary>
  /// Only Floated and Restored events replace the shown stack. The crumb list is then rebuilt from
  /// scratch in reverse order of Stack.Documents, since Insert(0) prepends each one.
  /// </summary>
  void BagChangedHandler(object? sender, DocumentBagEventArgs e)
  {
    if (e.Type == DocumentBagEventType.Floated ||
      e.Type == DocumentBagEventType.Restored)
    {
      Stack = e.Stack;
      // When the head is the root there is nothing to leave, so the strip eases to zero height;
      // otherwise it eases to 21.
      if (Stack.Head == Stack.Root)
      {
        _uxSize += 0;
      }
      else
      {
        _uxSize += IdealHeight + 1;
      }

      _crumbs.Clear();
      foreach (var document in Stack.Documents)
      {
        _crumbs.Insert(0, new(document));
      }

      Invalidate();
    }
  }

  void DocumentModifiedHandler(object? sender, DocumentModifiedEventArgs e)
  {
    Invalidate();
  }

  /// <summary>
  /// Hover state only changes while no button is pressed, so a drag keeps the state it started
  /// with; the redraw runs either way.
  /// </summary>
  void MouseMoveHandler(object? sender, MouseEventArgs e)
  {
    if (e.Buttons == default)
    {
      foreach (var crumb in _crumbs)
      {
        crumb.Hover = crumb.Box.Contains(e.Location);
        crumb.RejectUx += crumb.RejectBox.Contains(e.Location) ? 1 : 0;
        crumb.AcceptUx += crumb.AcceptBox.Contains(e.Location) ? 1 : 0;
      }
    }
    Invalidate();
  }

  /// <summary>
  /// The first crumb whose box holds the point handles the click. A button pops that crumb's
  /// document with or without accepting. A right click on the name does nothing, and a left click
  /// on the name navigates to it.
  /// </summary>
  void MouseDownHandler(object? sender, MouseEventArgs e)
  {
    foreach (var crumb in _crumbs)
    {
      if (crumb.Box.Contains(e.Location))
      {
        if (crumb.RejectBox.Contains(e.Location))
        {
          Bag.Pop(crumb.Document, accept: false);
        }
        else if (crumb.AcceptBox.Contains(e.Location))
        {
          Bag.Pop(crumb.Document, accept: true);
        }
        else if (e.Buttons == MouseButtons.Alternate)
        {
          //right clicks do not navigate
        }
        else
        {
          // Navigates within the stack currently shown by this list.
          var stack = Stack ?? Bag[0];
          // Uses the shown stack, or the bag's first stack if none has arrived yet. The outer loop
          // only confirms that the clicked document belongs to the stack. The head is then popped
          // with accept until the clicked document becomes the head. A failed Pop leaves the head
          // unchanged, so it ends the walk.
          foreach (var doc in stack.Documents)
          {
            if (doc == crumb.Document)
            {
              while (crumb.Document != stack.Head)
              {
                if (!Bag.Pop(stack.Head, accept: true))
                  break;
              }
            }
          }
        }

        break; //done: don't process other crumb
      }
    }
  }

  /// <summary>
  /// Leaving clears hover and eases both buttons back to rest on every crumb.
  /// </summary>
  void MouseLeaveHandler(object? sender, MouseEventArgs e)
  {
    foreach (var crumb in _crumbs)
    {
      crumb.Hover = false;
      crumb.AcceptUx += 0; //start ease to 0
      crumb.RejectUx += 0; //start ease to 0
    }

    Invalidate();
  }

  /// <summary>
  /// Tooltips use the same hit order as clicks. The name area shows the icon of the owning cluster
  /// or parent object, or a default file icon.
  /// </summary>
  void MouseDwellHandler(object? sender, MouseDwellEventArgs e)
  {
    foreach (var crumb in _crumbs)
    {
      if (crumb.Box.Contains(e.ControlPoint))
      {
        if (crumb.RejectBox.Contains(e.ControlPoint))
        {
          Frame.Show(_iconReject, "Reject Changes", "Close this document and disregard any changes made.");
        }
        else if (crumb.AcceptBox.Contains(e.ControlPoint))
        {
          Frame.Show(_iconAccept, "Accept Changes", "Save and close this document.");
        }
        else
        {
          IIcon? icon = null;
          if (crumb.Document.Parent is Cluster.ClusterInnerDocumentParent parent)
          {
            icon = parent._cluster.Icon;
          }
          else
          {
            var parentobject = crumb.Document.Parent?.ParentObject;
            if (parentobject is not null)
            {
              icon = parentobject.Icon;
            }
          }

          Frame.Show(icon ?? AbstractIcon.FromName("Grasshopper2File"), "Load Document", "Save and close all open child documents.");
        }

        break; //done: don't process other crumb
      }
    }
  }

  /// <summary>
  /// Runs at the start of every draw, so the boxes follow current names and modified states.
  /// </summary>
  void Layout()
  {
    StackFullCrumbs();
    ShrinkCrumbs();
    CullCrumbs();
  }

  /// <summary>
  /// Places crumbs left to right. Example: a name measuring 40 px gets a name box 48 wide, starting
  /// 8 px into the crumb. A non-final crumb then adds zero-width buttons and a 4 px gap. The final
  /// crumb of a stack with more than one document first adds two 20 px buttons.
  /// </summary>
  void StackFullCrumbs()
  {
    var left = 0;
    var font = OsFonts.Label();
    for (var i = 0; i < _crumbs.Count; i++)
    {
      var crumb = _crumbs[i];
      var crumbleft = left;
      //Name
      string name = crumb.Text;
      // Measuring with the asterisk always present keeps the width fixed when the modified flag
      // toggles.
      if (!name.EndsWith("*")) name += "*"; //reserve space for the modified asterisk
      var namewidth = (int)font.MeasureString(name).Width;
      crumb.NameBox = new(left + 8, 0, namewidth + 8, IdealHeight);
      left = crumb.NameBox.Right;
      //Buttons:
      if (i > 0 && i == _crumbs.Count - 1) //not root, but last
      {
        crumb.RejectBox = new(left , 0, IdealHeight, IdealHeight);
        crumb.AcceptBox = new(left + IdealHeight, 0, IdealHeight, IdealHeight);
      }
      else
      {
        // Non-final crumbs, and a lone root, get zero-width button boxes, so the gap follows their
        // name box directly.
        crumb.RejectBox = new(left, 0, 0, IdealHeight);
        crumb.AcceptBox = new(left, 0, 0, IdealHeight);
      }

      left = crumb.AcceptBox.Right + 4;
      crumb.Box = global::Eto.Drawing.Rectangle.FromSides(crumbleft, 0, left, IdealHeight);
    }
  }

  void ShrinkCrumbs()
  {
    if (_crumbs.Count == 0) return;
  }

  void CullCrumbs()
  {
    if (_crumbs.Count == 0) return;
  }
  
  /// <summary>
  /// Crumbs are painted first and separators second, so each separator's shadow lies over the next
  /// crumb's hover shape. The height animation is then sampled. While its rounded value keeps
  /// changing, Height is set and another draw is requested; this stops once the value settles.
  /// </summary>
  void DrawHandler(object? sender, ControlDrawEventArgs e)
  {
    Layout();
    e.Graphics.Control.Clear(OsColours.WindowBackground);

    // At 1 px or less the strip is collapsed, so only the border lines are drawn.
    if (Height > 1)
    {
      for (var i = 0; i < _crumbs.Count; i++)
      {
        DrawCrumb(e.Graphics.ControlContext, _crumbs[i]);
      }

      for (var i = 0; i < _crumbs.Count; i++)
      {
        DrawCrumbSeparator(e.Graphics.ControlContext, _crumbs[i]);
      }
    }

    e.Graphics.Control.DrawLine(SystemColors.ControlText, 0, Height - 1, Width, Height - 1);
    e.Graphics.Control.DrawLine(Colors.White.WithA(0.2f), 0, 1, Width, 1);
    var assigned = (int)Math.Round(e.Graphics.ControlContext.Animate(_uxSize));
    if (assigned != _assignedHeight)
    {
      _assignedHeight = assigned;
      Height = assigned;
      Invalidate();
    }
  }

  /// <summary>
  /// Shades a 30 px band ending at the crumb's right edge, from black alpha 0 to 0.2 left to right,
  /// then outlines the chevron edge on top.
  /// </summary>
  void DrawCrumbSeparator(Context context, Crumb leading)
  {
    using (var path = new GraphicsPath())
    {
      var p0 = leading.Box.TopRight.Move(-30, 0);
      var p3 = leading.Box.BottomRight.Move(-30, 0);
      path.AddLine(p0, leading.Box.TopRight);
      AppendZag(path, leading.Box);
      path.AddLine(leading.Box.BottomRight, p3);
      path.AddLine(p3, p0);
      path.CloseFigure();

      using (var brush = new LinearGradientBrush(Colors.Black.WithA(0f), Colors.Black.WithA(0.2f), p0, leading.Box.TopRight))
      {
        context.Graphics.FillPath(brush, path);
      }
    }

    using (var path = new GraphicsPath())
    {
      AppendZag(path, leading.Box);
      context.Graphics.DrawPath(SystemColors.ControlText, path);
    }
  }

  /// <summary>
  /// Left edge notched 6 px inward at mid-height, matching the chevron that AppendZag draws on the
  /// previous crumb, whose box ends where this one starts.
  /// </summary>
  static void AppendZig(GraphicsPath path, Rectangle box)
  {
    var p0 = box.TopLeft;
    var p1 = box.MiddleLeft.Move(6, -2);
    var p2 = box.MiddleLeft.Move(6, 2);
    var p3 = box.BottomLeft;
    path.AddLine(p3, p2);
    path.AddArc(p2, p1, p3.SizeTo(p2));
    path.AddLine(p1, p0);
  }

  /// <summary>
  /// Right edge that points 6 px outward at mid-height, running top to bottom with a small arc at
  /// the tip.
  /// </summary>
  static void AppendZag(GraphicsPath path, Rectangle box)
  {
    var p0 = box.TopRight;
    var p1 = box.MiddleRight.Move(6, -2);
    var p2 = box.MiddleRight.Move(6, 2);
    var p3 = box.BottomRight;
    path.AddLine(p0, p1);
    path.AddArc(p1, p2, p0.SizeTo(p1));
    path.AddLine(p2, p3);
  }

  void DrawCrumb(Context context, Crumb crumb)
  {
    var background = OsColours.WindowBackground;
    var foreground = SystemColors.ControlText;

    if (crumb.Hover)
    {
      background = OpenColor.Blue2;
      foreground = OpenColor.Blue9;
      DrawCrumbShape(context, crumb.Box, background);
    }

    context.BackColour = background;
    //draw the text!
    var from = StandardFonts.Sans();
    // Modified documents are drawn in italics.
    if (crumb.Document.Modified)
    {
      from = StandardFonts.Sans(style: FontStyle.Italic);
    }

    context.Graphics.DrawTextInFrame(from, foreground, crumb.Text, crumb.NameBox, TextAlignment.Center);

    DrawButton(context, crumb.RejectBox, crumb.RejectUx, _iconReject);
    DrawButton(context, crumb.AcceptBox, crumb.AcceptUx, _iconAccept);
  }

  static void DrawCrumbShape(Context context, Rectangle box, Color colour)
  {
    //draw the shape that holds the text
    using (var path = new GraphicsPath())
    {
      path.AddLine(box.BottomRight, box.BottomLeft);
      // The first crumb starts at x 0 and gets a straight left edge; later crumbs get the notch.
      if (box.Left <= 0)
      {
        path.AddLine(box.BottomLeft, box.TopLeft);
      }
      else
      {
        AppendZig(path, box);
      }

      path.AddLine(box.TopLeft, box.TopRight);
      AppendZag(path, box);
      path.CloseFigure();
      context.Graphics.FillPath(colour, path);
    }
  }

  /// <summary>
  /// At rest the icon is 12 px with fade amount 0.5; at full hover it is 16 px with no fade. Empty
  /// boxes draw nothing.
  /// </summary>
  static void DrawButton(Context context, Rectangle box, Animated<float> ux, IIcon icon)
  {
    if (box.IsEmpty) return;
    var scale = context.Animate(ux);
    var rad = 12f + scale * 4f;
    var rect = RectangleF.FromCenter(box.Center, new SizeF(rad, rad));
    var icon_context = new IconContext(context, rect, context.BackColour);
    icon_context = icon_context.WithFadingFilter(icon_context.Background, 0.5f - 0.5f * scale);
    icon.Draw(icon_context);
  }
}
