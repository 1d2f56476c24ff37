// Stand-in for the host SDK: Rhino.DocObjects.ObjectAttributes, the attributes of a document object, in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using Rhino.Collections;
using Rhino.DocObjects.Custom;

namespace Rhino.DocObjects
{
  public class ObjectAttributes : Runtime.CommonObject
  {
    readonly List<int> m_groups = new List<int>();
    readonly Dictionary<string, string> m_user_strings = new Dictionary<string, string>();
    ArchivableDictionary m_user_dictionary;
    Linetype m_custom_linetype;
    SectionStyle m_custom_section_style;

    public ObjectAttributes() { }

    public string Name { get; set; } = string.Empty;
    public int LayerIndex { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectColorSource ColorSource { get; set; }
    public Color PlotColor { get; set; } = Color.Black;
    public ObjectPlotColorSource PlotColorSource { get; set; }
    public double PlotWeight { get; set; }
    public ObjectPlotWeightSource PlotWeightSource { get; set; }
    public int LinetypeIndex { get; set; } = -1;
    public ObjectLinetypeSource LinetypeSource { get; set; }
    public double LinetypePatternScale { get; set; } = 1.0;
    public ObjectSectionAttributesSource SectionAttributesSource { get; set; }
    public int SectionStyleIndex { get; set; } = -1;
    public int MaterialIndex { get; set; } = -1;
    public ObjectMaterialSource MaterialSource { get; set; }
    public ObjectMode Mode { get; set; }
    public bool Visible { get; set; } = true;
    public ActiveSpace Space { get; set; } = ActiveSpace.ModelSpace;
    public Guid ViewportId { get; set; }
    public int DisplayOrder { get; set; }
    public ObjectDecoration ObjectDecoration { get; set; }
    public int WireDensity { get; set; } = 1;
    public Guid ObjectId { get; internal set; }

    public int GroupCount => m_groups.Count;

    public void AddToGroup(int groupIndex)
    {
      if (!m_groups.Contains(groupIndex))
        m_groups.Add(groupIndex);
    }

    public void RemoveFromAllGroups() => m_groups.Clear();

    /// <summary>A linetype of the object's own, not in the document's table.</summary>
    public void SetCustomLinetype(Linetype linetype) => m_custom_linetype = linetype?.DuplicateLinetype();

    /// <summary>A section style of the object's own.</summary>
    public void SetCustomSectionStyle(SectionStyle sectionStyle) => m_custom_section_style = sectionStyle;

    public bool SetUserString(string key, string value)
    {
      if (value == null)
        m_user_strings.Remove(key);
      else
        m_user_strings[key] = value;
      return true;
    }

    public string GetUserString(string key) => m_user_strings.TryGetValue(key, out var v) ? v : null;

    public int UserStringCount => m_user_strings.Count;

    public NameValueCollection GetUserStrings()
    {
      var rc = new NameValueCollection();
      foreach (var kv in m_user_strings)
        rc.Add(kv.Key, kv.Value);
      return rc;
    }

    public UserDataList UserData { get; } = new UserDataList();

    public ArchivableDictionary UserDictionary => m_user_dictionary ?? (m_user_dictionary = new ArchivableDictionary());

    internal ObjectAttributes WithoutId()
    {
      ObjectId = Guid.Empty;
      return this;
    }

    /// <summary>Applies the transformation to what the attributes carry that moves with the object: the user data.</summary>
    public bool Transform(Geometry.Transform xform)
    {
      foreach (var ud in UserData)
        ud.Transform = xform * ud.Transform;
      return true;
    }

    public ObjectAttributes Duplicate()
    {
      var source = this;
      var rc = new ObjectAttributes
      {
        Name = source.Name, LayerIndex = source.LayerIndex, ObjectColor = source.ObjectColor, ColorSource = source.ColorSource,
        LinetypePatternScale = source.LinetypePatternScale, SectionAttributesSource = source.SectionAttributesSource,
        SectionStyleIndex = source.SectionStyleIndex, PlotColor = source.PlotColor, PlotColorSource = source.PlotColorSource, PlotWeight = source.PlotWeight,
        PlotWeightSource = source.PlotWeightSource, LinetypeIndex = source.LinetypeIndex, LinetypeSource = source.LinetypeSource,
        MaterialIndex = source.MaterialIndex, MaterialSource = source.MaterialSource, Mode = source.Mode, Visible = source.Visible,
        Space = source.Space, ViewportId = source.ViewportId, DisplayOrder = source.DisplayOrder,
        ObjectDecoration = source.ObjectDecoration, WireDensity = source.WireDensity, ObjectId = source.ObjectId
      };
      rc.m_groups.AddRange(source.m_groups);
      rc.m_custom_linetype = source.m_custom_linetype?.DuplicateLinetype();
      rc.m_custom_section_style = source.m_custom_section_style;
      foreach (var kv in source.m_user_strings)
        rc.m_user_strings[kv.Key] = kv.Value;
      source.UserData.CopyTo(rc.UserData);
      if (source.m_user_dictionary != null)
        rc.m_user_dictionary = source.m_user_dictionary.Clone();
      return rc;
    }
  }
}
