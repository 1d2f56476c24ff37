/*
 * A parameter that accepts many surface-like types: Breps, SubDs, surfaces, and primitives such as
 * spheres, boxes and tubes. After a solution, ProcessResult sends mixed trees through Checker,
 * which keeps assistant-known types and casts or converts the rest through SurfaceBroker,
 * gathering one error per distinct message. When NormaliseDomains is set, Normaliser then resets
 * surface and Brep face domains to 0..1 on copies. The flag is saved with documents and shown as a
 * mode icon. Picking uses a SurfacePicker, and previews dispatch on each item's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Errors;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Box = Rhino.Geometry.Box;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  ///   Grasshopper parameter for managing surfaces, polysurfaces,
  ///   and trimmed surfaces.
  /// </summary>
  [IoId("00000000-ad92-46bf-8510-91989cf074b3")]
  public class SurfaceParameter : BakeAwareParameter
  {
    /// <summary>
    /// When true, Surface and Brep results have their domains reparameterised to 0..1. It is
    /// written by Store and read by the reader constructor.
    /// </summary>
    public bool NormaliseDomains { get; set; }

    #region IO

    /// <summary>
    ///   Initialises a new empty document object.
    /// </summary>
    public SurfaceParameter()
      : base
      (
        new Nomen
        (
          "Surface", "Surface. This parameter supports many different surface types, including trimmed surfaces, polysurfaces, extrusions and subdivision surfaces.",
          "Params", "Geometric",
          4,
          Rank.Normal
        ),
        Access.Tree
      )
    {
    }

    /// <summary>
    ///   Initialises a new empty document object.
    /// </summary>
    public SurfaceParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>Initialises a new instance of the <see cref="SurfaceParameter" /> class.</summary>
    public SurfaceParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    public SurfaceParameter(IReader reader) : base(reader)
    {
      // The key check lets documents saved without this setting load with the default of false.
      if (reader.HasItem("NormaliseDomains"))
        NormaliseDomains = reader.Boolean("NormaliseDomains");
    }

    #endregion

    public override void Store(IWriter writer)
    {
      writer.Boolean("NormaliseDomains", NormaliseDomains);
      base.Store(writer);
    }

    #region Associated Icons

    protected override IIcon IconInternal => StandardIcons.Parameters.Surface();

    public override ModeIcon[] ModeIcons
    {
      get
      {
        var icons = base.ModeIcons;
        // With the flag off, the base icons are returned unchanged.
        if (!NormaliseDomains)
          return icons;

        var icon = new ModeIcon(StandardIcons.ModifierNormalise(), "Normalise", "Surface domains are normalised.");
        // The normalise icon is appended after any base icons, or stands alone if there are none.
        return icons.IsNullOrEmpty() ? new [] {icon} : icons.Insert(icons.Length, icon);
      }
    }

    #endregion

    #region Data processing

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      var iTree = intermediateResult.Tree();
      // Trees already typed as known shape kinds skip checking; only mixed or
      // foreign trees are converted.
      if (iTree.PathCount > 0 &&
          !(iTree is Tree<Brep>) &&
          !(iTree is Tree<SubD>) &&
          !(iTree is Tree<Surface>) &&
          !(iTree is Tree<Sphere>) &&
          !(iTree is Tree<Box>) &&
          !(iTree is Tree<Tube>))
      {
        // A fresh checker for each solution means its error set only holds messages from this run.
        var checker = new Checker();
        // Each item is replaced by the checker's result, so unsupported items become null.
        iTree = iTree.ModifyItems<object>(checker.Convert, null, solution.Token);

        if (NormaliseDomains)
        {
          var normaliser = new Normaliser();
          // Normalising runs after checking, so items converted by the checker are normalised too.
          iTree = iTree.ModifyItems<object>(normaliser.Process, null, solution.Token);
        }

        intermediateResult.SetTree(iTree);
        // The checker's set removes duplicates, so a thousand items of one unsupported type add a
        // single error message.
        foreach (var e in checker.Errors)
          intermediateResult.AddMessage(Message.Error(e));
      }
      else if (NormaliseDomains && iTree.PathCount > 0 &&
               (iTree is Tree<Surface> || iTree is Tree<Brep>))
      {
        // Surface and Brep trees skip checking but may still need normalising. Sphere, Box, Tube
        // and SubD trees go on unchanged.
        var normaliser = new Normaliser();
        intermediateResult.SetTree(iTree.ModifyItems<object>(normaliser.Process, null, solution.Token));
      }

      return base.ProcessResult(solution, intermediateResult);
    }

    /// <summary>
    /// Turns each item into surface data, or into null with a recorded error.
    /// </summary>
    private sealed class Checker
    {
      #region Errors

      private readonly HashSet<string> _errors = new HashSet<string>();
      public IEnumerable<string> Errors => _errors;

      #endregion

      #region Implementation

      public object Convert(IPear pear)
      {
        // Any type that has a surface assistant is passed through unchanged, without casting or
        // converting.
        if (TypeAssistantServer.FindSurfaceAssistantByType(pear.Type) != null)
          return pear.Item;

        var rc = SurfaceBroker.CastOrConvert(pear.Item, out var surf, out var brep, out var subd);
        switch (rc)
        {
          case SurfaceLikeType.None:
            // The message names the item's type in plural form, and repeats of the same text are
            // stored once.
            _errors.Add(Naming.Format(pear.Type, GrammarNumber.Plural, GrammarArticle.None, GrammarCasing.Upper) + " are not a type of surface data.");
            break;
          case SurfaceLikeType.Surf: return surf;
          case SurfaceLikeType.Brep: return brep;
          case SurfaceLikeType.SubD: return subd;
          default:                   throw new ArgumentOutOfRangeException();
        }

        // Reached only after the None case, so an unsupported item becomes null in the tree.
        return null;
      }

      #endregion
    }

    private sealed class Normaliser
    {
      private const double EPSILON = 1e-12;

      /// <summary>
      /// Returns false only for a Surface whose two domains are both within 1e-12 of 0..1, and true
      /// for anything else, including Breps.
      /// </summary>
      public bool Predicate(object item)
      {
        if (item is Surface srf && 
            srf.Domain(0).EpsilonEquals(new Interval(0, 1), EPSILON) &&
            srf.Domain(1).EpsilonEquals(new Interval(0, 1), EPSILON))
          return false;

        return true;
      }

      public object Process(object item)
      {
        // Cast, not CastOrConvert, is used here, so only existing Surface, Brep or SubD items are
        // handled, and anything else is returned as it is.
        SurfaceLikeType type = SurfaceBroker.Cast(item, out var surf, out var brep, out var subd);
        switch (type)
        {
          case SurfaceLikeType.Surf:
          var d0 = surf.Domain(0);
          var d1 = surf.Domain(1);

          if (!d0.EpsilonEquals(new Interval(0, 1), EPSILON) ||
              !d1.EpsilonEquals(new Interval(0, 1), EPSILON))
          {
            // The domains are changed on a copy, leaving the incoming surface object untouched.
            surf = surf.Duplicate() as Surface;
            surf.SetDomain(0, new Interval(0, 1));
            surf.SetDomain(1, new Interval(0, 1));
          }

          return surf;

        case SurfaceLikeType.Brep:
          var normalised = true;
          // Every face is checked first, so a Brep that is already normalised is returned without
          // copying.
          foreach (var face in brep.Faces)
          {
            var u = face.Domain(0);
            var v = face.Domain(1);
            if (u.EpsilonEquals(new Interval(0,1), EPSILON) &&
                v.EpsilonEquals(new Interval(0,1), EPSILON))
              continue;

            normalised = false;
            break;
          }

          if (normalised)
            return brep;

          // The whole Brep is duplicated before setting each face's domain, so the original stays
          // as it was.
          brep = brep.DuplicateBrep();
          foreach (var face in brep.Faces)
          {
            face.SetDomain(0, new Interval(0, 1));
            face.SetDomain(1, new Interval(0, 1));
          }

          return brep;
          case SurfaceLikeType.SubD:
            // SubDs have no domain to reset and are returned unchanged.
            return subd;
        default:
          return item;
      }
      }
    }

    #endregion

    #region Defaults

    public static Tree<object> PickSurfaces(bool allowMultiple, string prompt = null)
    {
      // Returns null without prompting if a Rhino get operation is already in progress.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
        return null;

      using (var gp = new SurfacePicker(allowMultiple))
      {
        // A blank or whitespace prompt keeps the picker's own prompt text.
        if (!string.IsNullOrWhiteSpace(prompt))
          gp.Prompt = prompt;
          
        // A failed or cancelled get gives null; otherwise the selection becomes a tree of objects.
        return gp.Get() ? gp.ToTree() : null;
      }
    }

    protected override IPear PickOneItem()
    {
      var tree = PickSurfaces(false);
      // Succeeds only when the picker returned exactly one leaf item.
      return tree != null && tree.LeafCount == 1 ? tree.Pears[0] : null;
    }

    protected override ITree PickManyItems()
    {
      return PickSurfaces(true);
    }

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree
    (
      ITree         tree,
      PreviewBag    bag,
      CancellationToken token
    )
    {
      foreach (var pear in tree.AllPears)
      {
        // Empty pears are skipped, so null items left by the checker draw nothing.
        if (pear.IsEmpty) continue;

        switch (pear.Item)
        {
          case Brep b:          bag.AddBrep(Garden.Pear(b, pear.Meta));      break;
          case Box box:         bag.AddBox(Garden.Pear(box, pear.Meta));      break;
          case Sphere sphere:   bag.AddSphere(Garden.Pear(sphere, pear.Meta)); break;
          case Tube tube:       bag.AddTube(Garden.Pear(tube, pear.Meta));    break;
          case Surface surface: bag.AddSurface(Garden.Pear(surface, pear.Meta)); break;
          case SubD subD:       bag.AddSubD(Garden.Pear(subD, pear.Meta));     break;
          // A bounding box is drawn as a Box built from it.
          case BoundingBox b2:  bag.AddBox(Garden.Pear(new Box(b2), pear.Meta));   break;
          default:
            // Any other type is drawn by its type assistant if that assistant supports drawing;
            // otherwise an error is logged and nothing is drawn.
            var typeAssistant = TypeAssistantServer.FindByType(pear.Type);
            if (typeAssistant != null && typeAssistant.ZupportsDraw)
              typeAssistant.Draw(pear, bag);
            else
              Logger.Add(Level.Error, $"Unrecognised type in Surface parameter: {pear.Type}");
            break;
        }
      }
    }

    #endregion
  }
}
