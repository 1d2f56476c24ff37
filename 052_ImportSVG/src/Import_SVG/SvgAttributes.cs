/*
 * Holds the attribute and style values parsed for one SVG element. Numeric fields start as NaN and
 * strings as null to mean "not given", so each getter can return a fallback (0, 1, black or an
 * empty string) while the IsSet checks and StackSvgAttributes can still tell a real value from an
 * absent one. StackSvgAttributes merges another instance into this one. In that merge, values set
 * on the argument overwrite, arrays append, transforms multiply, ids join with an underscore and
 * clip references are deduplicated by id. Fill state is tracked by a three-state int rather than a
 * bool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Import_SVG
{
  class SvgAttributes
  {
    /// <summary>
    /// Only ever turned on by StackSvgAttributes, so once any merged instance has it set, the flag
    /// stays true unless the property setter clears it.
    /// </summary>
    bool m_gradient_coords_in_percent = false;
    public SvgAttributes() {}
    // note - the ClassName and Style are what exist in the SVG.  No special handling is done on them.
    // The referenced attributes throughout this class are styles pulled out from the Style string
    // and given special names.
    internal string ClassName = "";
    internal string Style = "";
    /// <summary>
    /// NaN marks opacity as not given, so the getter reports fully opaque (1.0); assigning NaN
    /// through the setter makes it unset again.
    /// </summary>
    double m_opacity = double.NaN;
    internal double Opacity
    {
      get { return !double.IsNaN(m_opacity) ? m_opacity : 1.0; }
      set { m_opacity = value; }
    }
    double m_fill_opacity = double.NaN;
    internal double FillOpacity
    {
      get { return !double.IsNaN(m_fill_opacity) ? m_fill_opacity : 1.0; }
      set { m_fill_opacity = value; }
    }
    double m_stroke_opacity = double.NaN;
    internal double StrokeOpacity
    {
      get { return !double.IsNaN(m_stroke_opacity) ? m_stroke_opacity : 1.0; }
      set { m_stroke_opacity = value; }
    }
    /// <summary>
    /// Positional getters hide the unset state by returning 0.0, so code that must tell "absent"
    /// from "zero" has to use the matching IsSet property.
    /// </summary>
    double m_x = double.NaN;
    internal double X
    {
      get { return !double.IsNaN(m_x) ? m_x : 0.0; }
      set { m_x = value; }
    }

    double m_x1 = double.NaN;
    internal double X1
    {
      get { return !double.IsNaN(m_x1) ? m_x1 : 0.0; }
      set { m_x1 = value; }
    }

    double m_x2 = double.NaN;
    internal double X2
    {
      get { return !double.IsNaN(m_x2) ? m_x2 : 0.0; }
      set { m_x2 = value; }
    }

    double m_y = double.NaN;
    internal double Y
    {
      get { return !double.IsNaN(m_y) ? m_y : 0.0; }
      set { m_y = value; }
    }
    double m_y1 = double.NaN;
    internal double Y1
    {
      get { return !double.IsNaN(m_y1) ? m_y1 : 0.0; }
      set { m_y1 = value; }
    }

    double m_y2 = double.NaN;
    internal double Y2
    {
      get { return !double.IsNaN(m_y2) ? m_y2 : 0.0; }
      set { m_y2 = value; }
    }
    internal bool GradientCoordsInPercent
    {
      get => m_gradient_coords_in_percent;
      set { m_gradient_coords_in_percent = value;}
    }
    /// <summary>
    /// Names are compared ignoring case, and adding the same name twice has no effect;
    /// StackSvgAttributes does not carry these names across instances.
    /// </summary>
    readonly HashSet<string> m_percent_coords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    internal void SetCoordInPercent(string name) => m_percent_coords.Add(name);
    internal bool CoordInPercent(string name) => m_percent_coords.Contains(name);

    /// <summary>
    /// These checks read the raw fields instead of the getters, so an explicit 0 counts as set
    /// while a never-assigned value does not.
    /// </summary>
    internal bool X1IsSet
    {
      get { return !double.IsNaN(this.m_x1); }
    }
    internal bool Y1IsSet
    {
      get { return !double.IsNaN(this.m_y1); }
    }

    internal bool X2IsSet
    {
      get { return !double.IsNaN(this.m_x2); }
    }
    internal bool Y2IsSet
    {
      get { return !double.IsNaN(this.m_y2); }
    }

    internal bool XIsSet
    {
      get { return !double.IsNaN(this.m_x); }
    }
    internal bool YIsSet
    {
      get { return !double.IsNaN(this.m_y); }
    }
    internal bool DxIsSet
    {
      get { return !double.IsNaN(this.m_dx); }
    }
    internal bool DyIsSet
    {
      get { return !double.IsNaN(this.m_dy); }
    }
    internal bool CxIsSet
    {
      get { return !double.IsNaN(this.m_cx); }
    }
    internal bool CyIsSet
    {
      get { return !double.IsNaN(this.m_cy); }
    }
    internal bool FxIsSet
    {
      get { return !double.IsNaN(this.m_fx); }
    }
    internal bool FyIsSet
    {
      get { return !double.IsNaN(this.m_fy); }
    }
    internal bool RIsSet
    {
      get { return !double.IsNaN(this.m_r); }
    }
    /// <summary>
    /// Dx and Dy follow the same NaN-means-unset rule and are merged by StackSvgAttributes like the
    /// other coordinates.
    /// </summary>
    double m_dx = double.NaN;
    internal double Dx
    {
      get { return !double.IsNaN(m_dx) ? m_dx : 0.0; }
      set { m_dx = value; }
    }
    double m_dy = double.NaN;
    internal double Dy
    {
      get { return !double.IsNaN(m_dy) ? m_dy : 0.0; }
      set { m_dy = value; }
    }

    /// <summary>
    /// Units is not merged by StackSvgAttributes, so each instance keeps its own value.
    /// </summary>
    private UnitSystem m_units = UnitSystem.None;
    internal UnitSystem Units
    {
      get { return m_units; }
      set { m_units = value; }
    }

    /// <summary>
    /// Width and Height are copied during stacking except when the merge is flagged as root
    /// attributes.
    /// </summary>
    private double m_width = double.NaN;
    internal double Width
    {
      get { return !double.IsNaN(m_width) ? m_width : 0.0; }
      set { m_width = value; }
    }
    private double m_height = double.NaN;
    internal double Height
    {
      get { return !double.IsNaN(m_height) ? m_height : 0.0; }
      set { m_height = value; }
    }


    /// <summary>
    /// Stacking can switch this on but never off.
    /// </summary>
    internal bool ClipRuleEvenOdd = false;

    /// <summary>
    /// Null means unset, and the getter turns it into an empty string; stacking copies only
    /// non-empty paths.
    /// </summary>
    private string m_path = null;
    internal string Path
    {
      get { return m_path ?? ""; }
      set { m_path = value; }
    }
    double m_cx = double.NaN;
    internal double Cx
    {
      get { return !double.IsNaN(m_cx) ? m_cx : 0.0; }
      set { m_cx = value; }
    }
    double m_cy = double.NaN;
    internal double Cy
    {
      get { return !double.IsNaN(m_cy) ? m_cy : 0.0; }
      set { m_cy = value; }
    }
    double m_fx = double.NaN;
    internal double Fx
    {
      get { return !double.IsNaN(m_fx) ? m_fx : 0.0; }
      set { m_fx = value; }
    }
    double m_fy = double.NaN;
    internal double Fy
    {
      get { return !double.IsNaN(m_fy) ? m_fy : 0.0; }
      set { m_fy = value; }
    }

    double m_fr = double.NaN;
    internal double Fr
    {
      get { return !double.IsNaN(m_fr) ? m_fr : 0.0; }
      set { m_fr = value; }
    }
    internal bool FrIsSet
    {
      get { return !double.IsNaN(m_fr); }
    }
    double m_r = double.NaN;
    internal double R
    {
      get { return !double.IsNaN(m_r) ? m_r : 0.0; }
      set { m_r = value; }
    }
    double m_rx = double.NaN;
    internal double Rx
    {
      get { return !double.IsNaN(m_rx) ? m_rx : 0.0; }
      set { m_rx = value; }
    }
    double m_ry = double.NaN;
    internal double Ry
    {
      get { return !double.IsNaN(m_ry) ? m_ry : 0.0; }
      set { m_ry = value; }
    }

    /// <summary>
    /// Stacking appends the argument's numbers after this instance's own, so repeated merges grow
    /// the array.
    /// </summary>
    internal double[] Numbers;
    bool m_b_stroke_color_is_set = false;
    internal bool StrokeColorIsSet
    {
      get { return m_b_stroke_color_is_set; }
    }
    /// <summary>
    /// The setter is the only way to mark the stroke colour as set, and nothing here clears the
    /// flag; until then the getter returns black.
    /// </summary>
    System.Drawing.Color m_stroke_color;
    internal System.Drawing.Color StrokeColor
    {
      get { return m_b_stroke_color_is_set ? m_stroke_color : Color.Black; }
      set { m_stroke_color = value; m_b_stroke_color_is_set = true; }
    }

    // value of "1" is the default value. This value is *sometimes* overridden
    // by children inheriting from their parent. But the default is "unset".
    int m_b_fill_color_is_set = 1;
    /// <summary>
    /// 1 is the untouched state, and 2 means FillColor or FillUrl was assigned. Any other value a
    /// caller stores is passed on by StackSvgAttributes whenever the argument's state is not 1.
    /// </summary>
    internal int FillColorIsSet
    {
      get { return m_b_fill_color_is_set; }
      set { m_b_fill_color_is_set = value; }
    }
      
    System.Drawing.Color m_fill_color;
    internal System.Drawing.Color FillColor
    {
      // Because the FillUrl setter also moves the state to 2, FillColor then returns whatever
      // m_fill_color holds, which is default(Color) if no colour was ever assigned.
      get { return (2 == FillColorIsSet) ? m_fill_color : Color.Black; }
      set { m_fill_color = value; m_b_fill_color_is_set = 2; }
    }


    // If FillUrl is set, that means we'll need to go find the referenced
    // svg file and draw its contents right here at this point.
    string m_fill_url = null;
    internal string FillUrl
    {
      get { return m_fill_url; }
      // Assigning any value, null included, puts the fill state at 2.
      set { m_fill_url = value; m_b_fill_color_is_set = 2; }
    }

    /// <summary>
    /// NaN means unset; the getter then reports a width of 1.0.
    /// </summary>
    private double m_stroke_width = double.NaN;
    internal bool StrokeWidthIsSet
    {
      get { return !double.IsNaN(m_stroke_width); }
    }
    internal double StrokeWidth
    {
      get { return !double.IsNaN(m_stroke_width) ? m_stroke_width : 1.0; }
      set { m_stroke_width = value; }
    }

    /// <summary>
    /// The flag is a plain field that the LineJoin setter switches on; while it is false, the
    /// getter returns the enum's default value.
    /// </summary>
    internal bool LineJoinIsSet;
    private LineJoinStyle m_line_join;
    internal LineJoinStyle LineJoin
    {
      get { return m_line_join; }
      set
      {
        m_line_join = value;
        LineJoinIsSet = true;
      }

    }

    /// <summary>
    /// Same pattern as the line join: the setter raises LineCapIsSet, which StackSvgAttributes
    /// checks before copying.
    /// </summary>
    internal bool LineCapIsSet;
    private LineCapStyle m_line_cap;
    internal LineCapStyle LineCap
    {
      get { return m_line_cap; }
      set
      {
        m_line_cap = value;
        LineCapIsSet = true;
      }
    }

    /// <summary>
    /// Starts as identity, so stacking onto an untouched instance simply takes on the argument's
    /// transform.
    /// </summary>
    private Transform m_xform = Transform.Identity;
    internal Transform Xform
    {
      get { return m_xform; }
      set { m_xform = value; }
    }

    // Need to capture clip-path XDatas in order to apply them to geometry once all reading of svg has finished.

    internal class SvgClipReference
    {
      /// <summary>
      /// The id is fixed at construction, while the transform stays writable.
      /// </summary>
      internal readonly string Id;
      internal Transform Xform;
      internal SvgClipReference(string id, Transform xform)
      {
        Id = id;
        Xform = xform;
      }
    }
    List<SvgClipReference> m_clip_paths = null;
    internal List<SvgClipReference> ClipPaths => m_clip_paths;

    /// <summary>
    /// Clip references are kept in the order they are first added, and the list is only created
    /// when the first non-empty id arrives.
    /// </summary>
    internal void AddClipPath(string id, Transform xform)
    {
      if (string.IsNullOrEmpty(id))
        return;

      if (m_clip_paths == null)
        m_clip_paths = new List<SvgClipReference>(1);

      // The first reference to an id wins, compared case-sensitively. Adding "a" with T1 and then
      // "a" with T2 keeps T1 and drops T2.
      for (int i = 0; i < m_clip_paths.Count; i++)
      {
        if (string.CompareOrdinal(id, m_clip_paths[i].Id) == 0)
          return;
      }
      m_clip_paths.Add(new SvgClipReference(id, xform));
    }

    /// <summary>
    /// Nullable so that "not given" differs from an explicit false; the getter reports false when
    /// unset, and stacking copies only a value that was given.
    /// </summary>
    private bool? m_stroke_is_none = null;
    internal bool StrokeIsNone
    {
      get => m_stroke_is_none.GetValueOrDefault();
      set => m_stroke_is_none = value;
    }

    /// <summary>
    /// Not touched by StackSvgAttributes.
    /// </summary>
    internal double[] Rotate;

    string m_text_anchor = null;
    string m_font_family = null;
    string m_font_style = null;
    string m_font_weight = null;
    string m_text_decoration = null;
    internal string TextAnchor
    {
      get { return m_text_anchor ?? ""; }
      set { m_text_anchor = value; }
    }
    internal string FontFamily
    {
      get { return m_font_family ?? ""; }
      set { m_font_family = value; }
    }
    internal string FontStyle
    {
      get { return m_font_style ?? ""; }
      set { m_font_style = value; }
    }
    internal string FontWeight
    {
      get { return m_font_weight ?? ""; }
      set { m_font_weight = value; }
    }
    internal string TextDecoration
    {
      get { return m_text_decoration ?? ""; }
      set { m_text_decoration = value; }
    }
    /// <summary>
    /// A font size left unset reads as 1.0.
    /// </summary>
    double m_font_size = double.NaN;
    internal double FontSize
    {
      get { return !double.IsNaN(m_font_size) ? m_font_size : 1.0; }
      set { m_font_size = value; }
    }
    string m_xlink = null;
    internal string Xlink
    {
      get { return m_xlink ?? ""; }
      set { m_xlink = value; }
    }

    string m_id = null;
    internal string Id
    {
      get { return m_id ?? ""; }
      set { m_id = value; }
    }

    /// <summary>
    /// The view box values default to 0.0 when unset and are not merged by StackSvgAttributes.
    /// </summary>
    double m_viewbox_min_x = double.NaN;
    double m_viewbox_min_y = double.NaN;
    double m_viewbox_width = double.NaN;
    double m_viewbox_height = double.NaN;
    internal double ViewBoxMinX
    {
      get { return !double.IsNaN(m_viewbox_min_x) ? m_viewbox_min_x : 0.0; }
      set { m_viewbox_min_x = value; }
    }
    internal double ViewBoxMinY
    {
      get { return !double.IsNaN(m_viewbox_min_y) ? m_viewbox_min_y : 0.0; }
      set { m_viewbox_min_y = value; }
    }
    internal double ViewBoxWidth
    {
      get { return !double.IsNaN(m_viewbox_width) ? m_viewbox_width : 0.0; }
      set { m_viewbox_width = value; }
    }
    internal double ViewBoxHeight
    {
      get { return !double.IsNaN(m_viewbox_height) ? m_viewbox_height : 0.0; }
      set { m_viewbox_height = value; }
    }

    Transform m_gradient_transform = Transform.Identity;
    internal Transform GradientTransform
    {
      get { return m_gradient_transform; }
      set { m_gradient_transform = value; }
    }
    internal enum gradientUnits
    {
      userSpaceOnUse,
      objectBoundingBox
    }
    /// <summary>
    /// Defaults to objectBoundingBox. Because there is no unset state, stacking always overwrites
    /// it with the argument's value.
    /// </summary>
    gradientUnits m_gradient_units = gradientUnits.objectBoundingBox;
    internal gradientUnits GradientUnits
    {
      get { return m_gradient_units; }
      set { m_gradient_units = value; }
    }
    internal enum spreadMethod
    {
      pad,
      reflect,
      repeat
    }
    spreadMethod m_spread_method = spreadMethod.pad;
    internal spreadMethod SpreadMethod
    {
      get { return m_spread_method; }
      set { m_spread_method = value; }
    }

    /// <summary>
    /// GroupIndexes are concatenated during stacking, and DisplayOrder is not merged.
    /// </summary>
    internal int DisplayOrder = 0;
    internal int[] GroupIndexes;

    /// <summary>
    /// Merges updateTo into this instance field by field. Values set on updateTo replace this
    /// instance's values, and unset ones (NaN, null, empty, or an IsSet flag that is false) leave
    /// them alone. ClassName, Style, Units, Rotate, Fx, Fy, Fr, the view box, SpreadMethod,
    /// DisplayOrder and the percent-coordinate names are not merged. bRootSVGAttribs keeps this
    /// instance's width and height.
    /// </summary>
    internal void StackSvgAttributes(SvgAttributes updateTo, bool bRootSVGAttribs = false)
    {
      // work through the other direction - try parsing from parent entities.
      if (!double.IsNaN(updateTo.m_x))
        m_x = updateTo.m_x;
      if (!double.IsNaN(updateTo.m_x1))
        m_x1 = updateTo.m_x1;
      if (!double.IsNaN(updateTo.m_x2))
        m_x2 = updateTo.m_x2;
      if (!double.IsNaN(updateTo.m_y))
        m_y = updateTo.m_y;
      if (!double.IsNaN(updateTo.m_y1))
        m_y1 = updateTo.m_y1;
      if (!double.IsNaN(updateTo.m_y2))
        m_y2 = updateTo.m_y2;
      if (!double.IsNaN(updateTo.m_width) && !bRootSVGAttribs)
        m_width = updateTo.m_width;
      if (!double.IsNaN(updateTo.m_height) && !bRootSVGAttribs)
        m_height = updateTo.m_height;
      if (!double.IsNaN(updateTo.m_r))
        m_r = updateTo.m_r;
      if (!double.IsNaN(updateTo.m_rx))
        m_rx = updateTo.m_rx;
      if (!double.IsNaN(updateTo.m_ry))
        m_ry = updateTo.m_ry;
      if (!double.IsNaN(updateTo.m_cx))
        m_cx = updateTo.m_cx;
      if (!double.IsNaN(updateTo.m_cy))
        m_cy = updateTo.m_cy;
      if (!double.IsNaN(updateTo.m_dx))
        m_dx = updateTo.m_dx;
      if (!double.IsNaN(updateTo.m_dy))
        m_dy = updateTo.m_dy;
      // Existing numbers come first and updateTo's follow, so [1,2] merged with [3] gives [1,2,3].
      if (updateTo.Numbers != null && updateTo.Numbers.Length > 0)
      {
        List<double> l = new List<double>();
        if (null != Numbers && Numbers.Length > 0)
          l.AddRange(Numbers);
        l.AddRange(updateTo.Numbers);
        Numbers = l.ToArray();
      }
      if (!string.IsNullOrEmpty(updateTo.m_path))
        m_path = updateTo.m_path;
      if (updateTo.GroupIndexes != null && updateTo.GroupIndexes.Length > 0)
      {
        List<int> l = new List<int>();
        if (GroupIndexes != null && GroupIndexes.Length > 0)
          l.AddRange(GroupIndexes);
        l.AddRange(updateTo.GroupIndexes);
        GroupIndexes = l.ToArray();
      }
      // Invalid or identity transforms are skipped. RhinoCommon's A*B applies B first, so points
      // are mapped by updateTo's transform and then by the current one.
      if (updateTo.Xform.IsValid)
      {
        if (!updateTo.Xform.IsIdentity)
          Xform *= updateTo.Xform;
      }
      // This runs after the transform merge, so each incoming clip transform is combined with the
      // already-updated Xform; ids already present keep their older transform.
      if (updateTo.m_clip_paths != null)
      {
        for (int i = 0; i < updateTo.m_clip_paths.Count; i++)
          AddClipPath(updateTo.m_clip_paths[i].Id, Xform * updateTo.m_clip_paths[i].Xform);
      }
      if (updateTo.ClipRuleEvenOdd)
        ClipRuleEvenOdd = true;
      // Same composition rule as Xform, applied to the gradient transform.
      if (updateTo.GradientTransform.IsValid)
      {
        if (!updateTo.GradientTransform.IsIdentity)
          GradientTransform *= updateTo.GradientTransform;
      }

      GradientUnits = updateTo.GradientUnits;

      // Percent mode can only be switched on by a merge.
      if ( updateTo.m_gradient_coords_in_percent ) 
        m_gradient_coords_in_percent = true;

      // Going through the setter also moves the fill state to 2.
      if (!string.IsNullOrEmpty(updateTo.FillUrl))
        FillUrl = updateTo.FillUrl;
      if (!string.IsNullOrEmpty(updateTo.m_xlink))
        m_xlink = updateTo.m_xlink;
      // Ids are joined rather than replaced: "a" merged with "b" becomes "a_b".
      if (!string.IsNullOrEmpty(updateTo.m_id))
      {
        if (!string.IsNullOrEmpty(m_id))
        {
          m_id = m_id + "_" + updateTo.m_id;
        }
        else
          m_id = updateTo.m_id;
      }
      if (!double.IsNaN(updateTo.m_font_size))
        this.m_font_size = updateTo.m_font_size;
      if (!string.IsNullOrEmpty(updateTo.m_font_family))
        m_font_family = updateTo.m_font_family;
      if (!string.IsNullOrEmpty(updateTo.m_font_style))
        m_font_style = updateTo.m_font_style;
      if (!string.IsNullOrEmpty(updateTo.m_font_weight))
        m_font_weight = updateTo.m_font_weight;
      if (!string.IsNullOrEmpty(updateTo.m_text_decoration))
        m_text_decoration = updateTo.m_text_decoration;
      if (!string.IsNullOrEmpty(updateTo.m_text_anchor))
        m_text_anchor = updateTo.m_text_anchor;
      // Copying through the setter marks the stroke colour as set on this instance too.
      if (updateTo.StrokeColorIsSet)
        StrokeColor = updateTo.StrokeColor;
      if(updateTo.m_stroke_is_none.HasValue)
        m_stroke_is_none = updateTo.m_stroke_is_none;
      // State 2 copies the colour and sets 2 here, state 1 leaves this instance untouched, and any
      // other state is copied as is.
      if (2 == updateTo.FillColorIsSet)
        FillColor = updateTo.FillColor;
      else if (1 != updateTo.FillColorIsSet)
        FillColorIsSet = updateTo.FillColorIsSet;
      if (!double.IsNaN(updateTo.m_opacity))
        m_opacity = updateTo.m_opacity;
      if (!double.IsNaN(updateTo.m_fill_opacity))
        m_fill_opacity = updateTo.m_fill_opacity;
      if (!double.IsNaN(updateTo.m_stroke_opacity))
        m_stroke_opacity = updateTo.m_stroke_opacity;
      // The IsSet checks skip values updateTo never received, so this instance keeps its own
      // width, join and cap.
      if (updateTo.StrokeWidthIsSet)
        StrokeWidth = updateTo.StrokeWidth;
      if (updateTo.LineJoinIsSet)
        LineJoin = updateTo.LineJoin;
      if (updateTo.LineCapIsSet)
        LineCap = updateTo.LineCap;
    }

  }
}
