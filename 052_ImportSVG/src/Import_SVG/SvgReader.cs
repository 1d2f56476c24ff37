/*
 * Converts an SVG document, given either as a file path or as markup text, into Rhino objects.
 * ReadFile loads the XML and passes the root svg element to ReadNode, which sends each element by
 * name to a Read_*_Node method and recurses through containers. Container readers (svg, g, switch,
 * text) push their attributes onto m_attribs_stack before reading their children and pop them
 * afterwards. Each shape reader merges that stack with its own attributes, builds curves with y
 * negated into Rhino's y-up frame, and applies the merged transform; CreateObjectList then clips
 * the curves and, depending on the object-type option, turns filled shapes into solid or gradient
 * hatches or planar breps and adds stroke attributes. Gradients, CSS rules, clip paths, the id
 * index, dimension styles and resolved fonts are collected in shared fields during the walk and
 * reused by later elements, and defs children become instance definitions that use elements
 * reference.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;

using Rhino;
using Rhino.UI;

using Rhino.FileIO;
using Rhino.Runtime;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Render;

using Rhino.DocObjects;

using Color = System.Drawing.Color;



namespace Import_SVG
{
  partial class SvgReader
  {

    /// <summary>
    /// When true, every segment built in CreateCurvesFromPath is also added to the document as soon
    /// as it is made, whatever the debug-curve range in the options says.
    /// </summary>
    private bool __gDebug = false;

    /// <summary>
    /// Read for ObjectType (1 makes hatches, 2 makes planar breps, any other value keeps curves),
    /// the grouping flags, the debug-curve range and naming, and the import mode that decides how
    /// svg units are handled.
    /// </summary>
    private SvgFileReadOptions m_options;
    /// <summary>
    /// Replaced on every LoadXmlDocument attempt. A failed attempt leaves an empty document rather
    /// than null, so the rest of the reader can use it without a null check.
    /// </summary>
    private XmlDocument m_xml_doc;

    // initialized in the constructor
    private readonly RhinoDoc m_rhino_doc;
    /// <summary>
    /// Treated as a path when a file exists there; otherwise the whole string is parsed as SVG
    /// markup.
    /// </summary>
    private readonly string m_pathOrContent;
    /// <summary>
    /// Set only when ObjectType is 1, and otherwise left at -1. Only the hatch creation in
    /// CreateObjectList reads it.
    /// </summary>
    private readonly int m_solid_hatch_index = -1;
    /// <summary>
    /// Never assigned after construction, so every fill hatch is made with rotation 0 and, by the
    /// field below, scale 1.
    /// </summary>
    private readonly double m_solid_hatch_rotation;
    private readonly double m_solid_hatch_scale = 1.0;
    /// <summary>
    /// Copied from the document once. It is the tolerance for intersections, joins, closing open
    /// loops, hatch and brep creation, and dropping short pieces.
    /// </summary>
    private readonly double m_model_absolute_tolerance;

    // Lookup of element ids, built on first use
    private Dictionary<string, XmlNode> m_nodes_by_id;
    /// <summary>
    /// True only while ReadClipPath collects a clipPath definition. CreateObjectList checks it to
    /// hand back raw curves. ReadClipPath saves and restores the previous value, so nested clip
    /// reads leave it as they found it.
    /// </summary>
    private bool m_reading_clip_path;
    /// <summary>
    /// Counter for generated "GroupN" names. It only increases, so a name is never offered twice by
    /// one reader.
    /// </summary>
    private int m_generic_group_index;
    /// <summary>
    /// Incremented before each child of svg, g and switch is read. GetStackedSvgAttributes stamps
    /// the current value on every shape, so later siblings get larger display-order values.
    /// </summary>
    private int m_display_order;
    /// <summary>
    /// Set by Read_svg_Node only while it reads its own attributes, so width and height units are
    /// recorded from svg elements and ignored on all other elements.
    /// </summary>
    private bool bCheckForUnits;
    /// <summary>
    /// Viewport size from the first svg element that yields a positive width. It is the extent for
    /// unset or percentage user-space gradient coordinates; 0 means unknown and makes HaveViewport
    /// false.
    /// </summary>
    private double m_viewport_width;
    private double m_viewport_height;

    // These are the clip paths found in defs
    private readonly Dictionary< string, SvgClipPath > m_clip_paths =
      new Dictionary< string, SvgClipPath >();
    // Transform of the attribute stack at the time each definition was read
    private readonly Dictionary<string, Transform> m_definition_xforms =
      new Dictionary<string, Transform>();
    /// <summary>
    /// Every gradient read so far, in read order. FindReadGradient searches it by id without regard
    /// to case, and Read_Gradient_Node skips ids already present, so each id is stored once.
    /// </summary>
    private List<SvgGradient> gradients = new List<SvgGradient>();
    // m_attribs_stack holds the current stack of SVG attributes
    // the last one in the list is the current set of attributes that
    // should be applied to anything currently being read.
    private readonly List< SvgAttributes> m_attribs_stack =
      new List< SvgAttributes >();

    // List of Svg Styles read from the svg file
    // The style applicable to the object being read is determnined by the class
    // attribute of the svg object.
    private Dictionary< string, SvgAttributes > m_style_list =
      new Dictionary< string, SvgAttributes >();
    /// <summary>
    /// The 1-based position at which each selector first appeared in the CSS. CompareStyleRuleOrder
    /// uses it so class rules are stacked in document order.
    /// </summary>
    private readonly Dictionary< string, int > m_style_order =
      new Dictionary< string, int >();
    // Named dimstyles are created and stored for reuse
    private readonly Dictionary<string, Guid> m_named_dim_styles =
      new Dictionary<string, Guid>();
    /// <summary>
    /// Cache from a raw font-family list to the family chosen for it; keys ignore case and a null
    /// list is stored under the empty string.
    /// </summary>
    private readonly Dictionary<string, string> m_resolved_font_families =
      new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Stores the inputs and caches the document tolerance. For hatch output it also finds or adds
    /// the solid hatch pattern once, so every fill hatch shares its index.
    /// </summary>
    public SvgReader(string pathOrContent,
	    RhinoDoc doc,
	    SvgFileReadOptions options)
    {

      m_options = options;

      // initialized in the constructor
      m_rhino_doc = doc;
      m_pathOrContent = pathOrContent;
      m_model_absolute_tolerance = m_rhino_doc.ModelAbsoluteTolerance;
      // initialize Rhino solid fill hatch pattern
      if (1 == m_options.ObjectType)
      {
        var solid = m_rhino_doc.HatchPatterns;
        HatchPattern pattern = solid.FindName(HatchPattern.Defaults.Solid.Name);
        // Reuses a pattern that already carries the default solid pattern's name; otherwise Add
        // puts the default solid pattern into the table and returns its new index.
        m_solid_hatch_index = (null != pattern)? pattern.Index: solid.Add(HatchPattern.Defaults.Solid);
      }

    }

    /// <summary>
    /// Loads the XML, reads the root svg element into a flat list of objects, and adds them to the
    /// document. It returns true only when at least one object or instance reference was produced.
    /// A file that fails to parse, or has no svg root, returns false and adds nothing.
    /// </summary>
    internal bool ReadFile()
    {

      var settings = new XmlReaderSettings();
      // Parsing the DTD lets entities declared in the document expand. With XmlResolver null no
      // external DTD or entity is fetched, and the cap below limits how many characters entity
      // expansion may produce.
      settings.DtdProcessing = DtdProcessing.Parse;
      // This "cleans" the document and helps us avoid issues with whitespace text
      // elements in the node list
      settings.IgnoreWhitespace = true;
      settings.IgnoreComments = true;
      settings.IgnoreProcessingInstructions = true;
      settings.XmlResolver = null;
      settings.MaxCharactersFromEntities = 10485760; // 10mb

      // When the first parse throws, the load is retried with the DTD ignored. The second result
      // is not checked: a failure there leaves an empty document, which has no svg child and so
      // leads to the false return.
      if (!LoadXmlDocument(settings))
      {
        settings.DtdProcessing = DtdProcessing.Ignore;
        LoadXmlDocument(settings);
      }

      var children = m_xml_doc.ChildNodes;
      int child_count = children.Count;

      // Stays null when no root element is named svg (case-insensitively); the method then returns
      // false.
      List<SvgRhinoObject> top_list = null;

      for ( int i = 0; child_count > i; i++ )
      {
      var child = children[i];
      if ( XmlNodeType.Element == child.NodeType
        && 0 == string.Compare("SVG",child.Name, StringComparison.OrdinalIgnoreCase)
      )
        top_list = ReadNode(child);
      }

        if (top_list != null && top_list.Count > 0)
        {

          // Object additions are wrapped in a render-material change batch opened with the Program
          // context and closed after the loop.
          m_rhino_doc.RenderMaterials.BeginChange(RenderContent.ChangeContexts.Program);

          child_count = top_list.Count;
          for ( int i = 0; child_count > i; i++ )
          {

            if (null != top_list[i].Object)
            {
              // An entry with geometry is added as an object. An entry without geometry but with
              // an instance definition id becomes a block instance placed by InstanceRefXform.
              // Entries with neither are skipped.
              m_rhino_doc.Objects.Add(top_list[i].Object, top_list[i].Attribs);
            }
            else if (System.Guid.Empty != top_list[i].InstanceDefId)
              m_rhino_doc.Objects.AddInstanceObject( m_rhino_doc.InstanceDefinitions.InstanceDefinitionIndex(top_list[i].InstanceDefId, true), top_list[i].InstanceRefXform, top_list[i].Attribs);

          };

          m_rhino_doc.RenderMaterials.EndChange();

          return (0 < top_list.Count);
        };

      return false;

    }


    /// <summary>
    /// Builds m_xml_doc from the file or the string. On any exception it writes the exception text
    /// to the command line, leaves an empty document and returns false, so ReadFile can retry with
    /// other settings.
    /// </summary>
    private bool LoadXmlDocument(XmlReaderSettings settings)
    {
      try
        {
        // The choice depends only on File.Exists. A path to a missing file is therefore parsed as
        // markup text and fails, which ends in a false return.
        using ( var xml_reader = File.Exists(m_pathOrContent) ? XmlReader.Create(m_pathOrContent, settings) : XmlReader.Create(new StringReader(m_pathOrContent), settings) )
          {
          m_xml_doc = new XmlDocument();
          m_xml_doc.XmlResolver = null;
          m_xml_doc.Load(xml_reader);
        };

        return true;
      }
      catch (Exception ex)
        {
        m_xml_doc = new XmlDocument();
        RhinoApp.WriteLine(ex.ToString());
        return false;
        };
    }

    // All of the Read_* methods below are unimplemented
    // They are here to allow potential support in the future
    protected List<SvgRhinoObject> Read_a_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_animate_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_animateMotion_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_animateTransform_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_audio_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_canvas_Node( XmlNode node ) { return(null); }

    /// <summary>
    /// Parses an SVG transform list into one Rhino transform. Splitting on ')' leaves one function
    /// per piece, and each piece is identified by substring search in the order translate, scale,
    /// rotate, matrix, skewX, skewY. Pieces with no '(' or with the wrong number of values are
    /// dropped. With flip, every y term is negated to match geometry built with y negated. Example:
    /// "translate(10,20) scale(2)" gives Translation(10,-20,0)*Scale(2,2,1), so point (1,-1)
    /// becomes (2,-2) and then (12,-22).
    /// </summary>
    public Transform ConvertTransform( string values, bool flip)
    {
      int fy = flip ? -1 : 1;
      Transform xform = Transform.Identity;

      string[] transforms = values.Split(new char[] { ')' });
      int node_count = transforms.Length;
      var tlist = new List<Transform>(node_count);

      for (int i = 0; node_count > i; i++)
        {
        transforms[i] = transforms[i].Trim();

        if (0 <= transforms[i].IndexOf("translate", StringComparison.OrdinalIgnoreCase))
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            // Missing values default to 0, so "translate(5)" moves by (5,0).
            Transform txform = Transform.Translation(new Vector3d(((0 < v.Length) ? v[0] : 0), (v.Length > 1 ? fy * v[1] : 0), 0));
            tlist.Add(txform);
            };
          }
        else if (0 <= transforms[i].IndexOf("scale", StringComparison.OrdinalIgnoreCase))
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            // One value scales uniformly and two scale x and y separately; any other count adds
            // nothing for this piece.
            switch (v.Length)
              {
              case 1:
              tlist.Add(Transform.Scale(Plane.WorldXY, v[0], v[0], 1));
              break;

              case 2:
              tlist.Add(Transform.Scale(Plane.WorldXY, v[0], v[1], 1));
              break;
              };
            };
          }
        else if (0 <= transforms[i].IndexOf("rotate", StringComparison.OrdinalIgnoreCase))
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            if (1 <= v.Length)
            {
              // The angle is negated because the y axis is flipped: rotate(90) becomes a rotation
              // of -π/2. The optional centre (cx, cy) has its y negated under flip, and missing
              // centre values default to 0.
              Transform txform = Transform.Rotation(-(RhinoMath.ToRadians(v[0])), new Point3d((v.Length > 1)?v[1]:0, (v.Length > 2)?fy * v[2]:0, 0));
              tlist.Add(txform);
            }
            };
          }
        else if ( 0 <= transforms[i].IndexOf("matrix", StringComparison.OrdinalIgnoreCase) )
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            // matrix(a b c d e f) needs exactly six numbers. It fills M00=a, M01=c, M03=e, M10=b,
            // M11=d, M13=f. Under flip, c, b and f are negated, which is the SVG matrix conjugated
            // by the y mirror diag(1,-1).
            if (6 == v.Length)
              {
              Transform xf = Transform.Identity;
              xf.M00 = v[0];
              xf.M01 = fy*v[2];
              xf.M03 = v[4];
              xf.M10 = fy*v[1];
              xf.M11 = v[3];
              xf.M13 = fy*v[5];
              tlist.Add(xf);
              };
            };
          }
        else if ( 0 <= transforms[i].IndexOf("skewX", StringComparison.OrdinalIgnoreCase) )
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            if (1 == v.Length)
              {
              Transform xf = Transform.Identity;
              // The SVG skewX shear tan(a) appears with its sign reversed in the y-flipped frame,
              // as conjugating [[1,t],[0,1]] by the y mirror gives [[1,-t],[0,1]]. skewY below
              // does the same in M10.
              xf.M01 = -Math.Tan(RhinoMath.ToRadians(v[0]));
              tlist.Add(xf);
              };
            };
          }
        else if ( 0 <= transforms[i].IndexOf("skewY", StringComparison.OrdinalIgnoreCase) )
          {
          int param_pos = transforms[i].IndexOf("(", StringComparison.OrdinalIgnoreCase);

          if (0 <= param_pos)
            {
            double[] v = ParseMultiNumberString(transforms[i].Substring(param_pos + 1));
            if (1 == v.Length)
              {
              Transform xf = Transform.Identity;
              xf.M10 = -Math.Tan(RhinoMath.ToRadians(v[0]));
              tlist.Add(xf);
              };
            };
          };
          };

        // Pieces are multiplied left to right, so the rightmost SVG function is applied to points
        // first, as in SVG.
        node_count = tlist.Count;
        for ( int i = 0; node_count > i; i++ )
          xform *= tlist[i];

        return (xform);
        }

    private double[] ConvertNumberList(string values)
    {
      var number_list = new List<double>();
      return (number_list.ToArray());
    }

    /// <summary>
    /// Resolves one gradient coordinate. If unset, it is defaultFraction×extent. If set as a
    /// percentage (already divided by 100 when read), it is value×extent. Otherwise the value is
    /// used as given. Example with a viewport width of 200: x2 unset → 1.0×200 = 200; x1 "25%" →
    /// 0.25×200 = 50; x1 "30" → 30.
    /// </summary>
    private double UserSpaceCoordinate(SvgAttributes attribs, string name, bool isSet, double value, double defaultFraction, double extent)
    {
      if (!isSet)
        return (defaultFraction * extent);

      if (!attribs.CoordInPercent(name))
        return (value);

      return (value * extent);
    }

    private bool HaveViewport
    {
      // Both sizes must be positive; a viewport with only a width does not count.
      get { return (0.0 < m_viewport_width && 0.0 < m_viewport_height); }
    }

    /// <summary>
    /// Builds the map from gradient space to document space as xform × bboxMap × gradientTransform,
    /// so the gradientTransform acts first. For bounding-box units, bboxMap sends unit point (sx,
    /// -sy) to (minX + sx·w, maxY − sy·h), measuring fractions down from the box's top-left corner
    /// as SVG does. Example: box x 0..10, y 0..4 sends (1, -0.5) to (10, 2). An identity or invalid
    /// xform is left out.
    /// </summary>
    private static Transform GradientToDocument(SvgAttributes gradientAttribs, bool boundingBoxUnits, BoundingBox localBBox, Transform xform)
    {
      Transform m = Transform.Identity;

      if (gradientAttribs.GradientTransform.IsValid)
        m = gradientAttribs.GradientTransform;

      if (boundingBoxUnits)
        m = Transform.Translation(localBBox.Min.X, localBBox.Max.Y, 0.0) * Transform.Scale(Plane.WorldXY, localBBox.Max.X - localBBox.Min.X, localBBox.Max.Y - localBBox.Min.Y, 1) * m;

      if ((xform.IsValid) && !xform.IsIdentity)
        m = xform * m;

      return (m);
    }

    /// <summary>
    /// Maps both endpoints through m, then moves the end so the color position t is kept after a
    /// skew or unequal scaling. In document space t rises fastest along g = A⁻ᵀd/|d|², where A is
    /// the 2×2 part of m, so endPt = startPt + g/|g|² is where t reaches 1. Example: m scales x by
    /// 2, d = (1,1): invX = 0.25, invY = 0.5, invNorm = 0.3125, so the end offset is (0.8, 1.6),
    /// not the plainly mapped (2,1).
    /// </summary>
    private static void MapLinearGradient(Point3d q1, Point3d q2, Transform m, out Point3d startPt, out Point3d endPt)
    {
      startPt = m * q1;
      endPt = m * q2;

      Vector3d d = q2 - q1;
      double n = (d.X * d.X) + (d.Y * d.Y);
      double det = (m.M00 * m.M11) - (m.M01 * m.M10);

      // A zero-length line or a singular 2×2 part leaves the plainly mapped endpoints as the
      // result.
      if ((n <= RhinoMath.ZeroTolerance) || (Math.Abs(det) <= RhinoMath.ZeroTolerance))
        return;

      double invX = ((m.M11 * d.X) - (m.M10 * d.Y)) / (det * n);
      double invY = ((-m.M01 * d.X) + (m.M00 * d.Y)) / (det * n);
      double invNorm = (invX * invX) + (invY * invY);

      if (invNorm <= RhinoMath.ZeroTolerance)
        return;

      endPt = new Point3d(startPt.X + (invX / invNorm), startPt.Y + (invY / invNorm), startPt.Z);
    }

    /// <summary>
    /// Maps the centre, then measures the mapped length of a radius along +x and along -y. The end
    /// radius is the root mean square of the two, so an elliptical mapping becomes one circle.
    /// Example: scale x by 2 and y by 1, r = 10 gives lengths 20 and 10 and an end radius of
    /// √((400+100)/2) ≈ 15.81, placed along +x from the centre.
    /// </summary>
    private static void MapRadialGradient(Point3d centre, double r, Transform m, out Point3d startPt, out Point3d endPt)
    {
      startPt = m * centre;

      double rxColumn = startPt.DistanceTo(m * new Point3d(centre.X + r, centre.Y, 0.0));
      double ryColumn = startPt.DistanceTo(m * new Point3d(centre.X, centre.Y - r, 0.0));
      double endRadius = Math.Sqrt(((rxColumn * rxColumn) + (ryColumn * ryColumn)) * 0.5);

      endPt = new Point3d(startPt.X + endRadius, startPt.Y, startPt.Z);
    }

    /// <summary>
    /// Finds the document-space line of a linear gradient. The user-space reading is tried first
    /// when gradientUnits is userSpaceOnUse and either all four coordinates are absolute or a
    /// viewport can resolve defaults and percentages. When that is not possible or gives a
    /// zero-length line, the coordinates are read as fractions of the bounding box (bbox is the
    /// shape's document box; localBBox is its box in paint space). When that is also zero length,
    /// the top edge of the document box is used.
    /// </summary>
    private void LinearGradientVector(SvgGradient grad, BoundingBox bbox, BoundingBox localBBox, Transform xform, out Point3d startPt, out Point3d endPt)
    {
      SvgAttributes attrs = grad.attribs;

      bool has_geometry = attrs.X1IsSet && attrs.Y1IsSet && attrs.X2IsSet && attrs.Y2IsSet
        && !attrs.GradientCoordsInPercent;

      if (SvgAttributes.gradientUnits.userSpaceOnUse == attrs.GradientUnits && (has_geometry || HaveViewport))
        {
        double x1 = UserSpaceCoordinate(attrs, "x1", attrs.X1IsSet, attrs.X1, 0.0, m_viewport_width);
        double y1 = UserSpaceCoordinate(attrs, "y1", attrs.Y1IsSet, attrs.Y1, 0.0, m_viewport_height);
        double x2 = UserSpaceCoordinate(attrs, "x2", attrs.X2IsSet, attrs.X2, 1.0, m_viewport_width);
        double y2 = UserSpaceCoordinate(attrs, "y2", attrs.Y2IsSet, attrs.Y2, 0.0, m_viewport_height);

        Transform m = GradientToDocument(attrs, false, localBBox, xform);
        // SVG y grows downwards, so y1 and y2 are negated before mapping.
        MapLinearGradient(new Point3d(x1, -y1, 0), new Point3d(x2, -y2, 0), m, out startPt, out endPt);

        if (startPt.DistanceTo(endPt) > RhinoMath.ZeroTolerance)
          return;
        }

      // Unset values fall back to the SVG defaults 0, 0, 1, 0: a horizontal line across the box.
      // Set values are used as fractions here whatever units the gradient declared.
      double sx1 = attrs.X1IsSet ? attrs.X1 : 0.0;
      double sy1 = attrs.Y1IsSet ? attrs.Y1 : 0.0;
      double sx2 = attrs.X2IsSet ? attrs.X2 : 1.0;
      double sy2 = attrs.Y2IsSet ? attrs.Y2 : 0.0;

      Transform mBBox = GradientToDocument(attrs, true, localBBox, xform);
      MapLinearGradient(new Point3d(sx1, -sy1, 0), new Point3d(sx2, -sy2, 0), mBBox, out startPt, out endPt);

      if (startPt.DistanceTo(endPt) <= RhinoMath.ZeroTolerance)
        {
        // Last resort: run left to right along the top edge of the shape's document-space box.
        startPt = new Point3d(bbox.Min.X, bbox.Max.Y, 0);
        endPt = new Point3d(bbox.Max.X, bbox.Max.Y, 0);
        }
    }

    // Extends the gradient line to cover the whole bbox for reflect/repeat
    // spreads and returns the number of segments: positive for reflect,
    // negative for repeat. pad (or a degenerate line) returns 0.0 and leaves
    // the geometry untouched.
    private static double SpreadGradient(SvgAttributes.spreadMethod spread, bool radial, BoundingBox bbox, ref Point3d startPt, ref Point3d endPt)
    {
      // pad needs no extension. For reflect and repeat the line is lengthened by whole copies of
      // itself until it covers every corner of bbox.
      if (SvgAttributes.spreadMethod.pad == spread)
        return (0);

      Vector3d a = endPt - startPt;
      double seg = a.Length;

      if (seg <= RhinoMath.ZeroTolerance)
        return (0); // degenerate gradient line - nothing to extend over

      // t is each corner's position in units of the segment: projection onto the line for linear,
      // distance divided by the radius for radial. Radial starts min_t at 0 because a distance is
      // never negative, so radial gradients are only extended outwards.
      double min_t = radial ? 0.0 : double.MaxValue;
      double max_t = double.MinValue;
      Point3d[] corners = bbox.GetCorners();
      int corner_count = corners.Length;

      for (int i = 0; corner_count > i; i++)
        {
        Vector3d v = corners[i] - startPt;
        double t = radial ? (v.Length / seg) : ((v * a) / (seg * seg));
        min_t = Math.Min(min_t, t);
        max_t = Math.Max(max_t, t);
        }

      // The 1e-9 absorbs rounding so a corner lying on a segment boundary does not add one more
      // copy. Example: start (0,0), end (10,0), box x −15..25 gives min_t −1.5 and max_t 2.5, so
      // two copies before and two after, count 5, start (−20,0) and end (30,0).
      int reps_before = Math.Max(0, (int)Math.Ceiling(-min_t - 1e-9));
      int reps_after = Math.Max(0, (int)Math.Ceiling(max_t - 1.0 - 1e-9));
      bool reflect = SvgAttributes.spreadMethod.reflect == spread;

      // With reflect, keep an even number of segments before the original
      // one so that the original 0..1 range keeps its direction.
      if (reflect && (1 == reps_before % 2))
        reps_before++;

      // A count below 2 means the box lies within the original 0..1 range.
      int count = reps_before + 1 + reps_after;
      if (2 > count)
        return (0); // bbox fits inside the 0..1 range - nothing to extend

      startPt = startPt - (double)reps_before * a;
      endPt = endPt + (double)reps_after * a;

      return (reflect ? (double)count : -(double)count);
    }

    /// <summary>
    /// Radial counterpart of LinearGradientVector, with the same order of attempts and parameter
    /// meanings. It also returns the focal radius as a fraction of the outer radius.
    /// </summary>
    private void RadialGradientVector(SvgGradient grad, BoundingBox bbox, BoundingBox localBBox, Transform xform, out Point3d startPt, out Point3d endPt, out double focalRatio)
    {
      SvgAttributes attrs = grad.attribs;

      bool has_geometry = attrs.CxIsSet && attrs.CyIsSet && attrs.RIsSet && !attrs.GradientCoordsInPercent;

      if (SvgAttributes.gradientUnits.userSpaceOnUse == attrs.GradientUnits && (has_geometry || HaveViewport))
        {
        // Percentages for r and fr are taken of the normalised diagonal √((w²+h²)/2). Example: a
        // 300×400 viewport gives about 353.55, so r "50%" is about 176.8.
        double viewLength = Math.Sqrt(((m_viewport_width * m_viewport_width) + (m_viewport_height * m_viewport_height)) * 0.5);
        double cx = UserSpaceCoordinate(attrs, "cx", attrs.CxIsSet, attrs.Cx, 0.5, m_viewport_width);
        double cy = UserSpaceCoordinate(attrs, "cy", attrs.CyIsSet, attrs.Cy, 0.5, m_viewport_height);
        double r = UserSpaceCoordinate(attrs, "r", attrs.RIsSet, attrs.R, 0.5, viewLength);
        double fr = UserSpaceCoordinate(attrs, "fr", attrs.FrIsSet, attrs.Fr, 0.0, viewLength);
        // SVG 2: the focal circle's radius, as a fraction of the outer radius.
        focalRatio = (0.0 < r) ? (fr / r) : 0.0;

        Transform m = GradientToDocument(attrs, false, localBBox, xform);
        MapRadialGradient(new Point3d(cx, -cy, 0), r, m, out startPt, out endPt);

        if (startPt.DistanceTo(endPt) > RhinoMath.ZeroTolerance)
          return;
        }

      // Bounding-box fallback: the unset centre and radius default to 0.5 of the box, so the
      // circle is inscribed in the unit square before mapping.
      double sCx = attrs.CxIsSet ? attrs.Cx : 0.5;
      double sCy = attrs.CyIsSet ? attrs.Cy : 0.5;
      double sR = attrs.RIsSet ? attrs.R : 0.5;
      // SVG default fr = 0
      focalRatio = (0.0 < sR) ? attrs.Fr / sR : 0.0;

      Transform mBBox = GradientToDocument(attrs, true, localBBox, xform);
      MapRadialGradient(new Point3d(sCx, -sCy, 0), sR, mBBox, out startPt, out endPt);

      if (startPt.DistanceTo(endPt) <= RhinoMath.ZeroTolerance)
        endPt = new Point3d(bbox.Max.X, startPt.Y, 0);
    }

    /// <summary>
    /// Returns the gradient with this id. A gradient referenced before it was reached in the walk
    /// is read here on demand from its element and then found in the list. Ids of other elements,
    /// or unknown ids, give null.
    /// </summary>
    private SvgGradient FindUrl(string url)
    {
      SvgGradient found = FindReadGradient(url);
      if (found != null)
        return (found);

      // A gradient referenced before its definition was read is read on demand
      // (it registers itself).
      XmlNode gradient_node = FindNodeById(url);
      int kind = GradientKind(gradient_node);
      if (kind < 0)
        return (null);

      Read_Gradient_Node(gradient_node, kind);
      return (FindReadGradient(url));
    }

    /// <summary>
    /// Case-insensitive linear search by id; the first match wins, and a null or empty url gives
    /// null.
    /// </summary>
    private SvgGradient FindReadGradient(string url)
    {
      if (string.IsNullOrEmpty(url))
        return (null);

      int gradient_count = gradients.Count();

      for (int gradient_index = 0; gradient_count > gradient_index; gradient_index++)
      {
        bool id_match = 0 == string.Compare(url, gradients[gradient_index].attribs.Id, StringComparison.OrdinalIgnoreCase);

        if (id_match)
          return (gradients[gradient_index]);
      }

      return (null);
    }

    /// <summary>
    /// 0 for linearGradient, 1 for radialGradient, -1 otherwise. LocalName is compared, so a
    /// namespace prefix does not matter.
    /// </summary>
    private static int GradientKind(XmlNode node)
    {
      if (null == node || XmlNodeType.Element != node.NodeType)
        return (-1);

      if ( 0 == string.Compare("linearGradient", node.LocalName, StringComparison.OrdinalIgnoreCase))
        return (0);

      if (0 == string.Compare("radialGradient", node.LocalName, StringComparison.OrdinalIgnoreCase))
        return (1);

      return (-1);
    }

    /// <summary>
    /// Follows href, or xlink:href when href is absent, to another gradient element. Only a local
    /// "#id" of at least one character is followed, and a target that is not a gradient gives null.
    /// </summary>
    private XmlNode GradientTemplate(XmlNode node)
    {
      XmlAttributeCollection attribs = node.Attributes;

      if (null == attribs)
        return (null);

      XmlNode href = attribs.GetNamedItem("href") ?? attribs.GetNamedItem("xlink:href");

      if ((null == href) || (null == href.Value))
        return (null);

      string value = href.Value.Trim();

      if ((2 > value.Length) || ('#' != value[0]))
        return (null);

      XmlNode template = FindNodeById(value.Substring(1));

      return (0 <= GradientKind(template)) ? template : null;
    }

    /// <summary>
    /// Only direct children named stop count.
    /// </summary>
    private static bool HasGradientStops(XmlNode node)
    {
      XmlNodeList children = node.ChildNodes;
      int children_count = children.Count;

      for (int i = 0; children_count > i; i++)
      {
        if (0 == string.Compare("stop", children[i].LocalName, StringComparison.OrdinalIgnoreCase))
          return (true);
      }

      return (false);
    }

    // Gradient paint servers may inherit stops and attributes from another
    // gradient via href. Follow the href chain, copying attributes this
    // gradient does not set itself onto a copy of the node (geometry only from
    // templates of the same gradient type), and find the first node that has
    // stops. The shared <defs> node itself is never changed.
    private XmlNode InheritGradientTemplate(XmlNode node, out XmlNode stopsNode)
    {
      // The node's own stops take priority, so templates are searched for stops only when it has
      // none.
      stopsNode = HasGradientStops(node) ? node : null;
      XmlNode current_template = GradientTemplate(node);

      if (null == current_template)
        return (node);

      // A shallow clone copies the attributes but not the stop children; stops are read later from
      // stopsNode.
      var clone = node.CloneNode(false) as XmlElement;

      if (null == clone)
        return (node);

      // The visited set ends a circular chain: for A → B → A the loop stops when A comes round
      // again.
      var visited = new HashSet<XmlNode>() { node };

      while ( null != current_template && visited.Add(current_template) )
      {
        // The kind is compared with the original node, not the previous link, so geometry passes
        // only between gradients of the same kind anywhere along the chain.
        bool same_gradient_type = GradientKind(current_template) == GradientKind(node);

        CopyMissingAttributes( current_template, clone, s_gradient_template_attributes );

        if ( same_gradient_type )
          CopyMissingAttributes( current_template, clone, (GradientKind(node) == 0)? s_linear_template_attributes : s_radial_template_attributes );

        if ( null == stopsNode && HasGradientStops(current_template) )
          stopsNode = current_template;

        current_template = GradientTemplate(current_template);
      };

      return (clone);
    }

    /// <summary>
    /// Copies only attributes the target lacks. Because nearer templates are visited first, the
    /// closest value along the href chain wins.
    /// </summary>
    private static void CopyMissingAttributes(XmlNode from, XmlElement to, string[] names)
    {
      XmlAttributeCollection attribs = from.Attributes;

      if (null == attribs)
        return;

      int names_count = names.Length;

      for (int i = 0; names_count > i; i++)
      {
        XmlNode attribute = attribs.GetNamedItem(names[i]);

        if ((null != attribute) && !to.HasAttribute(names[i]))
          to.SetAttribute(names[i], attribute.Value);
      }
    }

    /// <summary>
    /// Looks up an element by id in the loaded document. The index is built over the whole tree on
    /// the first call and never rebuilt, so it reflects m_xml_doc as loaded.
    /// </summary>
    private XmlNode FindNodeById(string id)
    {
      if (string.IsNullOrEmpty(id) || null == m_xml_doc)
        return (null);

      if (null == m_nodes_by_id)
      {
        m_nodes_by_id = new Dictionary<string, XmlNode>();
        IndexNodeIds(m_xml_doc.DocumentElement);
      };

      XmlNode node;
      return (m_nodes_by_id.TryGetValue(id, out node)) ? node : null;
    }

    /// <summary>
    /// Depth-first walk from the document element. For duplicate ids the first element in document
    /// order is kept. Keys use the dictionary's default comparer, so ids are matched with case.
    /// </summary>
    private void IndexNodeIds(XmlNode node)
    {
      if (null == node || XmlNodeType.Element != node.NodeType)
        return;

      XmlAttributeCollection attribs = node.Attributes;
      XmlNode id_node = (null == attribs) ? null : attribs.GetNamedItem("id");

      if ((null != id_node) && !string.IsNullOrEmpty(id_node.Value) && !m_nodes_by_id.ContainsKey(id_node.Value))
        m_nodes_by_id.Add(id_node.Value, node);

      XmlNodeList children = node.ChildNodes;
      int children_count = children.Count;

      for (int i = 0; children_count > i; i++)
        IndexNodeIds(children[i]);
    }

    /// <summary>
    /// Returns the parsed clip path for an id, or null. A null entry is stored before reading, so a
    /// reference back to this id while it is being collected gets null instead of recursing. That
    /// entry stays for every failure (missing element, not a clipPath, objectBoundingBox units, no
    /// loops), so later references return null without reading again.
    /// </summary>
    private SvgClipPath ReadClipPath(string id)
    {
      SvgClipPath cached;
      if (m_clip_paths.TryGetValue(id, out cached))
        return (cached);

      // Catch back-references while the definition is still being collected
      m_clip_paths[id] = null;

      XmlNode node = FindNodeById(id);
      if ((null == node) || (0 != string.Compare("clipPath", node.LocalName, StringComparison.OrdinalIgnoreCase)))
        return (null);

      XmlAttributeCollection def_attribs = node.Attributes;
      XmlNode units = (null == def_attribs) ? null : def_attribs.GetNamedItem("clipPathUnits");
      if ((null != units) && 0 == string.Compare("objectBoundingBox", units.Value.Trim(), StringComparison.OrdinalIgnoreCase))
        {
        RhinoApp.WriteLine(Localization.LocalizeString("SVG import: clip path \"{0}\" uses clipPathUnits=\"objectBoundingBox\", which is not supported.  The object was not clipped.", 26), id);
        return (null);
        }

      // The clip-rule on the clipPath element sets the starting rule; a child with evenodd can
      // switch it on but nothing switches it off.
      var clip = new SvgClipPath()
        {
        EvenOdd = ReadSvgAttributes(def_attribs).ClipRuleEvenOdd
        };

      // clipPath children must not inherit paint/transform context from wherever the
      // definition happens to be read, and a clipPath needs no shapes of its own
      var saved_stack = new List<SvgAttributes>(m_attribs_stack);
      bool saved_clip = m_reading_clip_path;
      // Clearing the stack means the children see only their own attributes. The finally block
      // restores the saved stack and flag even if reading throws.
      m_attribs_stack.Clear();
      m_reading_clip_path = true;
      try
        {
        CollectClipLoops(node, clip);
        }
      finally
        {
        m_reading_clip_path = saved_clip;
        m_attribs_stack.Clear();
        m_attribs_stack.AddRange(saved_stack);
        }

      if (0 == clip.Loops.Count)
        return (null);

      m_clip_paths[id] = clip;
      return (clip);
    }

    // Children in SVG space with no transforms applied. Used only to collect clipPath defs
    private void CollectClipLoops(XmlNode clipNode, SvgClipPath clip)
    {
      // Reads each element child of a clipPath into closed loops in the clip path's own
      // coordinates; each child's own transform is already applied by its reader. A use child is
      // replaced by the element it references, and the use element's own transform and x/-y offset
      // are applied after reading.
      XmlNodeList children = clipNode.ChildNodes;
      int child_count = children.Count;
      for (int i = 0; child_count > i; i++)
        {
        XmlNode child = children[i];
        if (XmlNodeType.Element != child.NodeType)
          continue;

        // <use> clips follow the xlink/x/y/transform contract like for any other shape
        XmlNode child_node = child;
        Transform extra_transform = Transform.Identity;
        if (0 == string.Compare("use", child.LocalName, StringComparison.OrdinalIgnoreCase))
          {
          SvgAttributes use_attribs = ReadSvgAttributes(child.Attributes);
          if (String.IsNullOrEmpty(use_attribs.Xlink) || ('#' != use_attribs.Xlink[0]))
            continue;

          child_node = FindNodeById(use_attribs.Xlink.Substring(1));
          if (null == child_node)
            continue;

          // Applied to each curve's points, the use element's transform acts first and the x/-y
          // translation second.
          extra_transform = Transform.Translation(use_attribs.X, -use_attribs.Y, 0) * use_attribs.Xform;
          }

        // m_reading_clip_path is set, so the shape readers return their curves unclipped and
        // unfilled.
        List<SvgRhinoObject> list = ReadNode(child_node);
        if (null == list)
          continue;

        int list_count = list.Count;
        for (int k = 0; list_count > k; k++)
          {
          // Clip shapes are loops; images, gradients, and text are not.
          if (!(list[k].Object is Curve curve) || !curve.IsValid)
            continue;
          if ((null != list[k].SvgAttribs) && list[k].SvgAttribs.ClipRuleEvenOdd)
            clip.EvenOdd = true;

          // MakeClosed is tried first. If it fails, a straight segment from end to start is
          // appended in a polycurve, and if that is still not closed the curve is dropped.
          if (!curve.IsClosed && !curve.MakeClosed(m_model_absolute_tolerance))
            {
            var loop = new PolyCurve();
            loop.Append(curve);
            loop.Append(new LineCurve(curve.PointAtEnd, curve.PointAtStart));
            if (!loop.IsClosed)
              continue;
            curve = loop;
            }

          if (extra_transform.IsValid && !extra_transform.IsIdentity)
            curve.Transform(extra_transform);

          clip.Loops.Add(curve);
          }
        }
    }

    /// <summary>
    /// Clips the curves by each clip-path reference in turn, so several clips intersect. A
    /// reference that cannot be read is skipped and leaves the shape unclipped by it. Empty input
    /// or no references returns the curves unchanged.
    /// </summary>
    private List<Curve> ApplyClipPaths(List<Curve> curves, SvgAttributes attribs)
    {
      List<SvgAttributes.SvgClipReference> clip_ids = attribs.ClipPaths;
      if ((null == clip_ids) || (0 == clip_ids.Count) || (null == curves) || (0 == curves.Count))
        return (curves);

      // Any fill other than "none" makes the shape count as filled, which changes how ClipCurves
      // rebuilds closed regions.
      bool filled = 0 != attribs.FillColorIsSet;  // hatched fill or "none"

      int clip_count = clip_ids.Count;
      for (int clips = 0; clip_count > clips; clips++)
        {
        SvgClipPath clip = ReadClipPath(clip_ids[clips].Id);
        if (null == clip)
          continue;

        curves = ClipCurves(curves, clip, clip_ids[clips].Xform, filled);
        if (0 == curves.Count)
          break;  // nothing renders. A later clip's empty definition must not bring it back
        }

      return (curves);
    }

    /// <summary>
    /// Clips curves to one clip region. Pieces of each curve inside the region are kept. For a
    /// filled shape, the pieces of the clip loops that lie inside the shape's closed curves are
    /// added too, so the joined result is closed again. Example: a filled square 0..10 clipped by a
    /// circle of radius 5 at (10,10) keeps the top edge x 5..10 and right edge y 5..10, plus the
    /// quarter arc between them, which join into a closed quarter disc.
    /// </summary>
    private List<Curve> ClipCurves(List<Curve> curves, SvgClipPath clip, Transform xform, bool filled)
    {
      bool apply_transform = xform.IsValid && !xform.IsIdentity;

      // Each clip uses its own copy of the geometry, as the transform and join
      // below mutate what they are given
      var loops = new List<Curve>(clip.Loops.Count);
      int loop_count = clip.Loops.Count;
      for (int i = 0; loop_count > i; i++)
        {
        // Loops are duplicated so the transform and the later join never change the cached clip
        // definition.
        Curve loop = clip.Loops[i].DuplicateCurve();
        if (apply_transform)
          loop.Transform(xform);
        loops.Add(loop);
        }

      // Keep the pieces of each curve that lie inside the clip region
      var inside = new List<Curve>();

      int curve_count = curves.Count;
      for (int i = 0; curve_count > i; i++)
        inside.AddRange(PiecesInside(curves[i], loops, clip.EvenOdd));

      // For filled shapes the parts of the clip boundary that lie inside the
      // shape close the clipped region
      if (filled)
        {
        // Only closed input curves can bound a region, so open ones are left out of the inside
        // test for clip loops, and that test uses the nonzero rule.
        var closed = curves.Where(c => ((null != c) && c.IsClosed)).ToList();
        if (0 < closed.Count)
          {
          loop_count = loops.Count;
          for (int i = 0; loop_count > i; i++)
            inside.AddRange(PiecesInside(loops[i], closed, false));
          }
        }

      if (0 == inside.Count)
        return (new List<Curve>());

      // If joining yields nothing, the unjoined pieces are kept.
      Curve[] joined = Curve.JoinCurves(inside, m_model_absolute_tolerance);
      var result = ((null == joined) || (0 == joined.Length)) ? inside : joined.ToList();

      // Runs backwards so RemoveAt does not shift entries not yet visited. Invalid pieces and
      // pieces no longer than the tolerance are removed, and the rest have their short segments
      // removed.
      for (int i = result.Count - 1; 0 <= i; i--)
        {
        Curve c = result[i];
        if ((null == c) || !c.IsValid || (c.GetLength() <= m_model_absolute_tolerance))
          result.RemoveAt(i);
        else
          c.RemoveShortSegments(m_model_absolute_tolerance);
        }

      return (result);
    }

    // The pieces of one curve that are inside or on the region, splitting at
    // every place it crosses the region's boundary
    private List<Curve> PiecesInside(Curve curve, List<Curve> region, bool evenOdd)
    {
      var pieces = new List<Curve>();

      if ((null == curve) || !curve.IsValid)
        return (pieces);

      // Gathers split parameters from every intersection with every region curve. Overlaps
      // contribute both ends (ParameterA and OverlapA.T1), so the overlapping stretch becomes its
      // own piece.
      var params_list = new List<double>();

      int region_count = region.Count;
      for (int r = 0; region_count > r; r++)
        {
        CurveIntersections hit = Intersection.CurveCurve(curve, region[r],
          m_model_absolute_tolerance, m_model_absolute_tolerance);

        if (null != hit)
          {
          foreach (IntersectionEvent e in hit)
            {
            params_list.Add(e.ParameterA);

            // Overlaps also split at their end
            if (e.IsOverlap)
              params_list.Add(e.OverlapA.T1);
            }
          }
        }

      // With no intersections the whole curve is on one side, so its mid-domain point decides
      // whether a duplicate is kept.
      if (0 == params_list.Count)
        {
        // Untouched by the region - either wholly inside or wholly outside
        if (PointInRegion(curve.PointAt(curve.Domain.Mid), region, evenOdd))
          pieces.Add(curve.DuplicateCurve());

        return (pieces);
        }

      // Curve.Split takes its parameters in increasing order.
      params_list.Sort();
      Curve[] split = curve.Split(params_list);
      if ((null == split) || (0 == split.Length))
        return (pieces);

      int split_count = split.Length;
      for (int piece_index = 0; split_count > piece_index; piece_index++)
        {
        Curve piece = split[piece_index];
        if ((null == piece) || !piece.IsValid)
          continue;
        // Pieces no longer than the tolerance are dropped before the inside test, since their
        // midpoints say little about the region.
        if (piece.GetLength() <= m_model_absolute_tolerance)
          continue;

        if (PointInRegion(piece.PointAt(piece.Domain.Mid), region, evenOdd))
          pieces.Add(piece);
        }

      return (pieces);
    }

    /// <summary>
    /// Decides fill membership from closed region curves that strictly contain the point. crossings
    /// counts them for even-odd. winding adds −1 for each clockwise curve and +1 for each other
    /// one, for nonzero. Example: a point inside two nested counter-clockwise loops has crossings 2
    /// and winding 2, so it is outside under even-odd but inside under nonzero. If the inner loop
    /// is clockwise instead, winding is 0 and the point is outside under both rules.
    /// </summary>
    private bool PointInRegion(Point3d point, List<Curve> region, bool evenOdd)
    {
      int crossings = 0;
      int winding = 0;

      int region_count = region.Count;
      for (int r = 0; region_count > r; r++)
        {
        Curve c = region[r];
        if ((null == c) || !c.IsClosed)
          continue;

        if (PointContainment.Inside == c.Contains(point, Plane.WorldXY, m_model_absolute_tolerance))
          {
          crossings++;
          winding += (-1 == (int)(c.ClosedCurveOrientation(Plane.WorldXY))) ? -1 : 1;
          }
        }

      return (evenOdd ? (crossings % 2 != 0) : (winding != 0));
    }

    /// <summary>
    /// Turns a shape's curves into output objects. It applies clip paths, then builds fill geometry
    /// per ObjectType, then adds stroke curves with their own attributes. Returns null when
    /// clipping leaves nothing. attribs is passed by reference, and a fill cleared here is cleared
    /// for the caller too.
    /// </summary>
    private List<SvgRhinoObject> CreateObjectList(List<Curve> curves, ref SvgAttributes attribs)
    {
      if ((null == curves) || (null == attribs))
        return (null);

      // While a clipPath definition is read, its shapes are only collected
      // as curves; they are neither clipped nor filled.
      if (m_reading_clip_path)
        {
        var clip_def_list = new List<SvgRhinoObject>(curves.Count);
        foreach (var clip_curve in curves)
          {
          if (null != clip_curve)
            {
            clip_def_list.Add(
              new SvgRhinoObject()
              {
              Object = clip_curve,
              Attribs = new ObjectAttributes(),
              SvgAttribs = attribs
              }
            );
            }
          }
        return (clip_def_list);
        }

      curves = ApplyClipPaths(curves, attribs);

      if ((null == curves) || (0 == curves.Count))
        return (null);

      var object_list = new List<SvgRhinoObject>(curves.Count);

      var geometry = new List<GeometryBase>();
      bool create_material = false;
      bool geometry_is_curve = false;

      // A fill that points to a gradient with zero stops paints nothing, so the shape is treated
      // as unfilled. A url that finds no gradient leaves the fill as it was.
      if ((0 != attribs.FillColorIsSet)
      && !string.IsNullOrEmpty(attribs.FillUrl)
      && FindUrl(attribs.FillUrl) is SvgGradient fill_def
      && fill_def.HasNoStops)
        attribs.FillColorIsSet = 0;

      if (0 != attribs.FillColorIsSet)
        {
        switch (m_options.ObjectType)
          {
          case (1):
            {
            bool has_fill_gradient = !String.IsNullOrEmpty(attribs.FillUrl);

            // One call gets all curves, so the loops of a multi-contour shape are handed to
            // Hatch.Create together.
            Hatch[] hatches = Hatch.Create(curves, m_solid_hatch_index, m_solid_hatch_rotation, m_solid_hatch_scale, m_model_absolute_tolerance);
            if (null != hatches)
              geometry.AddRange(hatches);

            if (0 == geometry.Count)
            {
              // No hatch could be made from the curves; try again from their union
              var union = Curve.CreateBooleanUnion(curves, m_model_absolute_tolerance);
              if (null != union)
              {
                hatches = Hatch.Create(union, m_solid_hatch_index, m_solid_hatch_rotation, m_solid_hatch_scale, m_model_absolute_tolerance);
                if (null != hatches)
                  geometry.AddRange(hatches);
              }
            }

            // Plain color fills are finished here; their color comes from the object attributes.
            if (!has_fill_gradient)
              break;

            var overrideGrad = FindUrl(attribs.FillUrl);
            if (null == overrideGrad)
              break;

            // At this point geometry contains only hatches, one gradient per hatch.
            int geometry_count = geometry.Count();

            for (int geometry_index = 0; geometry_count > geometry_index; geometry_index++)
            {
              var hatch = geometry[geometry_index] as Hatch;

              if (null == hatch)
                continue;

              var localBBox = hatch.GetBoundingBox(true);
              // A solid gradient (one stop, or radial with radius 0) keeps the plain hatch fill.
              // CreateObjectAttributes may take the gradient's solid color as the object color.
              if (overrideGrad.IsSolid(out _))
                continue;

              // Gradient geometry is described in the SVG coordinate system of
              // the use site and is mapped with attribs.Xform into document space.

              Transform src = attribs.Xform;
              // paintSpaceBBox is the hatch box taken back through the inverse of attribs.Xform,
              // giving the shape's extent in the use site's SVG coordinates (y still negated) for
              // bounding-box units. When the transform is identity or not invertible, src becomes
              // identity and the document box is used.
              BoundingBox paintSpaceBBox = localBBox;

              if (src.IsValid && !src.IsIdentity && src.TryGetInverse(out Transform toDocument))
              {
                var paintSpaceHatch = hatch.Duplicate() as Hatch;

                if (null != paintSpaceHatch && paintSpaceHatch.Transform(toDocument))
                  paintSpaceBBox = paintSpaceHatch.GetBoundingBox(true);
              }
              else
              {
                src = Transform.Identity;
              }

              // Normalised stops run strictly upwards from 0 to 1. Example of the alpha scaling
              // below: stop alpha 255, opacity 0.5 and fill-opacity 0.5 give round(0.25 × 255) =
              // 64.
              var cached = overrideGrad.NormalizedOffsets();
              int cachedCount = cached.Count;
              // Each stop color carries the object opacity and the fill opacity
              var col_list = new List<ColorStop>(cachedCount);
              for (int i = 0; cachedCount > i; i++)
                col_list.Add(new ColorStop(OpacityColor(cached[i].color, attribs.Opacity * attribs.FillOpacity), cached[i].t));

              var gradient = new ColorGradient();

              if (1 == overrideGrad.gradtype)
              {
                gradient.GradientType = GradientType.Radial;

                RadialGradientVector(overrideGrad, localBBox, paintSpaceBBox, src, out Point3d startPt, out Point3d endPt, out double focalRatio);

                // A focal radius is modelled by holding the first stop color
                // from the center out to focalRatio and compressing the stops
                // into the rest of the radius.
                if ((0.0 < focalRatio) && (focalRatio < 1.0) && (0 < col_list.Count))
                  {
                  // Example: focalRatio 0.25 with stops red at 0 and blue at 1 becomes red at 0,
                  // red at 0.25 and blue at 1.
                  var fcol_list = new List<ColorStop>() { new ColorStop(col_list[0].Color, 0) };
                  foreach (ColorStop cs in col_list)
                    fcol_list.Add(new ColorStop(cs.Color, (focalRatio + cs.Position * (1.0 - focalRatio))));
                  col_list = fcol_list;
                }

                // Here localBBox is the hatch's document-space box, the same space as startPt and
                // endPt. The returned value is passed to gradient.Repeat.
                gradient.Repeat = SpreadGradient(overrideGrad.attribs.SpreadMethod, true, localBBox, ref startPt, ref endPt);
                gradient.StartPoint = startPt;
                gradient.EndPoint = endPt;
              }
              else
              {
                gradient.GradientType = GradientType.Linear;

                LinearGradientVector(overrideGrad, localBBox, paintSpaceBBox, src, out Point3d startPt, out Point3d endPt);

                gradient.Repeat = SpreadGradient(overrideGrad.attribs.SpreadMethod, false, localBBox, ref startPt, ref endPt);
                gradient.StartPoint = startPt;
                gradient.EndPoint = endPt;
              }

              gradient.SetColorStops(col_list);
              hatch.SetGradientFill(gradient);
            }
            break;
            }

          // Planar breps are filled faces, and create_material asks CreateObjectAttributes to
          // attach a material made from the fill color and opacity.
          case (2):
            {
            Brep[] breps = Brep.CreatePlanarBreps(curves, m_model_absolute_tolerance);
            if (null != breps)
              geometry.AddRange(breps);
            create_material = true;
            break;
            }

          default:
            // Any other object type keeps the curves, so the fill affects only the object color.
            geometry.AddRange(curves);
            geometry_is_curve = true;
            break;
          };
        }
      else
        {
        geometry.AddRange(curves);
        geometry_is_curve = true;
        };

      // One attribute set is shared by all fill geometry of this shape.
      ObjectAttributes object_attribs = CreateObjectAttributes( attribs, create_material);

      ObjectAttributes stroke_attribs = null;

      // A stroke needs a set, non-zero width and must not be "none". When the fill produced
      // hatches or breps, the curves are added too, so a filled and stroked shape yields both its
      // fill and its outline.
      if ((attribs.StrokeWidthIsSet) && (0 != attribs.StrokeWidth) && !attribs.StrokeIsNone)
        {
        if (!geometry_is_curve)
          geometry.AddRange(curves);

        stroke_attribs = object_attribs.Duplicate();
        // Each stroke gets its own copy of the default linetype, so setting
        // its width does not change the document's shared linetype.
        if (null != m_rhino_doc.Linetypes.FindIndex(-1))
          {
          var stroke_linetype = m_rhino_doc.Linetypes.FindIndex(-1).DuplicateLinetype();
          // The linetype width is the SVG width times the transform's area scale. Example:
          // stroke-width 2 under scale(3) gives 6, and under scale(4,1) gives 2 × 2 = 4.
          stroke_linetype.Width = attribs.StrokeWidth * XformScale(attribs.Xform);
          // Width units follow the model units only when the document has a unit system.
          if (m_rhino_doc.ModelUnitSystem != UnitSystem.None)
            stroke_linetype.WidthUnits = m_rhino_doc.ModelUnitSystem;
          // SVG defaults: miter joins, butt caps
          stroke_linetype.LineJoinStyle = (attribs.LineJoinIsSet ? attribs.LineJoin : LineJoinStyle.Miter);
          stroke_linetype.LineCapStyle = (attribs.LineCapIsSet ? attribs.LineCap : LineCapStyle.Flat);
          stroke_attribs.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
          stroke_attribs.SetCustomLinetype(stroke_linetype);
          }
        // An unset stroke color becomes black, and its alpha is scaled by opacity ×
        // stroke-opacity.
        stroke_attribs.ObjectColor = OpacityColor(attribs.StrokeColorIsSet ? attribs.StrokeColor : Color.Black, attribs.Opacity * attribs.StrokeOpacity);
        };

      int o_count = geometry.Count;
      for (int i = 0; o_count > i; i++)
        {
        // Curves get the stroke attributes when there is a stroke; hatches and breps keep the fill
        // attributes.
        var geom = geometry[i] as Curve;
        var svgRhinoObject = new SvgRhinoObject()
          {
          Object = geometry[i],
          Attribs = (null != geom && null != stroke_attribs)?stroke_attribs: object_attribs
          };
        object_list.Add(svgRhinoObject);
        }


      return (object_list);
    }

    /// <summary>
    /// Attributes a gradient takes from any template in its href chain, whatever the template's
    /// kind.
    /// </summary>
    private readonly static string[] s_gradient_template_attributes = new string[]
    {
      "gradientUnits",
      "gradientTransform",
      "spreadMethod"
    };
    /// <summary>
    /// Geometry a linear gradient takes only from linear templates.
    /// </summary>
    private readonly static string[] s_linear_template_attributes = new string[]
    {
      "x1",
      "y1",
      "x2",
      "y2"
    };
    /// <summary>
    /// Geometry a radial gradient takes only from radial templates.
    /// </summary>
    private readonly static string[] s_radial_template_attributes = new string[]
    {
      "cx",
      "cy",
      "r",
      "fx",
      "fy",
      "fr"
    };
    // CSS generic font families and the installed fonts used for them
    private readonly static Dictionary<string, string> m_generic_font_families =
      new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
      { "serif", "Times New Roman" },
      { "sans-serif", "Arial" },
      { "monospace", "Courier New" },
      { "cursive", "Comic Sans MS" },
      { "fantasy", "Impact" },
      { "system-ui", "Arial" }
    };

    /// <summary>
    /// Builds a circle at (cx, -cy) with radius r from the merged attributes, applies the merged
    /// transform unless it is identity, and passes the curve on. An invalid circle yields null.
    /// </summary>
    protected List<SvgRhinoObject> Read_circle_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      var c = new Circle(new Point3d(attribs.Cx, -attribs.Cy, 0), attribs.R);
      if (c.IsValid)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            c.Transform(attribs.Xform);
          };

                    var curve_list = new List<Curve>() { c.ToNurbsCurve() };
                    return (CreateObjectList(curve_list, ref attribs));
      }

      return (null);

    }

    /// <summary>
    /// Clip paths are not read where they appear. ReadClipPath reads them by id when an element
    /// references one, so the walk only skips them here.
    /// </summary>
    protected bool Read_clipPath_Node(XmlNode node) { return (true); }
    protected bool Read_cursor_Node(XmlNode node) { return (true); }

    /// <summary>
    /// Multiplies the transforms on the stack from outermost to innermost, skipping invalid and
    /// identity entries.
    /// </summary>
    private Transform InheritedXform()
    {
      Transform inherited = Transform.Identity;

      foreach (var attribs in m_attribs_stack)
      {
        if (null != attribs)
          if (attribs.Xform.IsValid)
            if (!attribs.Xform.IsIdentity)
              inherited *= attribs.Xform;
      }

      return (inherited);
    }

    /// <summary>
    /// Reads each defs child with the current stack. Children that yield objects and have an id
    /// become an instance definition named by that id, with its origin at the document origin.
    /// Children without an id, or that yield nothing, add no definition, but reading them still
    /// registers gradients and style rules. The stack transform in effect here is stored per id so
    /// Read_use_Node can undo it.
    /// </summary>
    protected bool Read_defs_Node(XmlNode node)
    {
      XmlNodeList children = node.ChildNodes;

      if (0 == children.Count)
        return (false);

      // Children of <defs> only instantiate when used, so their geometry
      // keeps the transform of the stack at definition time
      Transform inherited = InheritedXform();

      int children_count = children.Count;

      for (int i = 0; children_count > i; i++)
        {
        SvgAttributes children_attribs = GetStackedSvgAttributes(children[i].Attributes);

        List<SvgRhinoObject> list = ReadNode(children[i]);

        if ((null == list) || (0 >= list.Count))
          continue;

        if (string.IsNullOrEmpty(children_attribs.Id))
          continue;

        int o_count = list.Count;

        var document_geometry = new List<GeometryBase>(o_count);
        var document_attribs = new List<ObjectAttributes>(o_count);

        for (int j = 0; o_count > j; j++)
        {
          ObjectAttributes attribs = list[j].Attribs;
          GeometryBase instance_geometry = list[j].Object;

          // A use element inside defs yields a reference rather than geometry. It becomes nested
          // instance-reference geometry with the same transform.
          if (null == instance_geometry && Guid.Empty != list[j].InstanceDefId)
          {
            InstanceReferenceGeometry instance_reference =
              new InstanceReferenceGeometry(list[j].InstanceDefId, list[j].InstanceRefXform);
            if (null != instance_reference)
              instance_geometry = instance_reference;
          }

          if ((null != instance_geometry) && (null != attribs))
          {
            document_geometry.Add(instance_geometry);
            document_attribs.Add(attribs);
          }
        }

        // Only a non-negative index records the definition-time transform, so a failed Add leaves
        // no entry for the use reader.
        int def_index = m_rhino_doc.InstanceDefinitions.Add(children_attribs.Id, null, Point3d.Origin, document_geometry, document_attribs);
        if (0 <= def_index)
          m_definition_xforms[children_attribs.Id] = inherited;
        }

      return (true);
    }

    protected bool Read_desc_Node(XmlNode node) { return (true); }
    protected bool Read_discard_Node(XmlNode node) { return (true); }

    /// <summary>
    /// Builds an axis-aligned ellipse centred at (cx, -cy) with radii rx and ry, transforms it
    /// unless the transform is identity, and passes it on. An invalid curve yields null.
    /// </summary>
    protected List<SvgRhinoObject> Read_ellipse_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      var ellipse = new Ellipse(new Plane(new Point3d(attribs.Cx, -attribs.Cy, 0), Vector3d.XAxis, Vector3d.YAxis), attribs.Rx, attribs.Ry);

      NurbsCurve ellipse_curve = ellipse.ToNurbsCurve();
      if (ellipse_curve.IsValid)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            ellipse_curve.Transform(attribs.Xform);
          };

          var curve_list = new List<Curve>() { ellipse_curve } ;
          return (CreateObjectList(curve_list, ref attribs));
        }
        return (null);

    }

    protected bool Read_fe_Node(XmlNode node) { return (true); }
    protected bool Read_filter_Node(XmlNode node) { return (true); }
    protected bool Read_foreignObject_Node(XmlNode node) { return (true); }

    private void AddGroupToAttributes(ref SvgAttributes attribs)
    {
      // Make a group to store this stuff in, and add the correct
      // group to the object attributes. Elements without an id get
      // a generated group name that is not used yet.
      int group_index;
      // With an id, any existing group of that name is reused. Without one, generated names are
      // tried with the counter until Find reports none, and a group is then added. The new index
      // is appended to attribs.GroupIndexes, so nested groups accumulate indices.
      string group_name = attribs.Id;
      if (string.IsNullOrEmpty(group_name))
        {
        group_name = string.Format("Group{0}", m_generic_group_index++);
        group_index = m_rhino_doc.Groups.Find(group_name);
        while (-2147483647 != group_index)
          {
          group_name = string.Format("Group{0}", m_generic_group_index++);
          group_index = m_rhino_doc.Groups.Find(group_name);
          }
        }
      else
        group_index = m_rhino_doc.Groups.Find(group_name);

      if (-2147483647 == group_index)
        group_index = m_rhino_doc.Groups.Add(group_name);

      if (-2147483647 != group_index)
        {
        var group_list = new List<int>();
        if ((null != attribs.GroupIndexes) && (0 != attribs.GroupIndexes.Length))
          group_list.AddRange(attribs.GroupIndexes);

        group_list.Add(group_index);

        attribs.GroupIndexes = group_list.ToArray();
        };
    }

    /// <summary>
    /// Reads the group's own attributes unmerged and pushes them, so each child merges the full
    /// stack. With RetainGrouping the group index is added first, so it is part of what the
    /// children are read with. The entry is popped after all children are read.
    /// </summary>
    protected List<SvgRhinoObject> Read_g_Node(XmlNode node)
    {
      SvgAttributes attribs = ReadSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      if (m_options.RetainGrouping)
        AddGroupToAttributes(ref attribs);

      m_attribs_stack.Add(attribs);

      XmlNodeList childlist= node.ChildNodes;
      int childlist_count = childlist.Count;
      var n_list = new List<SvgRhinoObject>();

      for (int i = 0; childlist_count > i; i++)
        {
        m_display_order++;
        List<SvgRhinoObject> list = ReadNode(childlist[i]);

        if ((null != list) && (0 < list.Count))
          n_list.AddRange(list);
        }

      m_attribs_stack.RemoveAt(m_attribs_stack.Count - 1); // pop off the attribs stack

      return (n_list);

    }
    protected bool Read_hatch_Node(XmlNode node) { return (true); }
    protected bool Read_hatchpath_Node(XmlNode node) { return (true); }
    protected bool Read_iframe_Node(XmlNode node) { return (true); }
    protected bool Read_image_Node(XmlNode node) { return (true); }

    /// <summary>
    /// Builds the segment (x1,-y1)–(x2,-y2), transforms it unless identity, and passes it on. An
    /// invalid line yields null.
    /// </summary>
    protected List<SvgRhinoObject> Read_line_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      var line = new LineCurve(new Line(new Point3d(attribs.X1, -attribs.Y1, 0), new Point3d(attribs.X2, -attribs.Y2, 0)));

      if (line.IsValid)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            line.Transform(attribs.Xform);
          };

        var curve_list = new List<Curve>() { line } ;
        return (CreateObjectList(curve_list, ref attribs));
        }

      return (null);

    }

    /// <summary>
    /// Reads a gradient element once per id. Template attributes are merged in, and the stops come
    /// from the node or its nearest template with stops. The attributes are read as a gradient
    /// node, so coordinates may be percentages and are flagged as such. The result is appended to
    /// gradients. gradientType is 0 for linear and 1 for radial.
    /// </summary>
    protected bool Read_Gradient_Node(XmlNode node, int gradientType)
    {
      XmlNode id_node = (null == node.Attributes) ? null : node.Attributes.GetNamedItem("id");
      if (null != id_node)
      {
        if (null != FindReadGradient(id_node.Value))
          return (true);  // reachable through several groupings - define once
      }

      // Attribute priority follows SVG XML inheritance: start at the most
      // derived gradient node, then fill still-missing attributes from directly
      // or indirectly referenced gradient templates. Circular template chains
      // are detected and stopped.
      XmlNode stopsNode;
      XmlNode effective_node = InheritGradientTemplate(node, out stopsNode);
      SvgAttributes attribs = ReadSvgAttributes(effective_node.Attributes, flipY: true, gradientNode: true);

      // When neither the node nor any template has stops, the node's own (stopless) children are
      // scanned, which gives a gradient with no stops.
      var childlist = ((null != stopsNode) ? stopsNode : node).ChildNodes;
      int childlist_count = childlist.Count;
      var offsets = new List<SvgGradientOffset>(childlist_count);

      for (int i = 0; childlist_count > i; i++)
      {
        var child_node = childlist[i];
        if (0 == string.Compare("stop", child_node.LocalName, StringComparison.OrdinalIgnoreCase))
          {
          double stopOffset = double.NaN;
          Color stopColor = Color.Black;
          ReadGradientStop(child_node, ref stopOffset, ref stopColor);
          if (double.IsNaN(stopOffset))
            stopOffset = 0.0; // SVG stop-offset absent defaults to 0
          offsets.Add(new SvgGradientOffset(stopOffset, stopColor));
          }
      }

      gradients.Add(new SvgGradient(attribs, offsets, gradientType));

      return (true);
    }

    /// <summary>
    /// Applies a stop's attributes in document order, so a later attribute overrides an earlier one
    /// of the same meaning. stop-opacity is then clamped to 0..1 and multiplies the color's alpha.
    /// Example: alpha 128 with stop-opacity 0.5 gives 64.
    /// </summary>
    private void ReadGradientStop(XmlNode stop, ref double offset, ref Color color)
    {
      XmlAttributeCollection stopAttribs = stop.Attributes;

      if (null == stopAttribs)
        return;

      double opacity = 1.0;
      int attrib_count = stopAttribs.Count;

      for (int i = 0; attrib_count > i; i++)
        SetGradientStopProperty(stop, stopAttribs[i].Name, stopAttribs[i].Value, ref offset, ref color, ref opacity);

      if (1.0 != opacity)
        color = Color.FromArgb((int)Math.Round(Math.Max(0.0, Math.Min(1.0, opacity)) * color.A), color.R, color.G, color.B);
    }

    /// <summary>
    /// Resolves currentColor by walking up the ancestors for a color value (attribute or style).
    /// inherit and currentColor continue at the parent, and when no ancestor sets one the result is
    /// black.
    /// </summary>
    private Color CurrentColor(XmlNode node)
    {
      while ((null != node) && (XmlNodeType.Element == node.NodeType))
      {
        string colorValue = PresentationValue(node, "color");

        if (null != colorValue)
        {
          return (0 == string.Compare("inherit", colorValue, StringComparison.OrdinalIgnoreCase) || 0 == string.Compare("currentColor", colorValue, StringComparison.OrdinalIgnoreCase)) ? CurrentColor(node.ParentNode) : ConvertColor(colorValue);
        }

        node = node.ParentNode;
      }

      return (Color.Black);
    }

    /// <summary>
    /// Resolves stop-color inherit from the stop's parent element. inherit there goes one level
    /// further up, currentColor resolves at the parent, and an unset value gives black.
    /// </summary>
    private Color InheritedStopColor(XmlNode stop)
    {
      XmlNode parent = (null == stop) ? null : stop.ParentNode;

      if ((null == parent) || (XmlNodeType.Element != parent.NodeType))
        return (Color.Black);

      // An inherited stop color comes from the containing element, and
      // currentColor resolves in that element's context.
      string value = PresentationValue(parent, "stop-color");

      if (null == value || 0 == string.Compare("inherit", value, StringComparison.OrdinalIgnoreCase))
        return ((null != value) ? InheritedStopColor(parent) : Color.Black);

      return (0 == string.Compare("currentColor", value, StringComparison.OrdinalIgnoreCase)) ? CurrentColor(parent) : ConvertColor(value);
    }

    /// <summary>
    /// Returns the property's attribute value, overridden by the last matching declaration in the
    /// style attribute, or null when neither sets it. A declaration is used only when it splits on
    /// ':' into exactly two parts.
    /// </summary>
    private static string PresentationValue(XmlNode node, string property)
    {
      XmlAttributeCollection attributes = node.Attributes;
      if (null == attributes)
        return (null);

      string value = null;
      XmlNode attribute = attributes.GetNamedItem(property);
      if (null != attribute)
        value = attribute.Value.Trim();

      XmlNode style = attributes.GetNamedItem("style");
      if (null != style)
      {
        foreach (string declaration in style.Value.Split(new char[] { ';' }))
        {
          string[] pair = declaration.Split(new char[] { ':' });
          if ((2 == pair.Length) && 0 == string.Compare(property, pair[0].Trim(), StringComparison.OrdinalIgnoreCase))
            value = pair[1].Trim(); // style declarations take precedence
        }
      }

      return (value);
    }

    /// <summary>
    /// Applies one stop property. style recurses into each declaration. stop-opacity and offset
    /// accept percentages divided by 100, and an unparsable value leaves the previous one (an
    /// offset still NaN becomes 0 in the caller). stop-color accepts currentColor, inherit or any
    /// color form. Other names are ignored.
    /// </summary>
    private void SetGradientStopProperty(XmlNode stop, string name, string value, ref double offset, ref Color color, ref double opacity)
    {
      name = name.Trim();
      value = value.Trim();

      if (0 == string.Compare("style", name, StringComparison.OrdinalIgnoreCase))
      {
        string[] properties = value.Split(new char[] { ';' });

        for (int i = 0; properties.Length > i; i++)
        {
          string[] pieces = properties[i].Split(new char[] { ':' });
          if (2 == pieces.Length)
            SetGradientStopProperty(stop, pieces[0], pieces[1], ref offset, ref color, ref opacity);
        }

        return;
      }

      if (0 == string.Compare("stop-opacity", name, StringComparison.OrdinalIgnoreCase))
      {
        bool percent = value.EndsWith("%", StringComparison.Ordinal);
        double alpha;
        if (double.TryParse(percent ? value.Substring(0, value.Length - 1) : value, NumberStyles.Float, CultureInfo.InvariantCulture, out alpha))
          opacity = percent ? (alpha / 100.0) : alpha;

        return;
      }

      if (0 == string.Compare("offset", name, StringComparison.OrdinalIgnoreCase))
      {
        bool percent = value.EndsWith("%", StringComparison.Ordinal);
        double stop_offset;
        if (double.TryParse(percent ? value.Substring(0, value.Length - 1) : value, NumberStyles.Float, CultureInfo.InvariantCulture, out stop_offset))
          offset = percent ? (stop_offset / 100.0) : stop_offset;

        return;
      }

      if (0 == string.Compare("stop-color", name, StringComparison.OrdinalIgnoreCase))
      {
        if (0 == string.Compare("currentColor", value, StringComparison.OrdinalIgnoreCase))
          color = CurrentColor(stop);
        else if (0 == string.Compare("inherit", value, StringComparison.OrdinalIgnoreCase))
          color = InheritedStopColor(stop);
        else
          color = ConvertColor(value);
      }
    }

    protected bool Read_marker_Node(XmlNode node) { return (true); }
    protected bool Read_mask_Node(XmlNode node) { return (true); }
    protected bool Read_mesh_Node(XmlNode node) { return (true); }
    protected bool Read_meshgradient_Node(XmlNode node) { return (true); }
    protected bool Read_meshpatch_Node(XmlNode node) { return (true); }
    protected bool Read_meshrow_Node(XmlNode node) { return (true); }
    protected bool Read_metadata_Node(XmlNode node) { return (true); }
    protected bool Read_mpath_Node(XmlNode node) { return (true); }
    protected bool Read_Attributes(XmlAttributeCollection attribs) { return (true); }

    /// <summary>
    /// Decides whether a path command index falls in the debug range. -1 at either end leaves that
    /// end open. Example: start 3, end -1 accepts indices 3 and up, and start 3, end 5 accepts 3 to
    /// 5.
    /// </summary>
    private bool AddDebugCurve(int idx)
    {
      if (!m_options.AddDebugCurves)
        return (false);
      if (-1 == m_options.DebugStartCurveIndex && -1 == m_options.DebugEndCurveIndex)
        return (true);
      if (-1 == m_options.DebugStartCurveIndex && idx <= m_options.DebugEndCurveIndex)
        return (true);
      if (-1 == m_options.DebugEndCurveIndex && idx >= m_options.DebugStartCurveIndex)
        return (true);
      // if neither of the values are -1, check range inclusively
      if (idx >= m_options.DebugStartCurveIndex && idx <= m_options.DebugEndCurveIndex)
        return (true);
      return (false);
    }

    /// <summary>
    /// Turns a path's d string into polycurves, one per subpath. The first pass splits the string
    /// into commands: each letter except e/E starts a command, and the text up to the next one is
    /// parsed as numbers. The second pass walks the commands with current (the pen) and prev (the
    /// last control point, for smooth curves), negating y. Segments shorter than SqrtEpsilon are
    /// not appended. M and Z end a subpath, and an unclosed last subpath is kept open.
    /// </summary>
    protected List<PolyCurve> CreateCurvesFromPath(string path)
    {
      if (String.IsNullOrEmpty(path))
        return (null);

      var path_commands = new List<PathCommand>();
      int path_count = path.Length;
      PathCommand path_command = null;
      string path_chunk = "";
      for (int path_index = 0; path_count > path_index; path_index++)
        {
        // e and E belong to exponents such as 1e-3, so they never start a command.
        if ((('A' <= path[path_index]) && ('Z' >= path[path_index])) || (('a' <= path[path_index]) && ('z' >= path[path_index])))
          {
          // 'Cast aside any E exponents as their char may be confused with commands from the set
          if (('E' != path[path_index]) && ('e' != path[path_index]))
            {
            if (null != path_command)
              {
              if (!string.IsNullOrEmpty(path_chunk))
                path_command.Values.AddRange(ParseMultiNumberString(path_chunk));
              path_commands.Add(path_command);
              };
            path_chunk = "";
            path_command = new PathCommand() { Command = path[path_index] };
            continue;
            };
          }

        path_chunk = path_chunk + path[path_index];
        };

      if (null != path_command)
        {
        if (!string.IsNullOrEmpty(path_chunk))
          path_command.Values.AddRange(ParseMultiNumberString(path_chunk));
        path_commands.Add(path_command);
        };

      var curve_list = new List<PolyCurve>();

      // these hold the start and end points of the previous
      // and current path commands
      Point3d prev = Point3d.Unset;
      Point3d current = Point3d.Unset;

      // the current polycurve we're building
      PolyCurve polycurve = null;

      // SqrtEpsilon is an absolute length; segments this short are treated as zero length and left
      // out.
      double tolerance = RhinoMath.SqrtEpsilon;

      int path_commands_count = path_commands.Count;
      for (int path_index = 0; path_commands_count > path_index; path_index++)
        {
        var path_command_attribs = new ObjectAttributes() { Name = String.Format("PathCommand_{0}_{1}", path_commands[path_index].Command, path_index) };

        // A new polycurve is started lazily after M or Z has set it to null.
        if (null == polycurve)
          polycurve = new PolyCurve();

        switch (path_commands[path_index].Command)
          {
          // The first pair moves the pen. It is relative for m unless there is no current point
          // yet. Any polycurve with segments is finished first. Further pairs are implicit
          // line-tos, relative for m and absolute for M; with fewer than four values no line
          // follows and polycurve stays null.
          case ('M'):
          case ('m'):
            {
            int vlength = path_commands[path_index].Values.Count;
            if (2 > vlength)
              break;

            // 'Move (relative or not)
            if (('m'==path_commands[path_index].Command) && (Point3d.Unset != current))
              {
              current.X += path_commands[path_index].Values[0];
              current.Y += -path_commands[path_index].Values[1];
              current.Z = 0;
              }
            else
              {
              current.X = path_commands[path_index].Values[0];
              current.Y = -path_commands[path_index].Values[1];
              current.Z = 0;
              };

            if ((null != polycurve) && (0 < polycurve.SegmentCount))
              {
              curve_list.Add(polycurve);
              };

            polycurve = null;

            if (4 > vlength)
              break;

            polycurve = new PolyCurve();

            // Got some extra points after the first set, make lines
            for (int i = 2; vlength - 1 > i; i+=2)
              {
              var line = new LineCurve();

              line.SetStartPoint(current);
              prev = current;

              // The relative step is added first and then overwritten for M. Example: m from
              // (10,-10) with pair (5,5) gives (15,-15), while M gives (5,-5).
              current.X += path_commands[path_index].Values[i];
              current.Y += -path_commands[path_index].Values[i+1];

              if ('M' == path_commands[path_index].Command)
                {
                current.X = path_commands[path_index].Values[i];
                current.Y = -path_commands[path_index].Values[i+1];
                };

              line.SetEndPoint(current);

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(line, path_command_attribs);
                };

              if (tolerance < line.PointAtEnd.DistanceTo(line.PointAtStart) && null != polycurve)
                polycurve.Append(line);

              }

            break;
            }

          // Z closes the subpath. A straight segment back to the start is appended only when the
          // gap exceeds 1/2000 of the length; smaller gaps are snapped by moving the end point.
          // The pen returns to the subpath start. Example: length 2000 and gap 0.5 (below 1) only
          // snaps.
          case ('Z'):
          case ('z'):
            {
            // close (Svg uses first point as last point)
            if ((null != polycurve) && (0 < polycurve.SegmentCount))
              {
              double dist = polycurve.PointAtEnd.DistanceTo(polycurve.PointAtStart);
              double length = polycurve.GetLength();
              if (dist > length / 2000.0)
                {
                Line line = new Line(polycurve.PointAtEnd, polycurve.PointAtStart);
                polycurve.Append(line);

                if (AddDebugCurve(path_index) || __gDebug)
                  {
                  m_rhino_doc.Objects.AddLine(line, path_command_attribs);
                  };
                };

              if (polycurve.PointAtEnd != polycurve.PointAtStart)
                polycurve.SetEndPoint(polycurve.PointAtStart);

              curve_list.Add(polycurve);

              prev = current;
              current = polycurve.PointAtStart;
            }

            polycurve = null;
            break;
            }

          case ('L'):
          case ('l'):
            {
            // relative or absolute lineTo
            int vlength = path_commands[path_index].Values.Count;
            if (Point3d.Unset == current || 2 > vlength)
              break;

            // Each pair makes one line, relative for l and absolute for L; a trailing odd value is
            // ignored. Nothing is drawn before a current point exists.
            for (int i = 0; vlength - 1 > i; i+=2)
              {
              var line = new LineCurve();

              line.SetStartPoint(current);
              prev = current;

              current.X += path_commands[path_index].Values[i];
              current.Y += -path_commands[path_index].Values[i+1];
              if ('L' == path_commands[path_index].Command)
                {
                current.X = path_commands[path_index].Values[i];
                current.Y = -path_commands[path_index].Values[i+1];
                };

              line.SetEndPoint(current);

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(line, path_command_attribs);
                };

              if (tolerance < (line.PointAtEnd.DistanceTo(line.PointAtStart)) && null != polycurve)
                polycurve.Append(line);
            }
            break;
            }

          case ('H'):
          case ('h'):
            {
            // horizontal line relative or absolute
            int vlength = path_commands[path_index].Values.Count;
            if (Point3d.Unset == current || 1 > vlength)
              break;

            var line = new LineCurve();
            line.SetStartPoint(current);
            prev = current;

            // All values are folded into one segment: h adds them all and H keeps the last.
            // Example: "h 5 5" gives one line of length 10.
            for (int i = 0; path_commands[path_index].Values.Count > i; i++)
              {
              current.X += path_commands[path_index].Values[i];
              if ('H' == path_commands[path_index].Command)
              {
                current.X = path_commands[path_index].Values[i];
              }
            };

            line.SetEndPoint(current);

            if (AddDebugCurve(path_index) || __gDebug)
              {
              m_rhino_doc.Objects.AddCurve(line, path_command_attribs);
              };

            if (!(tolerance < (line.PointAtEnd.DistanceTo(line.PointAtStart))) || (null == polycurve))
              break;

              polycurve.Append(line);

            break;
            }

          case ('V'):
          case ('v'):
            {
            // Vertical line
            int vlength = path_commands[path_index].Values.Count;
            if (Point3d.Unset == current || 1 > vlength)
              break;

            var line = new LineCurve();
            line.SetStartPoint(current);
            prev = current;

            for (int i = 0; path_commands[path_index].Values.Count > i; i++)
              {
              // Same folding as H, applied to y with its sign negated.
              current.Y += -path_commands[path_index].Values[i];
              if ('V' == path_commands[path_index].Command)
              {
                current.Y = -path_commands[path_index].Values[i];
              }
            }

            line.SetEndPoint(current);

            if (AddDebugCurve(path_index) || __gDebug)
              {
              m_rhino_doc.Objects.AddCurve(line,path_command_attribs);
              };

            if (!(tolerance < (line.PointAtEnd.DistanceTo(line.PointAtStart))) || (null == polycurve))
              break;

              polycurve.Append(line);

            break;
            }

        case ('C'):
        case ('c'):
          {
          int vlength = path_commands[path_index].Values.Count;

          if (Point3d.Unset != current && 6 <= vlength)
            {
            for (int i = 0; vlength - 5 > i; i+=6)
              {
              // Each group of six values makes one cubic Bézier, a degree-3 curve with four
              // control points and knots 0,0,0,1,1,1. Relative values are measured from the
              // segment's own start, which advances after each segment. A segment whose end equals
              // its start is left out, but the pen still moves.
              var bez_curve = new NurbsCurve(3, false, 4, 4);

              bez_curve.Points[0] = new ControlPoint(current);

              var p21 = new Point3d(path_commands[path_index].Values[i], -path_commands[path_index].Values[i+1], 0);
              if ('c' == path_commands[path_index].Command)
                p21 = p21 + current;
              bez_curve.Points[1] = new ControlPoint(p21);

              var p22 = new Point3d(path_commands[path_index].Values[i+2], -path_commands[path_index].Values[i+3], 0);
              if ('c' == path_commands[path_index].Command)
                p22 = p22 + current;
              bez_curve.Points[2] = new ControlPoint(p22);

              var p3 = new Point3d(path_commands[path_index].Values[i+4], -path_commands[path_index].Values[i+5], 0);
              if ('c' == path_commands[path_index].Command)
                p3 = p3 + current;
              bez_curve.Points[3] = new ControlPoint(p3);

              var k = bez_curve.Knots;
              k[0] = k[1] = k[2] = 0.0;
              k[3] = k[4] = k[5] = 1.0;

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(bez_curve, path_command_attribs);
                };

              if (tolerance < (bez_curve.PointAtEnd.DistanceTo(bez_curve.PointAtStart)) && null != polycurve)
                polycurve.Append(bez_curve);

              // The second control point becomes prev, so a following S can reflect it.
              prev = bez_curve.Points[2].Location;
              current = bez_curve.Points[3].Location;
            }};

          if (AddDebugCurve(path_index) || __gDebug)
            {
            m_rhino_doc.Objects.AddCurve(polycurve,path_command_attribs);
          }

          break;
          }

        // The first control point is the previous second control point reflected about the pen,
        // but only when the previous command was C, c, S or s; otherwise it is the pen itself.
        // Example: prev (2,0), current (3,0) gives (4,0). Each group of four values makes one
        // cubic.
        case ('S'):
        case ('s'):
          {
          // relative or absolute curveTo
          bool reflect_control_point = ((0 < path_index) &&
            (('C' == path_commands[path_index - 1].Command) ||
            ('c' == path_commands[path_index - 1].Command) ||
            ('S' == path_commands[path_index - 1].Command) ||
            ('s' == path_commands[path_index - 1].Command)));

          int vlength = path_commands[path_index].Values.Count;
          if (Point3d.Unset != current && 4 <= vlength) // 'use 4 b/c first point is current
          {
            for (int i = 0; vlength - 3 > i; i+=4)
              {
              var curve = new NurbsCurve(3, false, 4, 4);

              curve.Points[0] = new ControlPoint(current);

              if ((Point3d.Unset != prev) && reflect_control_point)
                curve.Points[1] = new ControlPoint((Point3d)((2 * current) - prev));
              else
                curve.Points[1] = new ControlPoint(current);

              var p1 = new Point3d(path_commands[path_index].Values[i], -path_commands[path_index].Values[i+1], 0);
              if ('s' == path_commands[path_index].Command)
                p1 += current;
              curve.Points[2] = new ControlPoint(p1);

              var p2 = new Point3d(path_commands[path_index].Values[i+2], -path_commands[path_index].Values[i+3], 0);
              if ('s' == path_commands[path_index].Command)
                p2 += current;
              curve.Points[3] = new ControlPoint(p2);

              var k = curve.Knots;
              k[0] = k[1] = k[2] = 0.0;
              k[3] = k[4] = k[5] = 1.0;

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(curve, path_command_attribs);
                }

              if (tolerance < (curve.PointAtEnd.DistanceTo(curve.PointAtStart)) && null != polycurve)
                polycurve.Append(curve);

              prev = curve.Points[2].Location;
              current = curve.Points[3].Location;
            }
          };

          break;
          }

        case ('Q'):
        case ('q'):
        {
          // quadratic curveTo
          int vlength = path_commands[path_index].Values.Count;
          if (Point3d.Unset != current && 4 <= vlength)
            {
            for (int i = 0; vlength - 3 > i; i+=4)
              {
              // Each group of four values makes a quadratic Bézier: order 3 (degree 2), three
              // control points and knots 0,0,1,1. The control point becomes prev for T.
              var curve = new NurbsCurve(3, false, 3, 3);

              curve.Points[0] = new ControlPoint(current);

              var p1 = new Point3d(path_commands[path_index].Values[i], -path_commands[path_index].Values[i+1], 0);
              if ('q' == path_commands[path_index].Command)
                p1 += current;
              curve.Points[1] = new ControlPoint(p1);

              var p2 = new Point3d(path_commands[path_index].Values[i+2], -path_commands[path_index].Values[i+3], 0);
              if ('q' == path_commands[path_index].Command)
                p2 += current;
              curve.Points[2] = new ControlPoint(p2);

              var k = curve.Knots;
              k[0] = k[1] = 0.0;
              k[2] = k[3] = 1.0;

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(curve, path_command_attribs);
                };

              if (tolerance < (curve.PointAtEnd.DistanceTo(curve.PointAtStart)) && null != polycurve)
                polycurve.Append(curve);

              prev = curve.Points[1].Location;
              current = curve.Points[2].Location;
            }
            }
          break;

          }

        case ('T'):
        case ('t'):
          {
          // smooth quadratic curveTo
          int vlength = path_commands[path_index].Values.Count;
          // Needs both a pen and a prev point. Each pair makes a quadratic whose control point is
          // prev reflected about the pen.
          if ((Point3d.Unset != current) && (Point3d.Unset != prev) && 2 <= vlength)
            {
            for (int i = 0; vlength - 1 > i; i+=2)
              {
              var curve = new NurbsCurve(3, false, 3, 3);

              curve.Points[0] = new ControlPoint(current);
              curve.Points[1] = new ControlPoint((Point3d)((2 * current) - prev)); // reflect the control point

              var p2 = new Point3d(path_commands[path_index].Values[i], -path_commands[path_index].Values[i+1], 0);
              if ('t' == path_commands[path_index].Command)
                p2 += current;
              curve.Points[2] = new ControlPoint(p2);

              var k = curve.Knots;
              k[0] = k[1] = 0.0;
              k[2] = k[3] = 1.0;

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(curve, path_command_attribs);
                };

              if (tolerance < (curve.PointAtEnd.DistanceTo(curve.PointAtStart)) && null != polycurve)
                polycurve.Append(curve);

              prev = curve.Points[1].Location;
              current = curve.Points[2].Location;
            }};
          break;

          }

        case ('A'):
        case ('a'):
          {
          int vlength = path_commands[path_index].Values.Count;

          if (Point3d.Unset != current
              && 7 <= vlength) // 'use 7 b/c SVG convention
            {
            // Each group of seven values is rx, ry, rotation, large-arc flag, sweep flag, x, y.
            // Any non-zero flag counts as set, and the end is relative to the start for a.
            for (int i = 0; vlength - 6 > i; i+=7)
              {
              Point3d startPt = current;

              Point3d endPt = new Point3d(path_commands[path_index].Values[i+5], -path_commands[path_index].Values[i+6], 0);
              if ('a' == path_commands[path_index].Command)
                endPt += startPt;

              var ellipticalCurve = CalculateEllipticalArc(path_commands[path_index].Values[i], path_commands[path_index].Values[i+1], path_commands[path_index].Values[i+2], (0.0 != path_commands[path_index].Values[i+3]), (0.0 != path_commands[path_index].Values[i+4]), startPt, endPt);

              if (AddDebugCurve(path_index) || __gDebug)
                {
                m_rhino_doc.Objects.AddCurve(ellipticalCurve,path_command_attribs);
                };

              // A polycurve arc is appended segment by segment, and a null arc adds nothing.
              AddCurveToPolyCurve(polycurve, ellipticalCurve);

              prev = startPt;
              current = endPt;
              }
            }
          break;
          }
        }// end case
      };

      // The last subpath is kept even when no Z closed it.
      if ((null != polycurve) && (0 < polycurve.SegmentCount))
        curve_list.Add(polycurve);

      return (curve_list);
    }

    /// <summary>
    /// Converts an SVG endpoint arc to a Rhino curve. The midpoint difference is rotated into the
    /// ellipse frame, radii too small to reach are enlarged, and the centre is found with its side
    /// chosen by the flags. A full ellipse is built and trimmed between the closest parameters of
    /// the two ends in both directions, and one of the two pieces is chosen. Returns null only when
    /// the ellipse or both trims fail.
    /// </summary>
    private Curve CalculateEllipticalArc(double xRadius, double yRadius, double rotationInDegrees, bool largeArcFlag, bool sweepFlag, Point3d startPt, Point3d endPt)
    {
      // The rotation is negated because the y axis is flipped.
      rotationInDegrees = -rotationInDegrees;

        double sinPhi = Math.Sin(RhinoMath.ToRadians(rotationInDegrees));
        double cosPhi = Math.Cos(RhinoMath.ToRadians(rotationInDegrees));

      double x1dash = (cosPhi * (startPt.X - endPt.X) / 2.0) + (sinPhi * (startPt.Y - endPt.Y) / 2.0);
      double y1dash = (-sinPhi * (startPt.X - endPt.X) / 2.0) + (cosPhi * (startPt.Y - endPt.Y) / 2.0);

      xRadius = Math.Abs(xRadius);
      yRadius = Math.Abs(yRadius);

      double r1 = xRadius * xRadius;
      double r2 = yRadius * yRadius;
      double x1d = x1dash * x1dash;
      double y1d = y1dash * y1dash;

      // check if the radius is too small `pythagorean theorem`
      double radiiCheck = x1d / r1 + y1d / r2;
      // Example: start (0,0), end (10,0), rx = ry = 2 gives x1dash −5 and radiiCheck 25/4 = 6.25,
      // so both radii grow by 2.5 to 5. The prefix below then turns negative, is clamped to 0, and
      // the centre lands at the midpoint (5,0).
      if (radiiCheck > 1)
        {
        xRadius = Math.Sqrt(radiiCheck) * xRadius;
        yRadius = Math.Sqrt(radiiCheck) * yRadius;
        };

      // r1 and r2 still hold the original squared radii, so enlarged radii give a negative value,
      // and the clamp below places the centre at the chord midpoint.
      double prefix = (r1 * r2 - r1 * y1d - r2 * x1d) / (r1 * y1d + r2 * x1d);

      // avoid -0 and NaN
      if (prefix < 0) prefix = 0;

      prefix = Math.Sqrt(prefix);

      double cxdash = prefix * (xRadius * y1dash / yRadius);
      double cydash = prefix * (-(yRadius * x1dash) / xRadius);

      // Of the two possible centres, the negated one is used when the large-arc and sweep flags
      // differ.
      if (largeArcFlag != sweepFlag)
        {
        cxdash = -cxdash;
        cydash = -cydash;
        };

      double cx = cosPhi * cxdash - sinPhi * cydash + (startPt.X + endPt.X) / 2;
      double cy = sinPhi * cxdash + cosPhi * cydash + (startPt.Y + endPt.Y) / 2;

      var plane = new Plane(new Point3d(cx, cy, 0.0), Vector3d.XAxis, Vector3d.YAxis) ;

      if (0 != rotationInDegrees)
        plane.Transform(Transform.Rotation(RhinoMath.ToRadians(rotationInDegrees), new Point3d(cx, cy, 0.0)));

      var ellipse = new Ellipse(plane, xRadius, yRadius);

      NurbsCurve crv = ellipse.ToNurbsCurve();
      if (null == crv)
        return (null);

      // The ellipse is closed, so a trim with s after e wraps across the seam.
      crv.ClosestPoint(startPt, out double s);
      crv.ClosestPoint(endPt, out double e);
      Curve curveA = crv.Trim(s, e);
      Curve curveB = crv.Trim(e, s);

      // If something goes wrong with either of the trims, use the other one
      if (null == curveA && null == curveB)
        return (null);

      if (null == curveA)
        {
        curveB.Reverse();
        return (curveB);
        };

      if (null == curveB)
        {
        return (curveA);
        };

      // curveA runs from start to end in the ellipse's parameter direction. curveB runs from end
      // to start and is reversed here, so both start at startPt.
      curveB.Reverse();
      double lengthA = curveA.GetLength();
      double lengthB = curveB.GetLength();

      // For a half ellipse the lengths match within 10·SqrtEpsilon, and the sweep flag alone picks
      // the piece: curveB when set.
      if (Math.Abs(lengthA - lengthB) < (RhinoMath.SqrtEpsilon * 10.0))
        return (sweepFlag ? curveB : curveA);

      if (largeArcFlag)
        return (lengthA > lengthB ? curveA : curveB);   // Large arc: choose the longer one
      return (lengthA < lengthB ? curveA : curveB);   // Small arc: choose the shorter one

    }


    /// <summary>
    /// Parses rgb(), rgba(), hsl() and hsla(). Arguments may be separated by commas, spaces, tabs
    /// or '/', and at least three are needed. A fourth argument is alpha, as a fraction or a
    /// percentage, clamped to 0..1. Any argument that does not parse rejects the whole string.
    /// Example: rgb(100%, 50%, 0) gives (255, 128, 0).
    /// </summary>
    private static bool ColorFunction(string str, out Color color)
    {
      color = Color.Empty;

      int open_paren = str.IndexOf('(');
      int close_paren = str.LastIndexOf(')');

      // A '(' at index 0 means no function name, so the string is rejected.
      if ((0 >= open_paren) || (close_paren < open_paren))
        return (false);

      string name = str.Substring(0, open_paren).Trim().ToLowerInvariant();
      bool hsl = ("hsl" == name) || ("hsla" == name);

      if (!hsl && ("rgb" != name) && ("rgba" != name))
        return (false);

      string[] arguments = str.Substring(open_paren + 1, close_paren - open_paren - 1)
        .Split(new char[] { ',', ' ', '\t', '/' }, StringSplitOptions.RemoveEmptyEntries);

      if (3 > arguments.Length)
        return (false);

      var values = new double[4];
      var percent = new bool[4];
      int count = Math.Min(4, arguments.Length);

      for (int i = 0; count > i; i++)
      {
        string argument = arguments[i].Trim();
        percent[i] = argument.EndsWith("%", StringComparison.Ordinal);
        if (percent[i])
          argument = argument.Substring(0, argument.Length - 1);

        if (0 == i && hsl && argument.EndsWith("deg", StringComparison.OrdinalIgnoreCase))
          argument = argument.Substring(0, argument.Length - 3);

        if (!double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
          return (false);
      }

      double alpha = 1.0;
      if (4 <= arguments.Length)
        alpha = percent[3] ? (values[3] / 100.0) : values[3];
      int alpha_byte = (int)Math.Round(255.0 * Math.Max(0.0, Math.Min(1.0, alpha)));

      if (hsl)
      {
        // Hue is wrapped into 0..1 (a "deg" suffix is allowed); saturation and lightness are
        // divided by 100 and clamped with or without '%'. Example: hsl(120,100%,50%) gives q = 1
        // and p = 0, so the channels are 0, 255, 0.
        double hue = (((values[0] % 360.0) + 360.0) % 360.0) / 360.0;
        double saturation = Math.Max(0.0, Math.Min(1.0, values[1] / 100.0));
        double lightness = Math.Max(0.0, Math.Min(1.0, values[2] / 100.0));
        double q = (lightness < 0.5)
          ? lightness * (1.0 + saturation)
          : lightness + saturation - (lightness * saturation);
        double p = (2.0 * lightness) - q;

        color = Color.FromArgb(alpha_byte,
          HueChannel(p, q, hue + (1.0 / 3.0)),
          HueChannel(p, q, hue),
          HueChannel(p, q, hue - (1.0 / 3.0)));
        return (true);
      }

      var rgb = new int[3];
      for (int i = 0; i < 3; i++)
      {
        // rgb channels are percentages of 255 or plain values, clamped to 0..255 and rounded.
        double channel = percent[i] ? (values[i] * 255.0 / 100.0) : values[i];
        rgb[i] = (int)Math.Round(Math.Max(0.0, Math.Min(255.0, channel)));
      }

      color = Color.FromArgb(alpha_byte, rgb[0], rgb[1], rgb[2]);
      return (true);
    }

    /// <summary>
    /// Piecewise HSL channel for hue offset t, wrapped once into 0..1. It rises from p to q below
    /// 1/6, holds q up to 1/2, falls back to p by 2/3 and stays at p.
    /// </summary>
    private static int HueChannel(double p, double q, double t)
    {
      if (0.0 > t) t += 1.0;
      if (1.0 < t) t -= 1.0;

      double channel;
      if (t < (1.0 / 6.0))
        channel = p + ((q - p) * 6.0 * t);
      else if (t < 0.5)
        channel = q;
      else if (t < (2.0 / 3.0))
        channel = p + ((q - p) * ((2.0 / 3.0) - t) * 6.0);
      else
        channel = p;

      return ((int)Math.Round(255.0 * channel));
    }

    /// <summary>
    /// Converts an SVG color string to a color. It accepts #rrggbb, #rgb (each digit times 17, so
    /// #a3c is 170, 51, 204), the functional forms, and color names through Color.FromName.
    /// Unparsable hex digits become 0. "none", null and empty give black.
    /// </summary>
    private Color ConvertColor(string str)
    {
      // convert colors to Drawing.Color
      if (!string.IsNullOrEmpty(str))
        {
        if (7 == str.Length && '#' == str[0])
          {
          // #rrggbb
          int.TryParse(str.Substring(1,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int red);
          int.TryParse(str.Substring(3,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int green);
          int.TryParse(str.Substring(5,2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int blue);
          return (Color.FromArgb(red, green, blue));
        }
        else if (4 == str.Length && '#' == str[0])
        {
          // #rgb
          // 1 digit -> 2 digit color component: 0xA * 17 = 0xAA
          int.TryParse(str.Substring(1, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int red);
          int.TryParse(str.Substring(2, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int green);
          int.TryParse(str.Substring(3, 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int blue);
          return (Color.FromArgb(red * 17, green * 17, blue * 17));
        }
        else
        {
          if (ColorFunction(str, out Color parsed_color))
            return (parsed_color);

          if (0 != string.Compare("none", str, StringComparison.OrdinalIgnoreCase))
            // color name
            return (Color.FromName(str));
        };
        };

      return Color.Black;
    }

    /// <summary>
    /// Builds a path's subpaths, transforms each, and passes them on. For a filled shape in hatch
    /// or brep mode, a subpath that crosses itself is replaced by its boolean union, and an open
    /// subpath other than a single line is closed with a straight segment. The loop runs backwards
    /// so RemoveAt(p) does not shift subpaths not yet visited. When there are several subpaths and
    /// GroupCurveObjectPaths is set, they are grouped.
    /// </summary>
    protected List<SvgRhinoObject> Read_path_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      List<PolyCurve> crv_list = CreateCurvesFromPath(attribs.Path);
      if (null == crv_list)
        return (null);

      int curve_count = crv_list.Count;

      if ((1 < curve_count) && m_options.GroupCurveObjectPaths)
        AddGroupToAttributes(ref attribs);

      var curves = new List<Curve>();

      int p;
      for (p = curve_count - 1; p >= 0; p--)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            crv_list[p].Transform(attribs.Xform);
          }

        // For filled shapes, self-intersecting contours are replaced by their
        // union and open contours are closed
        if (0 != attribs.FillColorIsSet && 0 != m_options.ObjectType)
        {
          CurveIntersections self_intersections = Intersection.CurveSelf(crv_list[p], m_model_absolute_tolerance);
          if ((null != self_intersections) && (0 < self_intersections.Count))
          {
            Curve[] tempCurves = Curve.CreateBooleanUnion(new Curve[] { crv_list[p] }, m_model_absolute_tolerance);
            if (tempCurves.Length > 0)
              {
              crv_list.RemoveAt(p);
              foreach (Curve crv in tempCurves)
                curves.Add(crv);
              // Union results are added to curves now, ahead of the subpaths that remain in
              // crv_list.
              continue;
              }
          }

          Curve[] subCurves = crv_list[p].GetSubCurves();
          bool isline = 1 == subCurves.Length && subCurves[0] is LineCurve;
          bool needLine = !crv_list[p].IsClosed && !isline;
          if (needLine)
            crv_list[p].Append(new Line(crv_list[p].PointAtEnd, crv_list[p].PointAtStart));
        }
      };

      curves.AddRange(crv_list);

      return (CreateObjectList(curves, ref attribs)) ;

    }

    protected bool Read_pattern_Node(XmlNode node) { return (true); }

    /// <summary>
    /// Reads the points list as x,y pairs with y negated, and returns null for an odd count. The
    /// first point is appended again to close the polygon, the result is transformed unless
    /// identity, and it is passed on as one polyline curve.
    /// </summary>
    protected List<SvgRhinoObject> Read_polygon_Node(XmlNode node)
      {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      Polyline polyline = (null);

      if (null != attribs.Numbers)
        {
        int num_numbers = attribs.Numbers.Length;
        Math.DivRem(num_numbers, 2, out int num_numbers_mod_2);
        if (0 != num_numbers_mod_2)
          return (null);

        polyline = new Polyline(num_numbers / 2);
        // NOTE on flipping y
        // SVG coordinate system is inverted from Rhino's, coordinate system
        // is right-handed, with the origin being the top-left corner of the
        // viewbox (or panel of the SVG if one is not defined.
        for (int i = 0; (num_numbers > i); i+=2)
            polyline.Add(attribs.Numbers[i], -attribs.Numbers[i + 1], 0);
        }

      if ((null != polyline) && polyline.IsValid)
        {
        // Close the polyline.
        polyline.Add(polyline[0]);

        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            polyline.Transform(attribs.Xform);
          }

        var pla = new PolylineCurve(polyline);

        var curve_list = new List<Curve>() { pla };
        return (CreateObjectList( curve_list, ref attribs ));
      }

      return (null);

    }

    /// <summary>
    /// Extracts the id from "url(#id)". The text is split on '#', '(' and ')' and must leave
    /// exactly "url" and the id. Any other form, such as a reference into another file, gives the
    /// empty string.
    /// </summary>
    private static string ParseUrlReference(string value)
    {
      if (string.IsNullOrEmpty(value) || !value.StartsWith("url", StringComparison.OrdinalIgnoreCase))
        return ("");

      string[] url_id = value.Split(new char[] { '#', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
      return ((2 == url_id.Length) && 0 == string.Compare("url", url_id[0], StringComparison.OrdinalIgnoreCase)) ? url_id[1].Trim() : "";
    }

    /// <summary>
    /// Splits a number list where space and comma separate numbers. A '-' starts a new number
    /// unless it follows an exponent 'e', and a second '.' starts one too. Examples: "10-5" gives
    /// 10 and −5, "1.5.5" gives 1.5 and .5, "1e-3" gives 0.001. Tokens that do not parse are
    /// dropped.
    /// </summary>
    private double[] ParseMultiNumberString(string str)
      {
      var number_string_list = new List<double>();

      int str_length = str.Length;
      string number_string = "";
      for (int i = 0; str_length > i; i++)
        {
        if ((' ' == str[i]) || // space only
          (',' == str[i]) || // ',' only
          (('-' == str[i]) && (!number_string.EndsWith("e", StringComparison.OrdinalIgnoreCase))) || // '-' not preceded by 'e'
          (('.' == str[i]) && (0 <= number_string.IndexOf(".", StringComparison.Ordinal))) // '.' already in number_string
            )
          {
          if (!string.IsNullOrEmpty(number_string) && double.TryParse(number_string, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
            number_string_list.Add(val);
          number_string = "";
          if (('-' != str[i]) && ('.' != str[i]))
            continue; // we don't erase '.' and '-'
          };

        number_string = number_string + str[i];
        };

        if (!string.IsNullOrEmpty(number_string) && double.TryParse(number_string, NumberStyles.Float, CultureInfo.InvariantCulture, out double val2))
          number_string_list.Add(val2);

        return (number_string_list.ToArray());

      }

    /// <summary>
    /// Clamps opacity to 0..1 and multiplies the color's existing alpha by it; RGB is unchanged.
    /// </summary>
    private static Color OpacityColor(Color color, double opacity)
    {
      return (Color.FromArgb((int)Math.Round(Math.Max(0.0, Math.Min(1.0, opacity)) * color.A),
        color.R, color.G, color.B));
    }

    /// <summary>
    /// Builds the document attributes for a shape. The name is the element id, or the display order
    /// in debug naming. The color comes from the fill or, without a fill, from the stroke. A
    /// material is created if asked for. Group indices are added when a grouping option is on, and
    /// the current layer is used.
    /// </summary>
    private ObjectAttributes CreateObjectAttributes(SvgAttributes attribs, bool bCreateMaterial)
    {
      var obj_attribs = new ObjectAttributes()
      {
        Name = attribs.Id,
        ColorSource = ObjectColorSource.ColorFromObject,
        MaterialSource = ObjectMaterialSource.MaterialFromObject,
        DisplayOrder = attribs.DisplayOrder
      };
      if (m_options.DebugObjectNaming)
        obj_attribs.Name = string.Format("DisplayOrder_{0}", obj_attribs.DisplayOrder);

      if (attribs.FillColorIsSet != 0)
        {
          Color color = attribs.FillColor;
          // A fill that only references a gradient gets a representative
          // color of that gradient
          if (!string.IsNullOrEmpty(attribs.FillUrl) && color.ToArgb() == 0)
            {
            SvgGradient g = FindUrl(attribs.FillUrl);
            Color solid;
            if (null != g && g.IsSolid(out solid))
              color = solid;
            else if (null != g)
              color = g.ColorAt(0.5);
            }
          if (1.0 != (attribs.Opacity * attribs.FillOpacity))
            obj_attribs.ObjectColor = OpacityColor(color, attribs.Opacity * attribs.FillOpacity);
          else
            obj_attribs.ObjectColor = color;
        }
      else
        {
        if (attribs.StrokeColorIsSet == true)
          {
          if (1.0 != (attribs.Opacity * attribs.StrokeOpacity))
            obj_attribs.ObjectColor = OpacityColor(attribs.StrokeColor, attribs.Opacity * attribs.StrokeOpacity);
          else
            obj_attribs.ObjectColor = attribs.StrokeColor;
          };
        };

      if (bCreateMaterial)
      {
      var material = new Material()
        {
        DiffuseColor = obj_attribs.ObjectColor
        };

      // Only the object opacity sets the material transparency; fill-opacity affects only the
      // object color alpha.
      if (1.0 != attribs.Opacity)
        material.Transparency = 1.0 - attribs.Opacity;

      // An equal material already in the table is reused; otherwise an imported render material is
      // created and the material is added.
      obj_attribs.MaterialIndex = m_rhino_doc.Materials.Find(material, false);
      if (-1 == obj_attribs.MaterialIndex)
        {
        RenderMaterial.CreateImportedMaterial(material, m_rhino_doc, false);
        obj_attribs.MaterialIndex = m_rhino_doc.Materials.Add(material);
        }
      };

      if (m_options.RetainGrouping || m_options.GroupCurveObjectPaths)
        {

        if ((null != attribs.GroupIndexes) && (0 != attribs.GroupIndexes.Length))
          {
          // Indices are added innermost first, reversing the order in which they were collected.
          for ( int i = attribs.GroupIndexes.Length - 1; 0 <= i; i-- )
            obj_attribs.AddToGroup(attribs.GroupIndexes[i]);
          }
        }

        obj_attribs.LayerIndex = m_rhino_doc.Layers.CurrentLayerIndex;

      return (obj_attribs) ;

    }


    /// <summary>
    /// Convenience form that parses a length and discards its unit.
    /// </summary>
    private bool ConvertStringToNumber(string str, out double d)
    {
      var us = UnitSystem.None;
      return (ConvertStringToNumber(str, out d, ref us, false));
    }



    /// <summary>
    /// Square root of the absolute 2×2 determinant: the geometric mean of the axis scales. Example:
    /// scale(4,1) gives 2, and a pure rotation gives 1. Invalid, non-finite or zero results give 1.
    /// </summary>
    private static double XformScale(Transform xform)
    {
      if (!xform.IsValid)
        return(1.0);

      double scale = Math.Sqrt(Math.Abs((xform.M00 * xform.M11) - (xform.M01 * xform.M10)));
      return (RhinoMath.IsValidDouble(scale) && (0.0 < scale)) ? scale : 1.0;
    }

    /// <summary>
    /// Scale from viewBox to viewport. When both axes are known the smaller ratio is used, so the
    /// whole viewBox fits; otherwise the one known ratio, otherwise 1. Example: width 200 over
    /// viewBox width 100 and height 300 over 100 give min(2,3) = 2.
    /// </summary>
    private static double ViewBoxScale(SvgAttributes attribs)
    {
      double x_scale = (0.0 < attribs.Width && 0.0 < attribs.ViewBoxWidth) ? attribs.Width / attribs.ViewBoxWidth : 0.0;
      double y_scale = (0.0 < attribs.Height && 0.0 < attribs.ViewBoxHeight) ? attribs.Height / attribs.ViewBoxHeight : 0.0;

      double scale = (0.0 < x_scale) && (0.0 < y_scale)
        ? Math.Min(x_scale, y_scale)
        : Math.Max(x_scale, y_scale);

      return (RhinoMath.IsValidDouble(scale) && (0.0 < scale)) ? scale : 1.0;
    }

    /// <summary>
    /// Parses a gradient coordinate as a plain number or a percentage. "25%" gives 0.25 with
    /// percent set. No units are accepted, and an empty or unparsable value returns false.
    /// </summary>
    private static bool ConvertGradientCoordinate(string value, out double d, out bool percent)
    {
      percent = false;
      d = 0;

      if (string.IsNullOrEmpty(value))
        return (false);

      value = value.Trim();

      if (!value.EndsWith("%", StringComparison.Ordinal))
        return (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d));

      percent = true;

      if (!double.TryParse(value.Substring(0, value.Length - 1), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        return (false);

      d /= 100.0;
      return (true);
    }

    /// <summary>
    /// Shapes read coordinates as unit-aware lengths. Gradients accept percentages and record them
    /// both per coordinate name and in the GradientCoordsInPercent flag.
    /// </summary>
    private bool ReadCoordinate(ref SvgAttributes attribs, string name, string value, bool gradientNode, out double d)
    {
      if (!gradientNode)
        return (ConvertStringToNumber(value, out d));

      bool percent;
      if (!ConvertGradientCoordinate(value, out d, out percent))
        return (false);

      if (percent)
      {
        attribs.GradientCoordsInPercent = true;
        attribs.SetCoordInPercent(name.Trim());
      }

      return (true);
    }

    /// <summary>
    /// Applies one attribute or style declaration to attribs, matching names without regard to
    /// case. Numeric attributes whose value does not parse fall through the later checks and leave
    /// the field unchanged. The return value is ignored by every caller in this class.
    /// </summary>
    private bool SetSvgAttribute(ref SvgAttributes attribs, string name, string value, bool flipY = true, bool gradientNode = false)
    {
      name = name.Trim();
      value = value.Trim();

      if (0 == string.Compare("viewBox", name, StringComparison.OrdinalIgnoreCase))
        {
        // Exactly four numbers are required, or the viewBox is ignored.
        double[] view_box = ParseMultiNumberString(value);
        if (4 != view_box.Length)
          return (false);

        attribs.ViewBoxMinX = view_box[0];
        attribs.ViewBoxMinY = view_box[1];
        attribs.ViewBoxWidth = view_box[2];
        attribs.ViewBoxHeight = view_box[3];
        }

      if (0 == string.Compare("gradientUnits", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.GradientUnits = 0 == string.Compare("userSpaceOnUse", value, StringComparison.OrdinalIgnoreCase)
          ? SvgAttributes.gradientUnits.userSpaceOnUse
          : SvgAttributes.gradientUnits.objectBoundingBox;
        return (true);
        }

      if (0 == string.Compare("gradientTransform", name, StringComparison.OrdinalIgnoreCase))
        {
        // A transform that cannot be inverted is replaced by identity.
        Transform m = new Transform(ConvertTransform(value, flipY));
        attribs.GradientTransform = m.TryGetInverse(out Transform inv) ? m : Transform.Identity;
        return (true);
        }

      if (0 == string.Compare("spreadMethod", name, StringComparison.OrdinalIgnoreCase))
        {
        // Any value other than reflect or repeat means pad.
        attribs.SpreadMethod = (0 == string.Compare("reflect", value, StringComparison.OrdinalIgnoreCase))
          ? SvgAttributes.spreadMethod.reflect
          : ((0 == string.Compare("repeat", value, StringComparison.OrdinalIgnoreCase))
            ? SvgAttributes.spreadMethod.repeat
            : SvgAttributes.spreadMethod.pad);
        return (true);
        }

      // Text font info
      double d;
      if ((0 == string.Compare("font-size", name, StringComparison.OrdinalIgnoreCase)) && (ConvertStringToNumber(value, out d)))
        {
        attribs.FontSize = d;
        return (true);
        }
      if (0 == string.Compare("font-family", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.FontFamily = value;
        return (true);
        }
      if (0 == string.Compare("font-style", name, StringComparison.OrdinalIgnoreCase))
      {
        attribs.FontStyle = value;
        return (true);
      }
      if (0 == string.Compare("font-weight", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.FontWeight = value;
        return (true);
        }
      if (0 == string.Compare("text-decoration", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.TextDecoration = value;
        return (true);
        }
      if (0 == string.Compare("text-anchor", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.TextAnchor = value;
        return (true);
        }

      if ((0 == string.Compare("x", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_x))
        {
        attribs.X = d_x;
        return (true);
        }
      if ((0 == string.Compare("x1", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_x1))
        {
        attribs.X1 = d_x1;
        return (true);
        }
      if ((0 == string.Compare("x2", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_x2))
        {
        attribs.X2 = d_x2;
        return (true);
        }
      if ((0 == string.Compare("y", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_y))
        {
        attribs.Y = d_y;
        return (true);
        }
      if ((0 == string.Compare("y1", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_y1))
        {
        attribs.Y1 = d_y1;
        return (true);
        }
      if ((0 == string.Compare("y2", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_y2))
        {
        attribs.Y2 = d_y2;
        return (true);
        }
      if (0 == string.Compare("width", name, StringComparison.OrdinalIgnoreCase))
        {
        var width_units = UnitSystem.None;
        if (ConvertStringToNumber(value, out double d_width, ref width_units, false))
          {
          // Units are recorded only while an svg element's own attributes are read. When both
          // width and height carry units, the one read last wins.
          if (bCheckForUnits && (UnitSystem.None != width_units))
            attribs.Units = width_units;
          attribs.Width = d_width;
          return (true);
          }
        }
      if (0 == string.Compare("height", name, StringComparison.OrdinalIgnoreCase))
        {
        var height_units = UnitSystem.None;
        if (ConvertStringToNumber(value, out double d_height, ref height_units, false))
          {
          if (bCheckForUnits && (UnitSystem.None != height_units))
            attribs.Units = height_units;
          attribs.Height = d_height;
          return (true);
          }
        }
      if (0 == string.Compare("xlink:href", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Xlink = value;
        return (true);
        }
      if (0 == string.Compare("d", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Path = value;
        return (true);
        }
      if (0 == string.Compare("class", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.ClassName = value;
        return (true);
        }
      if (0 == string.Compare("style", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Style = value;
        return (true);
        }
      if (0 == string.Compare("id", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Id = value;
        return (true);
        }
      if ((0 == string.Compare("cx", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_cx))
        {
        attribs.Cx = d_cx;
        return (true);
        }
      if ((0 == string.Compare("fx", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double fx))
        {
        attribs.Fx = fx;
        return (true);
        }
      if ((0 == string.Compare("fy", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double fy))
        {
        attribs.Fy = fy;
        return (true);
        }
      // fr is accepted only on gradient elements.
      if (gradientNode && (0 == string.Compare("fr", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_fr))
        {
        attribs.Fr = d_fr;
        return (true);
        }
      if ((0 == string.Compare("cy", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_cy))
        {
        attribs.Cy = d_cy;
        return (true);
        }
      if ((0 == string.Compare("dx", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_dx))
        {
        attribs.Dx = d_dx;
        return (true);
        }
      if ((0 == string.Compare("dy", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_dy))
        {
        attribs.Dy = d_dy;
        return (true);
        }
      if ((0 == string.Compare("r", name, StringComparison.OrdinalIgnoreCase)) && ReadCoordinate(ref attribs, name, value, gradientNode, out double d_r))
        {
        attribs.R = d_r;
        return (true);
        }
      if ((0 == string.Compare("rx", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_rx))
        {
        attribs.Rx = d_rx;
        return (true);
        }
      if ((0 == string.Compare("ry", name, StringComparison.OrdinalIgnoreCase)) && ConvertStringToNumber(value, out double d_ry))
        {
        attribs.Ry = d_ry;
        return (true);
        }

      //' Destination strings
      if (0 == string.Compare("points", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Numbers = ParseMultiNumberString(value);
        return (true);
        }

      if (0 == string.Compare("transform", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Xform = ConvertTransform(value, flipY);
        return (true);
        }
      if (0 == string.Compare("rotate", name, StringComparison.OrdinalIgnoreCase))
        {
        attribs.Rotate = ConvertNumberList(value);
        return (true);
        }
      if (0 == string.Compare("fill", name, StringComparison.OrdinalIgnoreCase))
        {
        // A url fill records the gradient id and is ignored if the url cannot be parsed. "none"
        // clears the fill, and any other value is converted as a color.
        if (value.StartsWith("url", StringComparison.OrdinalIgnoreCase))
          {
          string url_id = ParseUrlReference(value);
          if (!String.IsNullOrEmpty(url_id))
            attribs.FillUrl = url_id;
          }
        else if (0 == string.Compare("none", value, StringComparison.OrdinalIgnoreCase))
            attribs.FillColorIsSet = 0;
        else
          attribs.FillColor = ConvertColor(value);
        }
      if (0 == string.Compare("stroke", name, StringComparison.OrdinalIgnoreCase))
        {
        if (0 == string.Compare("none", value, StringComparison.OrdinalIgnoreCase))
          attribs.StrokeIsNone = true;
        else
          {
          attribs.StrokeColor = ConvertColor(value);
          attribs.StrokeIsNone = false;
          }
        return (true);
        }
      if (0 == string.Compare("clip-path", name, StringComparison.OrdinalIgnoreCase))
        {
        // Each clip-path reference is stored with an identity transform.
        attribs.AddClipPath(ParseUrlReference(value), Transform.Identity);
        return (true);
        }
      if (0 == string.Compare("clip-rule", name, StringComparison.OrdinalIgnoreCase))
        {
        // Only evenodd switches the rule on; nonzero, or any other value, leaves it as it was.
        if (0 == string.Compare("evenodd", value, StringComparison.OrdinalIgnoreCase))
          attribs.ClipRuleEvenOdd = true;

        return (true);
        }
      if (0 == string.Compare("stroke-linejoin", name, StringComparison.OrdinalIgnoreCase))
        {
        // miter-clip maps to miter and arcs to round; unknown values fall through and leave the
        // join unchanged.
        if (0 == string.Compare("miter", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineJoin = LineJoinStyle.Miter; return (true); }
        if (0 == string.Compare("miter-clip", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineJoin = LineJoinStyle.Miter; return (true); }
        if (0 == string.Compare("round", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineJoin = LineJoinStyle.Round; return (true); }
        if (0 == string.Compare("bevel", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineJoin = LineJoinStyle.Bevel; return (true); }
        if (0 == string.Compare("arcs", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineJoin = LineJoinStyle.Round; return (true); }
        };
      if (0 == string.Compare("stroke-linecap", name, StringComparison.OrdinalIgnoreCase))
        {
        if (0 == string.Compare("butt", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineCap = LineCapStyle.Flat; return (true); }
        if (0 == string.Compare("round", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineCap = LineCapStyle.Round; return (true); }
        if (0 == string.Compare("square", value, StringComparison.OrdinalIgnoreCase))
          { attribs.LineCap = LineCapStyle.Square; return (true); }
        };
      double d_stroke_width;
      if (0 == string.Compare("stroke-width", name, StringComparison.OrdinalIgnoreCase) && ConvertStringToNumber(value, out d_stroke_width))
        {
        attribs.StrokeWidth = d_stroke_width;
        return (true);
        }
      double d_opacity;
      if (0 == string.Compare("opacity", name, StringComparison.OrdinalIgnoreCase) && ConvertStringToNumber(value, out d_opacity))
        {
        attribs.Opacity = d_opacity;
        return (true);
        }
      // Accepts a fraction or a percentage, clamped to 0..1; the first letter of the name decides
      // whether fill or stroke is set.
      if (0 == string.Compare("fill-opacity", name, StringComparison.OrdinalIgnoreCase)
        || 0 == string.Compare("stroke-opacity", name, StringComparison.OrdinalIgnoreCase))
        {
          bool percent = value.EndsWith("%", StringComparison.Ordinal);
          double op;
          if (double.TryParse(percent ? value.Substring(0, value.Length - 1) : value,
            NumberStyles.Float, CultureInfo.InvariantCulture, out op))
          {
            op = Math.Max(0.0, Math.Min(1.0, percent ? op / 100.0 : op));
            if ('f' == char.ToLowerInvariant(name[0]))
              attribs.FillOpacity = op;
            else
              attribs.StrokeOpacity = op;
            return (true);
          }
        }

      return (false);

    }

    /// <summary>
    /// Reads an element's own attributes, never the stack. Presentation attributes come first, then
    /// the stylesheet rules that match the element's name and class (so class must already be
    /// read), then its style attribute. Null or empty collections give a default attribute set.
    /// </summary>
    private SvgAttributes ReadSvgAttributes(XmlAttributeCollection xmlAttribs, string nodeType = "", bool flipY = true, bool gradientNode = false)
      {
      SvgAttributes attribs = new SvgAttributes();

      if ((null == xmlAttribs) || (0 >= xmlAttribs.Count))
        return (attribs);    // no attribs?

      int attribs_count = xmlAttribs.Count;
      for (int attrib_index = 0; attribs_count > attrib_index; attrib_index++)
        SetSvgAttribute(ref attribs, xmlAttribs[attrib_index].Name, xmlAttribs[attrib_index].Value, flipY, gradientNode);

      // Now that attributes may conditionally define class property, read in the stylesheet last
      StackStyleSheetAttributes(attribs, nodeType);

      // Style attributes are the element's most specific presentation state.
      // They overwrite stylesheet and presentation attributes.
      if (!string.IsNullOrEmpty(attribs.Style))
        attribs.StackSvgAttributes(ReadSvgAttributesFromStyle(attribs.Style), false);

      return (attribs);

    }

    /// <summary>
    /// Stacks the CSS rules that apply to one element: the element-name rule, then .class rules in
    /// CSS order, then name.class rules in CSS order. Later entries are stacked over earlier ones.
    /// Selectors are looked up by exact string, so only those three forms are applied. Example:
    /// class "b a" on a rect looks up "rect", ".a"/".b" sorted by first appearance, then
    /// "rect.a"/"rect.b" sorted the same way.
    /// </summary>
    private void StackStyleSheetAttributes(SvgAttributes attribs, string nodeType)
    {
      if (m_style_list.Count == 0)
        return;

      bool node_specific = !string.IsNullOrEmpty(nodeType);
      char[] whitespace = new char[] { ' ', '\t', '\r', '\n' };
      string[] class_split = attribs.ClassName.Split(whitespace, StringSplitOptions.RemoveEmptyEntries);

      var selectors = new List<string>(class_split.Length * 2 + 1);
      if (node_specific)
        selectors.Add(nodeType); // "g, path, image, use, polygon, rect, circle ...""

      // Element rules come first, then class rules and element+class rules,
      // each group in CSS document order.
      var class_rules = new List<string>(class_split.Length);
      foreach (string class_name in class_split)
        class_rules.Add("." + class_name);
      class_rules.Sort(CompareStyleRuleOrder);
      selectors.AddRange(class_rules);

      if (node_specific)
        {
        var qualified_rules = new List<string>(class_split.Length);
        foreach (string class_name in class_split)
          qualified_rules.Add(nodeType + "." + class_name);
        qualified_rules.Sort(CompareStyleRuleOrder);
        selectors.AddRange(qualified_rules);
        }

      foreach (string selector in selectors)
      {
        SvgAttributes style_attribs;
        if (m_style_list.TryGetValue(selector, out style_attribs))
          attribs.StackSvgAttributes(style_attribs, false);
      }

    }

    /// <summary>
    /// Sorts selectors by first appearance in the CSS; unknown selectors go last.
    /// </summary>
    private int CompareStyleRuleOrder(string selectorA, string selectorB)
    {
      int orderA;
      if (!m_style_order.TryGetValue(selectorA, out orderA))
        orderA = int.MaxValue;

      int orderB;
      if (!m_style_order.TryGetValue(selectorB, out orderB))
        orderB = int.MaxValue;

      return (orderA.CompareTo(orderB));
    }

    /// <summary>
    /// Merges the whole attribute stack from outermost to innermost, passing true only for the
    /// first entry, then stacks the element's own attributes on top. The id is taken only from the
    /// element, never inherited. The current display order is stamped on the result.
    /// </summary>
    private SvgAttributes GetStackedSvgAttributes(XmlAttributeCollection xmlAttribs, string nodeType = "")
    {
      var attribs = new SvgAttributes(); // our final set
      int stack_count = m_attribs_stack.Count;
      for (int i = 0; stack_count > i; i++)
        attribs.StackSvgAttributes(m_attribs_stack[i], (0 == i));

      SvgAttributes temp_attribs = ReadSvgAttributes(xmlAttribs, nodeType);

      attribs.StackSvgAttributes(temp_attribs, false);
      attribs.Id = temp_attribs.Id;

      attribs.DisplayOrder = m_display_order;

      return (attribs);

    }

    /// <summary>
    /// Like the polygon reader, but nearly equal consecutive points are removed first and the
    /// polyline is left open.
    /// </summary>
    protected List<SvgRhinoObject> Read_polyline_Node(XmlNode node)
      {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      Polyline polyline = null;

      if (null != attribs.Numbers)
        {
        int num_numbers = attribs.Numbers.Length;
        Math.DivRem(num_numbers, 2, out int num_numbers_mod_2);
        if (0 != num_numbers_mod_2)
          return (null);  // They're not X,Y pairs

        polyline = new Polyline(num_numbers / 2);
        for (int i = 0; (num_numbers > i); i+=2)
            polyline.Add(attribs.Numbers[i], -attribs.Numbers[i + 1], 0);
        }

      if (null != polyline)
        polyline.RemoveNearlyEqualSubsequentPoints(RhinoMath.ZeroTolerance);
      if ((null != polyline) && polyline.IsValid)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            polyline.Transform(attribs.Xform);
          };

        var curve_list = new List<Curve>() { new PolylineCurve(polyline) };
        return (CreateObjectList( curve_list, ref attribs ));
      }

      return (null);

    }


    /// <summary>
    /// Appends a curve, flattening a polycurve into its segments so the target keeps one level of
    /// segments. A null curve or null target adds nothing.
    /// </summary>
    private void AddCurveToPolyCurve(PolyCurve polycurve, Curve crv)
    {
      if (null != crv)
      {
        if (crv is PolyCurve)
        {
          var inner_polycurve = crv as PolyCurve;
          int inner_curve_count = inner_polycurve.SegmentCount;
          for (var i = 0; inner_curve_count > i; i++)
            if (null != polycurve)
              polycurve.Append(inner_polycurve.SegmentCurve(i));
        }
        else if (null != polycurve)
          polycurve.Append(crv);
      };
    }

    /// <summary>
    /// Builds a rect's outline, with y negated, starting at the top-left. Sharp corners give four
    /// lines. Rounded corners give eight pieces with elliptical arcs, using one radius for both
    /// when only one is given and clamping each to half the side. With a visible stroke the size
    /// grows by the stroke width. Example: width 40, height 100, rx 30 and no ry give ry 30 and rx
    /// clamped to 20.
    /// </summary>
    private PolyCurve GetRectanglePolyCurve(SvgAttributes attribs)
    {
      var rect = new PolyCurve();

      double x_radius = attribs.Rx;
      double y_radius = attribs.Ry;

      //These coordinates are coming as SVG coordinates.
      double xDiff = attribs.Width;
      double yDiff = attribs.Height;
      if (attribs.StrokeColorIsSet && (0.0 != attribs.StrokeWidth))
        {
        // This is so, in case there infact is a stroke visible, the rounded corners will
        // will be drawn as if they are drawn on the midline, as they would be in an editor
        // such as Illustrator.
        xDiff += attribs.StrokeWidth;
        yDiff += attribs.StrokeWidth;
        };

      if ((0.0 >= x_radius) && (0.0 >= y_radius))
        {
        // If neither round edge dimension is filled,
        // draw a rectangle with right angles.
        rect = new PolyCurve();

        rect.Append(new Line(new Point3d(attribs.X, -attribs.Y, 0), new Point3d(attribs.X + xDiff, -attribs.Y, 0)));
        rect.Append(new Line(new Point3d(attribs.X + xDiff, -attribs.Y, 0), new Point3d(attribs.X + xDiff, -attribs.Y - yDiff, 0)));
        rect.Append(new Line(new Point3d(attribs.X + xDiff, -attribs.Y - yDiff, 0), new Point3d(attribs.X, -attribs.Y - yDiff, 0)));
        rect.Append(new Line(new Point3d(attribs.X, -attribs.Y - yDiff, 0), new Point3d(attribs.X, -attribs.Y, 0)));
        }
      else
        {
          // If only one radius is given, use it for both
          if (0 >= x_radius)
            x_radius = y_radius;
          else
            if (0 >= y_radius)
            y_radius = x_radius;

          // from the spec:
          // If the x-axis-radius is larger than half the width of the rectangle,
          // then set rx to half the width.
          // If the y-axis-radius is larger than half the height of the rectangle,
          // then set ry to half the height.

          if (xDiff / 2.0 < x_radius)
            x_radius = xDiff / 2.0;
          if (yDiff / 2.0 < y_radius)
            y_radius = yDiff / 2.0;

          Point3d start_pt;
          Point3d end_pt = new Point3d(attribs.X + x_radius, -attribs.Y, 0);

          // Top edge
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + xDiff - x_radius, -attribs.Y, 0);
          rect.Append(new Line(start_pt, end_pt));

          // Upper right corner
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + xDiff, -(attribs.Y + y_radius), 0) ;
          AddCurveToPolyCurve(rect, CalculateEllipticalArc(x_radius,
            y_radius, 0, false, true, start_pt, end_pt));

          // Right edge
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + xDiff, -(attribs.Y + yDiff - y_radius), 0);
          rect.Append(new Line(start_pt, end_pt));

          // Lower right corner
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + xDiff - x_radius, -(attribs.Y + yDiff), 0);
          AddCurveToPolyCurve(rect, CalculateEllipticalArc(x_radius, y_radius, 0, false, true, start_pt, end_pt));


          // Bottom edge
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + x_radius, -(attribs.Y + yDiff), 0);
          rect.Append(new Line(start_pt, end_pt));

          // Lower left corner
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X, -(attribs.Y + yDiff - y_radius), 0);
          AddCurveToPolyCurve(rect, CalculateEllipticalArc(x_radius,
            y_radius, 0, false, true, start_pt, end_pt));

          // Left edge
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X, -(attribs.Y + y_radius), 0);
          rect.Append(new Line(start_pt, end_pt));

          // Upper left corner, back to the start
          start_pt = end_pt;
          end_pt = new Point3d(attribs.X + x_radius, -attribs.Y, 0);
          AddCurveToPolyCurve(rect, CalculateEllipticalArc(x_radius, y_radius, 0, false, true, start_pt, end_pt));
        }

      return (rect);
      }


    /// <summary>
    /// Builds the rectangle outline, transforms it unless identity, and passes it on. An invalid
    /// outline yields null.
    /// </summary>
    protected List<SvgRhinoObject> Read_rect_Node(XmlNode node)
      {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);
      if (null == attribs)
        return (null);

      PolyCurve rect = GetRectanglePolyCurve(attribs);

      if ((null != rect) && rect.IsValid)
        {
        if (attribs.Xform.IsValid)
          {
          if (!attribs.Xform.IsIdentity)
            rect.Transform(attribs.Xform);
          };

        var curve_list = new List<Curve>() { rect } ;
        return (CreateObjectList(curve_list, ref attribs));
        }

        return (null);

      }

    protected bool Read_script_Node( XmlNode node ) { return(true); }
    protected bool Read_set_Node( XmlNode node ) { return(true); }
    protected bool Read_solidcolor_Node( XmlNode node ) { return(true); }
    protected bool Read_stop_Node( XmlNode node ) { return(true); }

    /// <summary>
    /// Parses a style string into a fresh attribute set. A declaration is used only when it splits
    /// on ':' into exactly two non-empty parts, so values that contain a colon are skipped.
    /// </summary>
    private SvgAttributes ReadSvgAttributesFromStyle(string style)
      {
        var attribs = new SvgAttributes();
        char[] split_semicolon = new char[] { ';' };

        var attribs_style = style.Split(split_semicolon, StringSplitOptions.RemoveEmptyEntries);

        int attribs_count = attribs_style.Length;
        for (int index = 0; attribs_count > index; index++)
          {
          attribs_style[index] = attribs_style[index].Trim();
          var split_colon = new char[] { ':' };
          var split_group = attribs_style[index].Split(split_colon, StringSplitOptions.RemoveEmptyEntries);
          if (2 == split_group.Length)
            SetSvgAttribute(ref attribs, split_group[0], split_group[1]);
          };

      return (attribs);
      }

    /// <summary>
    /// Adds the element's CSS text to the rule list. Attributes are resolved as each element is
    /// read, so these rules apply only to elements read after this style element.
    /// </summary>
    protected bool Read_style_Node(XmlNode node)
    {
      string css = node.InnerText;
      if (string.IsNullOrEmpty(css))
        return (false);

      ReadStyleRules(css);
      return (true);
    }

    private void ReadStyleRules(string css)
    {
      css = RemoveCssComments(css);

      int pos = 0;
      int css_length = css.Length;

      while ( pos < css_length )
        {
        int open_brace = css.IndexOf('{', pos);
        if (0 > open_brace)
          break;

        string raw_selector = css.Substring(pos, open_brace - pos);
        int selector_end = raw_selector.LastIndexOf(';');
        if (0 <= selector_end)
          raw_selector = raw_selector.Substring(selector_end + 1);
        raw_selector = raw_selector.Trim();

        int close_brace = FindClosingBrace(css, open_brace);
        string style_body = (0 > close_brace)
          ? css.Substring(open_brace + 1)
          : css.Substring(open_brace + 1, close_brace - open_brace - 1);

        if (!raw_selector.StartsWith("@", StringComparison.Ordinal))
          {
          char[] selector_separator = new char[] { ',' };
          string[] selectors = raw_selector.Split(selector_separator, StringSplitOptions.RemoveEmptyEntries);
          foreach (string selector in selectors)
            AddStyleRule(selector, style_body);
          }

        pos = (0 > close_brace) ? css_length : close_brace + 1;
        }
    }

    /// <summary>
    /// Returns the index of the '}' that balances the '{' at open_idx, counting nesting depth, or
    /// -1 when the braces never balance.
    /// </summary>
    private static int FindClosingBrace(string css, int open_idx)
    {
      int depth = 0;
      for (int i = open_idx; i < css.Length; i++)
      {
        if ('{' == css[i])
          depth++;
        else if ('}' == css[i] && 0 == --depth)
          return (i);
      }
      return (-1);
    }

    private static string RemoveCssComments(string css)
    {
      if (0 > css.IndexOf("/*", StringComparison.Ordinal))
        return (css);

      var result = new StringBuilder(css.Length);
      int pos = 0;
      while (true)
        {
        int comment = css.IndexOf("/*", pos, StringComparison.Ordinal);
        if (0 > comment)
          {
          result.Append(css, pos, css.Length - pos);
          break;
          }

        result.Append(css, pos, comment - pos);
        int comment_end = css.IndexOf("*/", comment + 2, StringComparison.Ordinal);
        if (0 > comment_end)
          break;

        pos = comment_end + 2;
        }

      return (result.ToString());
    }

    /// <summary>
    /// A repeated selector has its new declarations stacked over the existing set and keeps its
    /// first position in the order table.
    /// </summary>
    private void AddStyleRule(string selector, string declarations)
    {
      selector = selector.Trim();
      if (0 == selector.Length || string.IsNullOrEmpty(declarations))
        return;

      SvgAttributes existing;
      if (m_style_list.TryGetValue(selector, out existing))
        existing.StackSvgAttributes(ReadSvgAttributesFromStyle(declarations), false);
      else
        {
        m_style_list.Add(selector, ReadSvgAttributesFromStyle(declarations));
        m_style_order.Add(selector, m_style_list.Count);
        }
    }

    /// <summary>
    /// Reads an svg element and its children. The viewBox scale and units become the element's
    /// transform, replacing any transform attribute. In import mode the transform also converts
    /// from the svg units to the model units, so width "210mm" in a centimetre model gives 0.1 ×
    /// the viewBox scale. Otherwise the model's unit system is changed to the svg units and only
    /// the viewBox scale is applied.
    /// </summary>
    protected List<SvgRhinoObject> Read_svg_Node(XmlNode node)
      {
      bCheckForUnits = true;

      SvgAttributes attribs = ReadSvgAttributes(node.Attributes);

      if (null == attribs)
        return (null);

      double view_box_scale = ViewBoxScale(attribs);

      // The outermost viewport is used for gradients in user space
      if (0.0 >= m_viewport_width)
        {
        m_viewport_width = (0.0 < attribs.ViewBoxWidth) ? attribs.ViewBoxWidth : attribs.Width;
        m_viewport_height = (0.0 < attribs.ViewBoxHeight) ? attribs.ViewBoxHeight : attribs.Height;
        }

      // Units
      if (attribs.Units != UnitSystem.None)
        {
        if (m_options.Options.ImportMode == true)
          {
          Transform x_form = Transform.Scale(Point3d.Origin, RhinoMath.UnitScale(attribs.Units, m_rhino_doc.ModelUnitSystem) * view_box_scale);
          attribs.Xform = x_form;
          }
        else
          {
          m_rhino_doc.ModelUnitSystem = attribs.Units;

          if (1.0 != view_box_scale)
            attribs.Xform = Transform.Scale(Point3d.Origin, view_box_scale);
          };
        }
      else if (1.0 != view_box_scale)
        attribs.Xform = Transform.Scale(Point3d.Origin, view_box_scale);

      bCheckForUnits = false;

      m_attribs_stack.Add(attribs);

      XmlNodeList childlist= node.ChildNodes;

      int childlist_count = childlist.Count;

      var n_list = new List<SvgRhinoObject>();

      for (int i = 0; childlist_count > i; i++)
        {
        m_display_order++;

        List<SvgRhinoObject> list = ReadNode(childlist[i]);

        if ((null != list) && (0 < list.Count))
          n_list.AddRange(list);
        }

      m_attribs_stack.RemoveAt(m_attribs_stack.Count - 1); // pop off the attribs stack


      return (n_list);
      }

    /// <summary>
    /// Applies switch conditions. Any non-empty requiredExtensions fails, and systemLanguage must
    /// match the current UI language. An element with no attributes passes.
    /// </summary>
    private static bool PassesConditionalProcessing(XmlNode node)
    {
      XmlAttributeCollection attribs = node.Attributes;
      if ((null == attribs) || (0 >= attribs.Count))
        return (true);

      XmlNode required_extensions = attribs.GetNamedItem("requiredExtensions");
      if ((null != required_extensions) && !string.IsNullOrEmpty(required_extensions.Value.Trim()))
        return (false);

      XmlNode system_language = attribs.GetNamedItem("systemLanguage");
      if ((null != system_language) && !LanguageMatches(system_language.Value))
        return (false);

      return (true);
    }

    /// <summary>
    /// Matches a comma-separated language list against the current UI culture name, exactly or as a
    /// prefix in either direction. Example with "en-US": "en" and "en-US" both match, and "fr" does
    /// not. Empty lists fail.
    /// </summary>
    private static bool LanguageMatches(string systemLanguage)
    {
      if (string.IsNullOrEmpty(systemLanguage))
        return (false);

      string current = CultureInfo.CurrentUICulture.Name;

      char[] split_comma = new char[] { ',' };
      string[] languages = systemLanguage.Split(split_comma);

      int languages_count = languages.Length;
      for (int i = 0; languages_count > i; i++)
      {
        string language = languages[i].Trim();

        if (0 == language.Length)
          continue;

        if (0 == string.Compare(language, current, StringComparison.OrdinalIgnoreCase))
          return (true);

        if (current.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase)
          || language.StartsWith(current + "-", StringComparison.OrdinalIgnoreCase))
        {
          return (true);
        }
      }

      return (false);
    }

    /// <summary>
    /// Reads only the first element child that is not foreignObject and passes the conditions. The
    /// loop stops there even when that child produced nothing, so later alternatives are never
    /// used.
    /// </summary>
    protected List<SvgRhinoObject> Read_switch_Node(XmlNode node)
      {
      SvgAttributes attribs = ReadSvgAttributes(node.Attributes);
      if (null == attribs)
        return (null);

      m_attribs_stack.Add(attribs);

      var list = new List<SvgRhinoObject>();
      XmlNodeList childlist = node.ChildNodes;

      int childlist_count = childlist.Count;
      for (int i = 0; childlist_count > i; i++)
        {
        XmlNode childlist_node = childlist[i];
        if ((XmlNodeType.Element == childlist_node.NodeType) && (0 != string.Compare("foreignObject", childlist_node.Name, StringComparison.OrdinalIgnoreCase)) && PassesConditionalProcessing(childlist_node))
          {
          m_display_order++;

          List<SvgRhinoObject> eval_child_list = ReadNode(childlist_node);

          if ((null == eval_child_list) || (0 >= eval_child_list.Count))
            break;

          list.AddRange(eval_child_list);
          break;
          }
        }

      m_attribs_stack.RemoveAt(m_attribs_stack.Count - 1); // pop off the attribs stack

      return (list);

    }

    protected bool Read_symbol_Node( XmlNode node ) { return(true); }

    /// <summary>
    /// Returns the id stored for a dimension-style key, or Guid.Empty when none was made.
    /// </summary>
    private Guid FindDimStyle(string name)
    {
      Guid id;
      return (m_named_dim_styles.TryGetValue(name, out id)) ? id : Guid.Empty;
    }

    /// <summary>
    /// Splits a font-family list on commas and strips quotes and spaces. Example: "'My Font',
    /// serif" gives "My Font" and "serif".
    /// </summary>
    private static List<string> SplitFontFamilyList(string fontFamily)
    {
      var families = new List<string>();

      if (string.IsNullOrEmpty(fontFamily))
        return (families);

      char[] split_comma = new char[] { ',' };
      string[] split_families = fontFamily.Split(split_comma);

      int split_families_count = split_families.Length;
      for (int i = 0; split_families_count > i; i++)
      {
        string family = split_families[i].Trim().Trim(new char[] { '\'', '"' }).Trim();

        if (!string.IsNullOrEmpty(family))
          families.Add(family);
      }

      return (families);
    }

    /// <summary>
    /// A family counts as available when installed fonts list it or a quartet lookup finds it.
    /// </summary>
    private static bool IsFontFamilyAvailable(string name)
    {
      Font[] installed_fonts = Font.InstalledFonts(name);
      if ((null != installed_fonts) && (0 < installed_fonts.Length))
        return (true);

      return (null != Font.FromQuartetProperties(name, false, false));
    }

    /// <summary>
    /// Picks the first family in the list that is available, mapping generic names to their
    /// installed fonts. When none is available, the first entry is used (mapped if generic), and an
    /// empty list gives "". Results are cached per raw string.
    /// </summary>
    private string ResolveFontFamily(string fontFamily)
    {
      string resolved;
      if (m_resolved_font_families.TryGetValue(fontFamily ?? string.Empty, out resolved))
        return (resolved);

      List<string> families = SplitFontFamilyList(fontFamily);
      resolved = string.Empty;

      int families_count = families.Count;
      for (int family_index = 0; (families_count > family_index) && string.IsNullOrEmpty(resolved); family_index++)
      {
        string family = families[family_index];
        string mapped;
        if (m_generic_font_families.TryGetValue(family, out mapped))
          family = mapped;

        if (IsFontFamilyAvailable(family))
          resolved = family;
      }

      if (string.IsNullOrEmpty(resolved) && 0 < families.Count)
        resolved = m_generic_font_families.TryGetValue(families[0], out string generic) ? generic : families[0];

      m_resolved_font_families[fontFamily ?? string.Empty] = resolved;
      return (resolved);
    }

    /// <summary>
    /// Prefers the rich-text lookup. Otherwise it constructs the font directly, using a fixed
    /// default family when the resolved name is empty.
    /// </summary>
    private Font CreateFont(string fontFamily, bool bBold, bool bItalic, bool bUnderlined, bool bStrikethrough)
    {
      string resolved_family = ResolveFontFamily(fontFamily);
      Font rich_font = Font.FromRichTextProperties(resolved_family, bBold, bItalic, bUnderlined, bStrikethrough);
      if (null != rich_font)
        return (rich_font);

      return (new Font(string.IsNullOrEmpty(resolved_family) ? "Arial" : resolved_family,
        bBold ? Font.FontWeight.Bold : Font.FontWeight.Normal,
        bItalic ? Font.FontStyle.Italic : Font.FontStyle.None,
        bUnderlined,
        bStrikethrough));
    }

    /// <summary>
    /// Returns a dimension style for the text attributes, made once per key. The key combines
    /// family, size, transform scale, alignment, italic, bold, underline and strike-through, for
    /// example "MyFont_12_x2_middle_bold". The text height comes from the SVG em size scaled to
    /// capital height and by the transform. Example: size 12, capital ascent 700 per 1000 units and
    /// scale 2 give 12 × 0.7 × 2 = 16.8.
    /// </summary>
    private DimensionStyle FindOrCreateDimStyle(SvgAttributes attribs)
    {
      string resolved_family = ResolveFontFamily(attribs.FontFamily);
      double xform_scale = XformScale(attribs.Xform);

      // Dimension styles are cached by font name, size, scale, alignment and
      // text decoration
      string uniqueKey = string.IsNullOrEmpty(resolved_family)
        ? string.Format("Arial_{0}", attribs.FontSize)
        : string.Format("{0}_{1}", resolved_family, attribs.FontSize);

      if (1.0 != xform_scale)
         uniqueKey = string.Format("{0}_x{1}", uniqueKey, xform_scale);

      TextHorizontalAlignment alignment = TextHorizontalAlignment.Left;
      if (!string.IsNullOrEmpty(attribs.TextAnchor))
        {
        if (0 <= attribs.TextAnchor.IndexOf("left", StringComparison.OrdinalIgnoreCase))
          {
          uniqueKey = string.Format(uniqueKey + "_left");
          alignment = TextHorizontalAlignment.Left;
          }
        else if (0 <= attribs.TextAnchor.IndexOf("start", StringComparison.OrdinalIgnoreCase))
          {
          uniqueKey = string.Format(uniqueKey + "_start");
          alignment = TextHorizontalAlignment.Left;
          }
        else if (0 <= attribs.TextAnchor.IndexOf("middle", StringComparison.OrdinalIgnoreCase))
          {
          uniqueKey = string.Format(uniqueKey + "_middle");
          alignment = TextHorizontalAlignment.Center;
          }
        else if (0 <= attribs.TextAnchor.IndexOf("right", StringComparison.OrdinalIgnoreCase))
          {
          uniqueKey = string.Format(uniqueKey + "_right");
          alignment = TextHorizontalAlignment.Right;
          }
        else if (0 <= attribs.TextAnchor.IndexOf("end", StringComparison.OrdinalIgnoreCase))
          {
          uniqueKey = string.Format(uniqueKey + "_end");
          alignment = TextHorizontalAlignment.Right;
          };
        };

      bool bItalic = false;
      bool bBold = false;
      bool bUnderlined = false;
      bool bStrikethrough = false;

      if (0 <= attribs.FontStyle.IndexOf("italic", StringComparison.OrdinalIgnoreCase))
      {
        uniqueKey = string.Format(uniqueKey + "_italic");
        bItalic = true;
      }

      if (0 <= attribs.FontWeight.IndexOf("bold", StringComparison.OrdinalIgnoreCase))
      {
        uniqueKey = string.Format(uniqueKey + "_bold");
        bBold = true;
      }

      if (0 <= attribs.TextDecoration.IndexOf("underline", StringComparison.OrdinalIgnoreCase))
      {
        uniqueKey = string.Format(uniqueKey + "_underlined");
        bUnderlined = true;
      }

      if (0 <= attribs.TextDecoration.IndexOf("line-through", StringComparison.OrdinalIgnoreCase))
      {
        uniqueKey = string.Format(uniqueKey + "_strikethrough");
        bStrikethrough = true;
      }

      DimensionStyle dstyle = m_rhino_doc.DimStyles.Find(FindDimStyle(uniqueKey), true);
      if (null != dstyle)
        return dstyle;

      // The SVG font size is the em size; the dimension style is scaled by
      // the font's capital height relative to its em size
      Font newFont = CreateFont(attribs.FontFamily, bBold, bItalic, bUnderlined, bStrikethrough);
      double unit_scale = attribs.FontSize;
      if (0 < newFont.UnitsPerEm && 0 < newFont.AscentOfCapital)
        unit_scale = attribs.FontSize * newFont.AscentOfCapital / newFont.UnitsPerEm;

      unit_scale *= xform_scale;

      dstyle = new DimensionStyle()
        {
        Font = newFont,
        DimensionScale = unit_scale,
        TextHorizontalAlignment = alignment,
        TextVerticalAlignment = TextVerticalAlignment.Bottom
        };

      // The style is added and then fetched again from the table, so the stored id is the
      // document's.
      int index = m_rhino_doc.DimStyles.Add(dstyle, false);
      dstyle = m_rhino_doc.DimStyles[index];

      m_named_dim_styles.Add(uniqueKey, dstyle.Id);

      return (dstyle);
    }

    /// <summary>
    /// Splits a text element into runs, depth first. Text and CDATA children append to the current
    /// run. Each tspan starts a run with its merged attributes; its y is absolute when given,
    /// otherwise the previous run's y, plus any dy. NewBaseline records a change of y. While a
    /// tspan's children are read its own attributes are on the stack, and text after it starts a
    /// fresh run with the parent's attributes.
    /// </summary>
    private void CollectTextRuns(XmlNode node, SvgAttributes attribs, SvgTextRun run, List<SvgTextRun> runs)
    {
      runs.Add(run);

      XmlNodeList childlist = node.ChildNodes;

      int childlist_count = childlist.Count;
      for (int i = 0; childlist_count > i; i++)
      {
        XmlNode child = childlist[i];
        if (0 == string.Compare("#text", child.Name, StringComparison.OrdinalIgnoreCase)
          || 0 == string.Compare("#cdata-section", child.Name, StringComparison.OrdinalIgnoreCase))
        {
          if (!string.IsNullOrEmpty(child.Value))
            run.Text.Append(child.Value);
          continue;
        }

        if (0 != string.Compare("tspan", child.Name, StringComparison.OrdinalIgnoreCase))
          continue;

        SvgAttributes child_attribs = GetStackedSvgAttributes(child.Attributes, child.Name);
        if (null == child_attribs)
          continue;

        bool x_set = (null != child.Attributes && null != child.Attributes["x"]);
        bool line_set = (null != child.Attributes && null != child.Attributes["y"]);
        bool delta_x_set = (null != child.Attributes && null != child.Attributes["dx"]);
        bool delta_line_set = (null != child.Attributes && null != child.Attributes["dy"]);
        double dx = (delta_x_set) ? child_attribs.Dx : 0.0;
        double dy = (delta_line_set) ? child_attribs.Dy : 0.0;
        double previous_line = runs[runs.Count - 1].Y;
        double line = ((line_set) ? child_attribs.Y : previous_line) + dy;

        var child_run = new SvgTextRun() { Attribs = child_attribs, XIsSet = x_set, X = child_attribs.X, Dx = dx, NewBaseline = (line != previous_line), Y = line };
        m_attribs_stack.Add(ReadSvgAttributes(child.Attributes, child.Name));
        CollectTextRuns(child, child_attribs, child_run, runs);
        m_attribs_stack.RemoveAt(m_attribs_stack.Count - 1);

        // A following sibling continues after this tspan without becoming
        // part of its style span.
        run = new SvgTextRun() { Attribs = attribs, Y = runs[runs.Count - 1].Y };
        runs.Add(run);
      }
    }

    /// <summary>
    /// Consecutive runs are merged into one text entity only when there is no new baseline and no
    /// dx, the transforms are equal, and they resolve to the same dimension style and object color.
    /// This check may create dimension styles as a side effect.
    /// </summary>
    private bool CanJoinTextRuns(SvgTextRun first, SvgTextRun next)
      {
      if (next.NewBaseline || 0.0 != next.Dx)
        return (false);

      if (first.Attribs.Xform != next.Attribs.Xform)
        return (false);

      // Joined runs share one dimension style and one object color.
      DimensionStyle first_dimstyle = FindOrCreateDimStyle(first.Attribs);
      DimensionStyle next_dimstyle = FindOrCreateDimStyle(next.Attribs);
      if (first_dimstyle.Id != next_dimstyle.Id)
        return (false);

      ObjectAttributes first_attribs = CreateObjectAttributes(first.Attribs, false);
      ObjectAttributes next_attribs = CreateObjectAttributes(next.Attribs, false);
      bool equal_color = first_attribs.ObjectColor == next_attribs.ObjectColor
        && first_attribs.ColorSource == next_attribs.ColorSource;
      first_attribs.Dispose();
      next_attribs.Dispose();

      return (equal_color);
    }

    /// <summary>
    /// Places one text entity and returns the pen x for the next run. x is the run's own x when
    /// set, otherwise the pen, plus dx. The advance is measured before the transform is applied, so
    /// it stays in SVG units. Empty or invalid text adds nothing and returns x.
    /// </summary>
    private double AddTextEntityForRun(SvgTextRun run, string str, double penX, List<SvgRhinoObject> objectList)
      {
      double x = (run.XIsSet ? run.X : penX) + run.Dx;

      if (String.IsNullOrEmpty(str))
          return (x);

      // Backslashes are doubled before the string reaches TextEntity.Create.
      str = str.Replace("\\", "\\\\");
      DimensionStyle dimstyle = FindOrCreateDimStyle(run.Attribs);
      TextEntity textEntity = TextEntity.Create(str, new Plane(new Point3d(x, -run.Y, 0), Vector3d.XAxis, Vector3d.YAxis), dimstyle, false, 0.0, 0.0);

      if ((null == textEntity) || !textEntity.IsValid)
        {
        return (x);
        }

      double next_x = x + textEntity.TextModelWidth * dimstyle.TextHeight * dimstyle.DimensionScale / XformScale(run.Attribs.Xform);
      if (run.Attribs.Xform.IsValid)
        {
        if (!run.Attribs.Xform.IsIdentity)
          textEntity.Transform(run.Attribs.Xform);
        };

      objectList.Add(new SvgRhinoObject() { Object = textEntity, Attribs = CreateObjectAttributes(run.Attribs, false) });
      return (next_x);
    }

    /// <summary>
    /// Builds the text entities for a text element. The root run starts at x + dx and y + dy, runs
    /// are collected and joined, and the pen advances across joined groups. Returns null when no
    /// text object was made.
    /// </summary>
    protected List<SvgRhinoObject> Read_text_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes, node.Name);

      if (null == attribs)
        return (null);

      var root = new SvgTextRun()
        {
        Attribs = attribs,
        XIsSet = true,
        X = attribs.X,
        Dx = attribs.Dx,
        Y = attribs.Y + attribs.Dy
        };

      var runs = new List<SvgTextRun>();
      m_attribs_stack.Add(ReadSvgAttributes(node.Attributes, node.Name));
      CollectTextRuns(node, attribs, root, runs);
      m_attribs_stack.RemoveAt(m_attribs_stack.Count - 1);

      var object_list = new List<SvgRhinoObject>();
      var text = new StringBuilder();
      SvgTextRun joined_run = null;
      double pen_x = root.X + root.Dx;

      int run_count = runs.Count;
      for (int i = 0; run_count > i; i++)
        {
        SvgTextRun run = runs[i];
        if (0 == run.Text.Length)
          continue;

        if ((null != joined_run) && !CanJoinTextRuns(joined_run, run))
          {
          pen_x = AddTextEntityForRun(joined_run, text.ToString(), pen_x, object_list);
          joined_run = null;
          text.Length = 0;
          }

        if (null == joined_run)
          joined_run = run;

        text.Append(run.Text.ToString());
        }

      if (null != joined_run)
        AddTextEntityForRun(joined_run, text.ToString(), pen_x, object_list);

      if (0 >= object_list.Count)
        return (null);

      return (object_list);

    }

    protected bool Read_textPath_Node( XmlNode node ) { return(true); }
    protected bool Read_title_Node( XmlNode node ) { return(true); }
    protected List<SvgRhinoObject> Read_tspan_Node( XmlNode node ) { return(null); }
    protected bool Read_unknown_Node( XmlNode node ) { return(true); }

    /// <summary>
    /// Turns a use element into one block instance. The target id after '#' is looked up among the
    /// document's instance definitions, so the defs must have been read before this element. The
    /// reference transform, applied right to left, undoes the stack transform stored when the
    /// definition was made, offsets by (x, -y), then applies the use transform. Unknown targets
    /// yield null.
    /// </summary>
    protected List<SvgRhinoObject> Read_use_Node(XmlNode node)
    {
      SvgAttributes attribs = GetStackedSvgAttributes(node.Attributes);

      if (null == attribs)
        return (null);

      if (!String.IsNullOrEmpty(attribs.Xlink) && ('#' == attribs.Xlink[0]))
        {
          InstanceDefinition def = m_rhino_doc.InstanceDefinitions.Find(attribs.Xlink.Substring(1));
          if (null != def)
            {
              Transform resource_transform = Transform.Identity;
              Transform resource_xform;
              if (m_definition_xforms.TryGetValue(def.Name, out resource_xform))
              {
                  Transform inv;
                  if (resource_xform.TryGetInverse(out inv))
                      resource_transform = inv;
              }
              var svgRhinoObject = new SvgRhinoObject()
              {
                InstanceDefId = def.Id,
                InstanceRefXform = attribs.Xform * Transform.Translation(attribs.X, -attribs.Y, 0) * resource_transform,
                Attribs = CreateObjectAttributes(attribs, false)
              };
              return (new List<SvgRhinoObject>() { svgRhinoObject });
            };
        };

      return (null) ;
    }
    protected List<SvgRhinoObject> Read_video_Node( XmlNode node ) { return(null); }
    protected List<SvgRhinoObject> Read_view_Node( XmlNode node ) { return(null); }

    /// <summary>
    /// Sends an element to its reader by the lower-cased first letter, then by full name ignoring
    /// case, and collects what it returns. Readers that return bool add nothing. Text and CDATA
    /// nodes have names starting with '#' and yield an empty list; only a null node gives null.
    /// </summary>
    protected List<SvgRhinoObject> ReadNode(XmlNode node)
      {
      if (null == node)
        return (null);

      var list = new List<SvgRhinoObject>();

      switch ( char.ToLowerInvariant(node.Name[0]) )
        {
        case 'a':
          if ( 0 == string.Compare("a", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_a_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("animate", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_animate_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("animateMotion", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_animateMotion_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("animateTransform", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_animateTransform_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("audio", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_audio_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            };
          break;

        case 'c':
          if ( 0 == string.Compare("canvas", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_canvas_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("circle", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_circle_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("clipPath", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_clipPath_Node(node);
            }
          else if ( 0 == string.Compare("cursor", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_cursor_Node(node);
            };
          break;

        case 'd':
          if (0 == string.Compare("defs", node.Name, StringComparison.OrdinalIgnoreCase))
            {
             // <defs> elements may be freely interweaved with other elements and their nodes do not
             // result in visible graphic objects themselves.
              Read_defs_Node(node);
            }
          else if ( 0 == string.Compare("desc", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              //'deals with item descriptions
              Read_desc_Node(node);
            }
          else if ( 0 == string.Compare("discard", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_discard_Node(node);
            };
          break;

        case 'e':
          if ( 0 == string.Compare("ellipse", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_ellipse_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          break;

        case 'f':
          // Any name starting with "fe" is treated as a filter primitive.
          if ( 0 == string.Compare("fe", 0, node.Name, 0, 2, StringComparison.OrdinalIgnoreCase))
            {
              Read_fe_Node(node);
            }
          else if ( 0 == string.Compare("filter", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_filter_Node(node);
            }
          else if ( 0 == string.Compare("foreignObject", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_foreignObject_Node(node);
            };
          break;

        case 'g':
          if ( 0 == string.Compare("g", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_g_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            };
          break;

        case 'h':
          if ( 0 == string.Compare("hatch", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_hatch_Node(node);
            }
          else if ( 0 == string.Compare("hatchpath", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_hatchpath_Node(node);
            };
          break;

        case 'i':
          if ( 0 == string.Compare("iframe", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_iframe_Node(node);
            }
          else if ( 0 == string.Compare("image", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_image_Node(node);
            };
          break;

        case 'l':
          if ( 0 == string.Compare("line", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_line_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("linearGradient", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_Gradient_Node(node, 0);
            };
          break;

        case 'm':
          if ( 0 == string.Compare("marker", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_marker_Node(node);
            }
          else if ( 0 == string.Compare("mask", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_mask_Node(node);
            }
          else if ( 0 == string.Compare("mesh", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_mesh_Node(node);
            }
          else if ( 0 == string.Compare("meshgradient", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_meshgradient_Node(node);
            }
          else if ( 0 == string.Compare("meshpatch", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_meshpatch_Node(node);
            }
          else if ( 0 == string.Compare("meshrow", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_meshrow_Node(node);
            }
          else if ( 0 == string.Compare("metadata", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_metadata_Node(node);
            }
          else if ( 0 == string.Compare("mpath", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_mpath_Node(node);
            };
          break;

        case 'p':
          if ( 0 == string.Compare("path", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_path_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("pattern", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_pattern_Node(node);
            }
          else if ( 0 == string.Compare("polygon", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_polygon_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("polyline", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_polyline_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            };
          break;

        case 'r':
          if ( 0 == string.Compare("radialGradient", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_Gradient_Node(node, 1);
            }
          else if ( 0 == string.Compare("rect", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_rect_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            };
          break;

        case 's':
          if ( 0 == string.Compare("script", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_script_Node(node);
            }
          else if ( 0 == string.Compare("set", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_set_Node(node);
            }
          else if ( 0 == string.Compare("solidcolor", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_solidcolor_Node(node);
            }
          else if ( 0 == string.Compare("stop", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_stop_Node(node);
            }
          else if ( 0 == string.Compare("style", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_style_Node(node);
            }
          else if ( 0 == string.Compare("svg", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_svg_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("switch", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_switch_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("symbol", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_symbol_Node(node);
            };
          break;

        case 't':
          if ( 0 == string.Compare("text", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_text_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("textPath", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_textPath_Node(node);
            }
          else if ( 0 == string.Compare("title", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_title_Node(node);
            }
          else if ( 0 == string.Compare("tspan", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              Read_tspan_Node(node);
            };
          break;

        case 'u':
          if ( 0 == string.Compare("unknown", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              Read_unknown_Node(node);
            }
          else if ( 0 == string.Compare("use", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_use_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
                list.AddRange(eval_list);
            };
          break;

        case 'v':
          if ( 0 == string.Compare("video", node.Name, StringComparison.OrdinalIgnoreCase))
            {
              var eval_list = Read_video_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            }
          else if ( 0 == string.Compare("view", node.Name, StringComparison.OrdinalIgnoreCase) )
            {
              var eval_list = Read_view_Node(node);
              if ((null != eval_list) && (0 < eval_list.Count))
              list.AddRange(eval_list);
            };
          break;
        };

      return (list);
      }





    /// <summary>
    /// A clip region: closed loops in the clip path's coordinates and the fill rule used to test
    /// points against them.
    /// </summary>
    class SvgClipPath
    {
      public bool EvenOdd = false;
      public readonly List<Curve> Loops = new List<Curve>();
    }

    /// <summary>
    /// One raw color stop: offset t as read, before normalisation, and its color including alpha.
    /// </summary>
    class SvgGradientOffset
    {
      public double t;
      public System.Drawing.Color color;

      public SvgGradientOffset(double t_in, System.Drawing.Color color_in)
      {
        t = t_in;
        color = color_in;
      }
    }

    class SvgGradient
      {
      public SvgAttributes attribs;
      public List<SvgGradientOffset> offsets;
      /// <summary>
      /// 0 for linear and 1 for radial, as passed to Read_Gradient_Node.
      /// </summary>
      public int gradtype;

      public SvgGradient(SvgAttributes attrs, List<SvgGradientOffset> offsets_in ,int gtype)
        {
        attribs = attrs;
        offsets = offsets_in;
        gradtype = gtype;
        }

      // A gradient paint server with zero color stops paints nothing.
      public bool HasNoStops
      {
        get { return (null == offsets || 0 == offsets.Count); }
      }

      // A single stop, or a radial gradient with a zero radius, paints one
      // solid color: the last stop's color.
      public bool IsSolid(out System.Drawing.Color color)
      {
        color = System.Drawing.Color.Empty;
        if (HasNoStops)
          return(false);
        var cached = NormalizedOffsets();
        // Counts the raw stops, but returns the color of the last normalised stop.
        if (1 == offsets.Count
          || (1 == gradtype && attribs.RIsSet && 0.0 >= attribs.R))
        {
          color = cached[cached.Count - 1].color;
          return (true);
        }
        return (false);
      }

      // SVG stop offsets are clamped to 0..1 and made strictly increasing;
      // the first and last stops are extended to 0 and 1.
      public List<SvgGradientOffset> NormalizedOffsets()
      {
        var normalized = new List<SvgGradientOffset>();

        if (null == offsets)
          return (normalized);

        double previous = double.NegativeInfinity;

        int offsets_count = offsets.Count;
        for (int i = 0; offsets_count > i; i++)
        {
          double offset = offsets[i].t;

          if (0.0 > offset)
            offset = 0.0;
          if (1.0 < offset)
            offset = 1.0;

          // Equal or decreasing offsets are nudged to previous + 1e-6, and stops pushed past 1 are
          // dropped. Example: offsets 0.2, 0.2, 1.0, 0.5 give 0.2, 0.200001 and 1.0, with the last
          // stop dropped. A 0 stop with the first color is then inserted in front.
          if (0 < normalized.Count && offset <= previous)
            offset = previous + 1e-6;

          if (1.0 < offset)
            continue;

          normalized.Add(new SvgGradientOffset(offset, offsets[i].color));
          previous = offset;
        }

        if (0 < normalized.Count && 0.0 < normalized[0].t)
          normalized.Insert(0, new SvgGradientOffset(0.0, normalized[0].color));

        if (0 < normalized.Count && 1.0 > normalized[normalized.Count - 1].t)
          normalized.Add(new SvgGradientOffset(1.0, normalized[normalized.Count - 1].color));

        return (normalized);
      }

      // Interpolates the color (including alpha) at gradient coordinate t
      // between the normalized stops.
      public System.Drawing.Color ColorAt(double t)
      {
        // Colors between two stops are interpolated linearly per channel and truncated. Example:
        // halfway from black to white gives 127 per channel. t beyond the last stop returns the
        // last color.
        var cached = NormalizedOffsets();
        if (0 == cached.Count)
          return (System.Drawing.Color.Black);

        if (t <= cached[0].t)
          return (cached[0].color);

        int cached_count = cached.Count;
        for (int i = 1; cached_count > i; i++)
        {
          if (t <= cached[i].t)
          {
            double span = cached[i].t - cached[i - 1].t;
            double f = (0 >= span) ? 0.0 : (t - cached[i - 1].t) / span;
            var a = cached[i - 1].color;
            var b = cached[i].color;
            return (System.Drawing.Color.FromArgb(
              (int)(a.A + (b.A - a.A) * f),
              (int)(a.R + (b.R - a.R) * f),
              (int)(a.G + (b.G - a.G) * f),
              (int)(a.B + (b.B - a.B) * f)));
          }
        }
        return (cached[cached_count - 1].color);
      }
    }

    /// <summary>
    /// One path command letter with the numbers that followed it, in order.
    /// </summary>
    class PathCommand
    {
      public char Command;
      public readonly List<double> Values;

      public PathCommand()
      {
        Command = '\0';
        Values = new List<double>();
      }
    }

    /// <summary>
    /// One styled stretch of text: its merged attributes, explicit x (used only when XIsSet), dx,
    /// baseline y, whether y changed from the previous run, and its text.
    /// </summary>
    private class SvgTextRun
    {
      internal SvgAttributes Attribs;
      internal bool XIsSet;
      internal double X;
      internal double Dx;
      internal bool NewBaseline;
      internal double Y;
      internal readonly StringBuilder Text = new StringBuilder();
    }

    /// <summary>
    /// One result of reading: either geometry with its attributes, or an instance definition id
    /// with its placement transform. SvgAttribs is set only for curves collected for clip paths.
    /// </summary>
    protected class SvgRhinoObject
      {
      public GeometryBase Object;
      public ObjectAttributes Attribs;
      public SvgAttributes SvgAttribs;
      public Guid InstanceDefId = Guid.Empty;   // if the geometry is an instance reference
      public Transform InstanceRefXform = Transform.Identity;
    };

  }
}
