/*
 * Keeps a set of scalar values, each stored under an integer index with its own range, and lets
 * the user edit them through canvas number sliders, Rhino viewport grips and a remote control
 * panel item. The per-index state sits in parallel dictionaries (range, value, colour, UI size
 * factor, slider, grip) that share the same keys. Setting a range re-clamps the stored value, and
 * value changes expire the solution. The slider popup, the panel proxy and archive reading all
 * write back into these dictionaries. Document, lock, hide and context events all call one routine
 * that adds the grips and viewport object to, or removes them from, the Rhino view UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.RemotePanel;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;

namespace XformComponents.Widget
{
  /// <summary>
  /// SaveState and LoadState carry the state-aware contract, and PublishRcpItem carries the
  /// remote-panel contract. Both serialize or edit the same indexed dictionaries declared below.
  /// </summary>
  public abstract class ScalarWidgetComponent : GH_Component, IGH_StateAwareObject, IRcpAwareObject
  {
    /// <summary>
    /// Last slider count seen by CheckSliderCountChanged. It starts at 0, so adding the first
    /// slider always raises OnSliderCountChanged.
    /// </summary>
    int p_sliderCount = 0;
    /// <summary>
    /// Set in AddedToDocument and cleared in RemovedFromDocument. A null value makes
    /// EnableDisableUserInterfaceObject take the disable path.
    /// </summary>
    GH_Document activeDocument;

    /// <summary>
    /// Subclass veto on showing viewport UI. It is checked after the document enabled and context
    /// tests and before Locked and Hidden.
    /// </summary>
    protected abstract Boolean CanEnableUserInterfaceObject();

    /// <summary>
    /// Created lazily by PublishRcpItem and set back to null by the proxy's OnDelete. While it is
    /// set, slider count changes rebuild its strips.
    /// </summary>
    IRcpItem m_publishedProxy;

    /// <summary>
    /// Both flags are archived by WriteData and ReadData. Changing them through the properties
    /// expires the solution.
    /// </summary>
    Boolean m_showTicks = true;
    Boolean m_showLabels = true;

    /// <summary>
    /// Sliders and grips are keyed by the same widget index as the private dictionaries below.
    /// ClearWidgetData and ValidateData trim all of them together from the highest index down.
    /// </summary>
    protected Dictionary<int, GH_NumberSlider> m_sliders = new Dictionary<int, GH_NumberSlider>();
    protected Dictionary<int, WidgetGripBase> m_grips = new Dictionary<int, WidgetGripBase>();
    /// <summary>
    /// SetParameter reads this entry directly to clamp, so a range has to be stored for an index
    /// before a value can be set there.
    /// </summary>
    Dictionary<int, Rhino.Geometry.Interval> m_interval = new Dictionary<int, Rhino.Geometry.Interval>();
    /// <summary>
    /// An index with no entry here makes GetParameter fall back to the range midpoint, or to 0.5.
    /// </summary>
    Dictionary<int, double> m_parameter = new Dictionary<int, double>();
    /// <summary>
    /// An entry equal to Color.Empty counts as no override in GetOverrideColor.
    /// </summary>
    Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
    /// <summary>
    /// A missing entry reads as 1.0. SetUiAdjustFactor stores the absolute value, raised to at
    /// least 0.25.
    /// </summary>
    Dictionary<int, double> m_UiAdjustFactors = new Dictionary<int, double>();
    /// <summary>
    /// Set by the single-value constructor: one value at index 0, shown by SliderUiAttributes.
    /// </summary>
    readonly bool m_singleValue;

    /// <summary>
    /// Multi-value form: no per-index data is seeded, m_singleValue stays false, and
    /// CreateAttributes picks SliderUIAttributes.
    /// </summary>
    protected ScalarWidgetComponent
      (
        string name,
        string nickname,
        string description,
        string category,
        string subcategory
      ) : base(name, nickname, description, category, subcategory) { }

    /// <summary>
    /// A widget of one value (index 0) with its range, edited through a single slider strip
    /// (SliderUiAttributes) and a viewport object (ComponentUserInterfaceObject).
    /// </summary>
    protected ScalarWidgetComponent
      (
        double parameter,
        Rhino.Geometry.Interval parameterInterval,
        string name,
        string nickname,
        string description,
        string category,
        string subcategory
      ) : base(name, nickname, description, category, subcategory)
    {
      // Index 0 is filled directly instead of through SetInterval and SetParameter. So nothing
      // expires during construction, and the starting value is stored without clamping.
      m_singleValue = true;
      m_interval[0] = parameterInterval;
      m_parameter[0] = parameter;
    }

    /// <summary>
    /// The attribute class depends only on which constructor ran. Single-value widgets get
    /// SliderUiAttributes and the rest get SliderUIAttributes.
    /// </summary>
    public override void CreateAttributes()
    {
      if (m_singleValue)
        m_attributes = new SliderUiAttributes(this);
      else
        m_attributes = new SliderUIAttributes(this);
    }

    /// <summary>
    /// Shortcut for index 0. The setter clamps into range 0 and expires the solution when the
    /// stored value changes.
    /// </summary>
    public double Parameter
    {
      get { return GetParameter(0); }
      set { SetParameter(0, value); }
    }

    /// <summary>
    /// The getter returns 0 to 1 when index 0 has no range. The setter drops invalid or zero-length
    /// ranges.
    /// </summary>
    public Rhino.Geometry.Interval ParameterInterval
    {
      get { return GetInterval(0); }
      set { SetInterval(0, value); }
    }

    public int SliderDigits { get; set; } = 2;

    /// <summary>
    /// The viewport object of a single-value widget, registered and unregistered with its grips.
    /// </summary>
    protected virtual Rhino.UI.UserInterfaceControl ComponentUserInterfaceObject() => null;

    /// <summary>
    /// Returns an empty box unless a subclass overrides it. The component is listed in
    /// DisplayConduitBoundingBox only while its viewport UI is enabled.
    /// </summary>
    public virtual Rhino.Geometry.BoundingBox GetBoundingBox(Rhino.Display.RhinoViewport vp, Double dpiscale) => Rhino.Geometry.BoundingBox.Empty;

    /// <summary>
    /// Adds two checked toggles for ticks and labels, plus an Edit Sliders submenu with one entry
    /// per slider that opens the slider popup.
    /// </summary>
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);
      Menu_AppendItem(menu, "Show Ticks", (s, e) =>
      {
        ShowTicks = !ShowTicks;
      }, true, ShowTicks);
      Menu_AppendItem(menu, "Show Labels", (s, e) =>
      {
        ShowLabels = !ShowLabels;
      }, true, ShowLabels);

      var editSliders = new ToolStripMenuItem("Edit Sliders");
      // Entries are built for indices 0 to SliderCount()-1. If a key in that range has no slider,
      // its entry does nothing, because ShowSliderPopup returns on a null slider.
      for (var i = 0; i < SliderCount(); i++)
      {
        // Each pass copies the loop index so each click handler captures its own value. Capturing
        // i itself would give every handler the final count.
        var sliderIndex = i;

        var slider = GetSlider(sliderIndex);
        var m = new ToolStripMenuItem(GetSliderName(sliderIndex));
        m.Click += (s, e) => ShowSliderPopup(sliderIndex);

        editSliders.DropDownItems.Add(m);
      }

      menu.Items.Add(editSliders);
    }

    /// <summary>
    /// Opens Grasshopper's number slider dialog on the stored slider for this index. Only after OK
    /// are the digits, accuracy, domain and value copied back into the widget's own state, the grip
    /// is rebuilt, and a new solution is forced.
    /// </summary>
    public void ShowSliderPopup(int index)
    {
      var slider = GetSlider(index);
      if (slider is null) return;
      var popup = new GH_NumberSliderPopup();
      popup.Setup(slider);

      // When the "Domain" input holds data, the range comes from that input, so the dialog's
      // lower, upper and range fields are disabled.
      var downParamIndex = Params.IndexOfInputParam("Domain");
      if (downParamIndex >= 0 && !Params.Input[downParamIndex].VolatileData.IsEmpty)
      {
        popup.numLower.Enabled = false;
        popup.numUpper.Enabled = false;
        popup.numRange.Enabled = false;
      }
      GH_WindowsFormUtil.CenterFormOnCursor(popup, true);

      // The dialog is modal and owned by the document editor. Cancel leaves the slider copy-back
      // and widget state untouched.
      if (popup.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
      {
        // Sync slider values with widget
        int decPlaces = slider.Slider.DecimalPlaces;
        if (slider.Slider.Type != GH_SliderAccuracy.Float)
          decPlaces = 0;

        SetDigits(index, decPlaces);
        SetAccuracy(index, slider.Slider.Type);

        // For an AngularWidgetComponent, the slider's minimum and maximum pass through its
        // ToRadians before becoming the stored range. Other widgets store them unchanged.
        // SetInterval also re-clamps the current value.
        Rhino.Geometry.Interval newInterval;
        if (this is AngularWidgetComponent)
        {
          var awc = this as AngularWidgetComponent;
          newInterval = new Rhino.Geometry.Interval(awc.ToRadians((Double)slider.Slider.Minimum), awc.ToRadians((Double)slider.Slider.Maximum));
        }
        else
        {
          newInterval = new Rhino.Geometry.Interval((Double)slider.Slider.Minimum, (Double)slider.Slider.Maximum);
        }
        SetInterval(index, newInterval);

        // Run after the range is read back, so the slider's own domain and value are checked
        // against what the dialog left.
        slider.Slider.FixDomain();
        slider.Slider.FixValue();


        // Snap distance is the domain per on-screen rail pixel, times 10. For example, a 0 to 360
        // domain on a 200 px rail at zoom 1 gives 360/200*10 = 18. The arithmetic is done in
        // decimal.
        if (this is AngularWidgetComponent)
        {
          var awc = this as AngularWidgetComponent;
          var rail = slider.Slider.Rail;
          var decimalRailWidth = Convert.ToDecimal(rail.Right - rail.Left);
          decimalRailWidth *= Convert.ToDecimal(Instances.DocumentEditor.Canvas.Viewport.Zoom);

          var snapDist = (slider.Slider.Maximum - slider.Slider.Minimum) / decimalRailWidth;
          snapDist *= 10;
          slider.Slider.SnapDistance = snapDist;

          // Passing true forces an expiry even when the clamped value did not change, so the
          // dialog's range and digit edits still trigger a new solution.
          SetParameter(index, awc.ToRadians((Double)slider.Slider.Value), true);
        }
        else
        {
          SetParameter(index, (Double)slider.Slider.Value, true);
        }

        // The grip is rebuilt with the new digit count. An index without a grip is skipped.
        GetGrip(index)?.SetupGrip(decPlaces);
      }
    }

    /// <summary>
    /// Expires the solution only on an actual change, so reassigning the same value costs nothing.
    /// </summary>
    public Boolean ShowTicks
    {
      get { return m_showTicks; }
      set
      {
        if (m_showTicks != value)
        {
          m_showTicks = value;
          ExpireSolution(true);
        }
      }
    }

    /// <summary>
    /// Same change-only expiry as ShowTicks, and also toggled from the context menu.
    /// </summary>
    public Boolean ShowLabels
    {
      get { return m_showLabels; }
      set
      {
        if (m_showLabels != value)
        {
          m_showLabels = value;
          ExpireSolution(true);
        }
      }
    }

    /// <summary>
    /// This tests the index against the slider count, not against key presence. When the index is
    /// not below the count, a name is built from the component Name; for example, Name "Rotate"
    /// with index 2 gives "Rotate Slider 2".
    /// </summary>
    public string GetSliderName(int index)
    {
      //Sliders must have NickNames
      if (index < m_sliders.Count)
        return m_sliders[index].NickName;
      return Name + " Slider " + index.ToString();
    }

    /// <summary>
    /// Returns null for an index with no slider, which ShowSliderPopup relies on.
    /// </summary>
    public GH_NumberSlider GetSlider(int index)
    {
      if (!m_sliders.ContainsKey(index))
        return null;

      m_sliders.TryGetValue(index, out GH_NumberSlider slider);
      return slider;
    }

    /// <summary>
    /// Adds or replaces the slider at the index. Only adding a new key changes the count, so only
    /// that case reaches OnSliderCountChanged.
    /// </summary>
    protected void SetSlider(int index, GH_NumberSlider slider, String name = null ) 
    {
      m_sliders[index] = slider;
      CheckSliderCountChanged();
    }

    public IEnumerable<GH_NumberSlider> Sliders
    {
      get
      {
        return m_sliders.Values;
      }
    }

    public int SliderCount()
    {
      return m_sliders.Count;
    }

    /// <summary>
    /// The callback receives the old cached count before the cache is updated. This keeps the
    /// stored count in step with m_sliders.Count.
    /// </summary>
    void CheckSliderCountChanged()
    {
      var count = SliderCount();
      if (count != p_sliderCount)
      {
        OnSliderCountChanged(p_sliderCount, count);
        p_sliderCount = count;
      }
    }

    /// <summary>
    /// Rebuilds the published panel strips and tells the active document's remote panel layout that
    /// its inputs changed, so the panel resizes to the new slider count.
    /// </summary>
    protected virtual void OnSliderCountChanged(int oldCount, int newCount)
    {
      if (oldCount == newCount) return;
      if (m_publishedProxy != null)
      {
        (m_publishedProxy as WidgetPublishProxy).SetupSliders(this);
      }
      if (oldCount != newCount)
      {
        var doc = Instances.ActiveDocument;
        var layout = doc?.RemotePanelLayout;
        layout?.OnLayoutChanged(RcpLayoutKind.Inputs);
      }
    }

    /// <summary>
    /// Pairs the n-th range and the n-th value with the slider at key n. Items beyond the slider
    /// count are ignored; for example, 3 ranges with 2 sliders drop the third. Ranges are applied
    /// first, so values land in the new domain. m_interval and m_parameter are not changed.
    /// </summary>
    public void SetSliderValues(IEnumerable<Rhino.Geometry.Interval> intervals, IEnumerable<double> values)
    {
      var i = 0;
      foreach (var interval in intervals)
      {
        if (i < m_sliders.Count)
        {
          m_sliders[i].Slider.Minimum = (Decimal)interval.Min;
          m_sliders[i].Slider.Maximum = (Decimal)interval.Max;
        }
        i++;
      }
      i = 0;
      foreach (var value in values)
      {
        if (i < m_sliders.Count)
        {
          m_sliders[i].Slider.Value = (Decimal)value;
        }
        i++;
      }
    }

    /// <summary>
    /// Returns null when no grip is stored at the index. Callers use the null-conditional form.
    /// </summary>
    public WidgetGripBase GetGrip(int index)
    {
      m_grips.TryGetValue(index, out WidgetGripBase grip);
      return grip;
    }

    /// <summary>
    /// Stores the grip and calls its RegisterForAllDocuments as soon as it is stored.
    /// </summary>
    protected void SetGrip(int index, WidgetGripBase grip)
    {
      m_grips[index] = grip;
      grip.RegisterForAllDocuments();
    }

    public IEnumerable<WidgetGripBase> Grips
    {
      get
      {
        return m_grips.Values;
      }
    }

    /// <summary>
    /// Returns 2 when the index has no slider.
    /// </summary>
    public int GetDigits(int index)
    {
      if (!m_sliders.ContainsKey(index))
        return 2;
      return m_sliders[index].Slider.DecimalPlaces;
    }

    /// <summary>
    /// A missing slider or a negative digit count leaves everything unchanged.
    /// </summary>
    public void SetDigits(int index, int digits)
    {
      if (!m_sliders.ContainsKey(index))
        return;
      if (digits >= 0)
        m_sliders[index].Slider.DecimalPlaces = digits;
    }

    /// <summary>
    /// Yielded in dictionary enumeration order, not sorted by index.
    /// </summary>
    public IEnumerable<int> Digits
    {
      get
      {
        return m_sliders.Select(x => x.Value.Slider.DecimalPlaces);
      }
    }

    /// <summary>
    /// Returns Float when the index has no slider.
    /// </summary>
    public GH_SliderAccuracy GetAccuracy(int index)
    {
      if (!m_sliders.ContainsKey(index))
        return GH_SliderAccuracy.Float;
      return m_sliders[index].Slider.Type;
    }

    /// <summary>
    /// Enum.IsDefined rejects integers cast to GH_SliderAccuracy that name no member.
    /// </summary>
    public void SetAccuracy(int index, GH_SliderAccuracy accuracy)
    {
      if (!m_sliders.ContainsKey(index))
        return;
      if (Enum.IsDefined(typeof(GH_SliderAccuracy), accuracy))
        m_sliders[index].Slider.Type = accuracy;
    }

    public IEnumerable<GH_SliderAccuracy> Accuracies
    {
      get
      {
        return m_sliders.Select(x => x.Value.Slider.Type);
      }
    }

    /// <summary>
    /// Returns the live dictionary. Writes made through it skip SetInterval's ordering, grip cache
    /// clearing and value re-clamping.
    /// </summary>
    public Dictionary<int, Rhino.Geometry.Interval> Intervals //Expose intervals to the grip class for drawing
    {
      get { return m_interval; }
    }

    /// <summary>
    /// Virtual, so subclasses can supply ranges. By default a missing index reads as 0 to 1.
    /// </summary>
    public virtual Rhino.Geometry.Interval GetInterval(int index)
    {
      if (m_interval.ContainsKey(index))
        return m_interval[index];
      return new Rhino.Geometry.Interval(0.0, 1.0);
    }

    /// <summary>
    /// Invalid or zero-length ranges are dropped. Otherwise the range is ordered, stored only if it
    /// differs (which clears the grip's cached parts), and the stored value is clamped into it
    /// again. For example, value 7 with a new range of (5, 1) becomes range (1, 5), value 5, and an
    /// expired solution.
    /// </summary>
    public void SetInterval(int index, Rhino.Geometry.Interval interval)
    {
      if (interval.IsValid && !interval.IsSingleton)
      {
        interval.MakeIncreasing();
        if (!m_interval.ContainsKey(index) || m_interval[index] != interval)
        {
          m_interval[index] = interval;
          var grip = GetGrip(index);
          grip?.ClearPartsCache();
        }
        var storedVal = GetParameter(index);
        SetParameter(index, storedVal);
      }
    }

    /// <summary>
    /// Counts the non-null items in the first output's volatile data, across all branches.
    /// </summary>
    protected int ValueCount
    {
      get
      {
        return Params.Output[0].VolatileData.AllData(true).Count();
      }
    }

    /// <summary>
    /// Walks from the highest index down to ValueCount, dropping every per-index entry. For
    /// example, 5 ranges and 3 output values remove indices 4 and 3. Grips are unregistered before
    /// removal, and each slider removal updates the slider count.
    /// </summary>
    public void ClearWidgetData() // clears excess widget data based on current output count
    {
      for (int i = m_interval.Count - 1; i >= ValueCount; i--)
      {
        m_interval.Remove(i);
        m_parameter.Remove(i);
        m_UiAdjustFactors.Remove(i);
        m_colors.Remove(i);

        if (m_grips.ContainsKey(i))
        {
          if (m_grips[i] != null)
          {
            m_grips[i].Unregister();
            m_grips.Remove(i);
          }
        }
        if (m_sliders.ContainsKey(i))
        {
          if (m_sliders[i] != null)
          {
            m_sliders.Remove(i);
            CheckSliderCountChanged();
          }
        }
      }
    }

    /// <summary>
    /// Counts stored grips, which can differ from the number of stored values.
    /// </summary>
    public int WidgetCount()
    {
      return m_grips.Count;
    }

    public IEnumerable<double> Parameters
    {
      get { return m_parameter.Values; }
    }

    /// <summary>
    /// A missing value falls back to the range midpoint, for example 4 for range (2, 6). It falls
    /// back to 0.5 when no range is stored either.
    /// </summary>
    public double GetParameter(int index)
    {
      if (!m_parameter.ContainsKey(index))
      {
        if (m_interval.ContainsKey(index))
          return m_interval[index].Mid;
        return 0.5;
      }
      return m_parameter[index];
    }

    /// <summary>
    /// Clamps into the stored range; for example, 12 in range (0, 10) is stored as 10. The solution
    /// expires when the index is new, the clamped value differs, or expireSolution is true.
    /// </summary>
    public void SetParameter(int index, double value, bool expireSolution = false)
    {
      var val = RhinoMath.Clamp(value, m_interval[index].Min, m_interval[index].Max);
      if ((!m_parameter.ContainsKey(index) || m_parameter[index] != val) || expireSolution)
      {
        m_parameter[index] = val;
        ExpireSolution(true);
      }
    }
    /// <summary>
    /// Raw store with no clamping and no expiry. The panel proxy uses it and expires the solution
    /// itself.
    /// </summary>
    protected void SetParameterValue(int index, double value)
    {
      m_parameter[index] = value;
    }

    public Boolean ParameterHasKey(int key)
    {
      return m_parameter.ContainsKey(key);
    }

    public IEnumerable<Color> OverrideColors
    {
      get { return m_colors.Values; }
    }

    /// <summary>
    /// Needs an active document. If the component's attributes are selected, the document's
    /// selected preview colour is returned, made opaque. Otherwise a non-empty override is returned
    /// if present, or else the opaque document preview colour. Without a document the result is
    /// black.
    /// </summary>
    public Color GetOverrideColor(int index)
    {
      // If the grip is selected, use the selected color
      var doc = Instances.ActiveDocument;
      if (doc != null)
      {
        if (Attributes.Selected) return doc == null ? Color.Green : Color.FromArgb(255, doc.PreviewColourSelected);

        // The grip is not selected. If an override color is defined return it.
        if (m_colors.ContainsKey(index) && m_colors[index] != Color.Empty) 
          return m_colors[index];

        return doc == null ? Color.Red : Color.FromArgb(255, Instances.ActiveDocument.PreviewColour);
      }

      // Fallback
      return Color.Black;
    }

    /// <summary>
    /// No checks are made. Storing Color.Empty makes GetOverrideColor ignore this index.
    /// </summary>
    public void SetOverrideColor(int index, Color value)
    {
      m_colors[index] = value;
    }

    public IEnumerable<double> UiAdjustFactors
    {
      get { return m_UiAdjustFactors.Values; }
    }

    /// <summary>
    /// Returns 1.0 when no factor is stored.
    /// </summary>
    public double GetUiAdjustFactor(int index)
    {
      if (!m_UiAdjustFactors.ContainsKey(index))
        return 1.0;

      return m_UiAdjustFactors[index];
    }

    /// <summary>
    /// The raw argument is compared with the stored factor, but the stored factor is max(|value|,
    /// 0.25). For example, -0.1 stores 0.25 and -2 stores 2. A change clears the grip's cached
    /// parts.
    /// </summary>
    public void SetUiAdjustFactor(int index, double value)
    {
      if (!m_UiAdjustFactors.ContainsKey(index) || value != m_UiAdjustFactors[index])
      {
        m_UiAdjustFactors[index] = Math.Max(Math.Abs(value), 0.25);
        var grip = GetGrip(index);
        grip?.ClearPartsCache();
      }
    }

    /// <summary>
    /// Reads, in order, ranges, values, colours, the two flags, then sliders. If any of the first
    /// three count keys is missing, it returns false before later items are read. With merge, each
    /// count is capped at the current dictionary size, so loading state never adds indices.
    /// </summary>
    public virtual Boolean ReadData(GH_IO.Serialization.GH_IReader reader, Boolean merge)
    {
      var intCount = 0;
      if (reader.TryGetInt32("Interval Count", ref intCount))
      {
        // For example, an archive holding 4 ranges merged into a widget with 2 reads only indices
        // 0 and 1.
        if (merge) intCount = Math.Min(intCount, m_interval.Count);
        for (int i = 0; i < intCount; i++)
        {
          var interval = reader.GetInterval1D("Interval " + i.ToString());
          // Stored directly rather than through SetInterval, so there is no ordering, clamping of
          // values, or grip cache clearing here.
          m_interval[i] = new Rhino.Geometry.Interval(interval.a, interval.b);
        }
      }
      else
        return false;

      var paraCount = 0;
      if (reader.TryGetInt32("Parameter Count", ref paraCount))
      {
        if (merge) paraCount = Math.Min(paraCount, m_parameter.Count);
        for (int i = 0; i < paraCount; i++)
        {
          m_parameter[i] = reader.GetDouble("Parameter " + i.ToString());
        }
      }
      else
        return false;

      var colorCount = 0;
      if (reader.TryGetInt32("Color Count", ref colorCount))
      {
        if (merge) colorCount = Math.Min(colorCount, m_colors.Count);
        for (int i = 0; i < colorCount; i++)
        {
          m_colors[i] = reader.GetDrawingColor("Color " + i.ToString());
        }
      }
      else
        return false;

      // Read without an existence check, unlike the counts around them.
      m_showTicks = reader.GetBoolean("Show Ticks");
      m_showLabels = reader.GetBoolean("Show Labels");

      var sliderCount = 0;
      if (reader.TryGetInt32("Slider Count", ref sliderCount))
      {
        if (merge) sliderCount = Math.Min(sliderCount, m_sliders.Count);
        for (int i = 0; i < sliderCount; i++)
        {
          // Each slider is a child chunk named by its index. A missing chunk is reported as an
          // error and stops reading.
          var sdr = reader.FindChunk("Slider " + i.ToString());
          if (sdr == null)
          {
            reader.AddMessage("Slider property chunk is missing, archive is corrupt.", GH_IO.Serialization.GH_Message_Type.error);
            return false;
          }
          // New slider objects replace any existing ones. They go straight into m_sliders, so
          // CheckSliderCountChanged does not run.
          GH_NumberSlider new_slider = new GH_NumberSlider();
          new_slider.Slider.DecimalPlaces = sdr.GetInt32("Digits");
          new_slider.Slider.Minimum = Convert.ToDecimal(sdr.GetDouble("Min"));
          new_slider.Slider.Maximum = Convert.ToDecimal(sdr.GetDouble("Max"));
          new_slider.Slider.Value = Convert.ToDecimal(sdr.GetDouble("Value"));
          new_slider.Name = sdr.GetString("Name");
          new_slider.NickName = sdr.GetString("NickName");
          // The codes mirror WriteData: 0 Float, 1 Integer, 2 Odd, 3 Even. Any other code adds a
          // warning and falls back to Float.
          switch (sdr.GetInt32("Accuracy"))
          {
            case 0:
              new_slider.Slider.Type = GH_SliderAccuracy.Float;
              break;
            case 1:
              new_slider.Slider.Type = GH_SliderAccuracy.Integer;
              break;
            case 2:
              new_slider.Slider.Type = GH_SliderAccuracy.Odd;
              break;
            case 3:
              new_slider.Slider.Type = GH_SliderAccuracy.Even;
              break;

            default:
              reader.AddMessage("Slider domain type is unrecognized.", GH_IO.Serialization.GH_Message_Type.warning);
              new_slider.Slider.Type = GH_SliderAccuracy.Float;
              break;
          }
          // End is the default both when the item is absent and when its code is unknown.
          new_slider.Slider.GripDisplay = GH_SliderGripDisplay.End;
          if (sdr.ItemExists("GripDisplay"))
          {
            switch (sdr.GetInt32("GripDisplay"))
            {
              case 0:
                new_slider.Slider.GripDisplay = GH_SliderGripDisplay.None;
                break;
              case 1:
                new_slider.Slider.GripDisplay = GH_SliderGripDisplay.End;
                break;
              case 2:
                new_slider.Slider.GripDisplay = GH_SliderGripDisplay.Numeric;
                break;
              default:
                new_slider.Slider.GripDisplay = GH_SliderGripDisplay.End;
                break;
            }
          }
          // Run only once every field is set, so the domain and value checks see the final
          // minimum, maximum and value.
          new_slider.Slider.FixDomain();
          new_slider.Slider.FixValue();
          m_sliders[i] = new_slider;
        }
      }

      return true; // All reading went okay
    }

    /// <summary>
    /// ReadData's result is ignored here, and the base component data is always read afterwards.
    /// </summary>
    public override Boolean Read(GH_IO.Serialization.GH_IReader reader)
    {
      ReadData(reader, false);
      return base.Read(reader);
    }

    /// <summary>
    /// Ranges are written by key 0 to count-1. Values and colours are written by enumeration
    /// position. Each slider gets its own child chunk, laid out the way ReadData expects.
    /// </summary>
    public virtual Boolean WriteData(GH_IO.Serialization.GH_IWriter writer)
    {
      writer.SetInt32("Interval Count", Intervals.Values.Count());
      for (int i = 0; i < Intervals.Values.Count(); i++)
      {
        writer.SetInterval1D("Interval " + i.ToString(), new GH_IO.Types.GH_Interval1D(Intervals[i].T0, Intervals[i].T1));
      }
      writer.SetInt32("Parameter Count", Parameters.Count());
      for (int i = 0; i < Parameters.Count(); i++)
      {
        writer.SetDouble("Parameter " + i.ToString(), Parameters.ElementAt(i));
      }

      writer.SetInt32("Color Count", OverrideColors.Count());
      for (int i = 0; i < OverrideColors.Count(); i++)
      {
        writer.SetDrawingColor("Color " + i.ToString(), OverrideColors.ElementAt(i));
      }

      writer.SetBoolean("Show Ticks", ShowTicks);
      writer.SetBoolean("Show Labels", ShowLabels);

      // Uses GetSlider by index, so each key 0 to SliderCount()-1 is expected to hold a slider.
      writer.SetInt32("Slider Count", SliderCount());
      for (int i = 0; i < SliderCount(); i++)
      {
        var s = GetSlider(i);
        GH_IO.Serialization.GH_IWriter sWriter = writer.CreateChunk("Slider " + i.ToString());
        sWriter.SetDouble("Value", (Double)s.Slider.Value);
        sWriter.SetDouble("Min", (Double)s.Slider.Minimum);
        sWriter.SetDouble("Max", (Double)s.Slider.Maximum);
        sWriter.SetInt32("Digits", s.Slider.DecimalPlaces);
        sWriter.SetString("Name", s.Name);
        sWriter.SetString("NickName", s.NickName);
        switch (s.Slider.Type)
        {
          case GH_SliderAccuracy.Float:
            sWriter.SetInt32("Accuracy", 0);
            break;
          case GH_SliderAccuracy.Integer:
            sWriter.SetInt32("Accuracy", 1);
            break;
          case GH_SliderAccuracy.Odd:
            sWriter.SetInt32("Accuracy", 2);
            break;
          case GH_SliderAccuracy.Even:
            sWriter.SetInt32("Accuracy", 3);
            break;
        }
        // For an unlisted grip display, continue skips writing GripDisplay for that slider, and
        // ReadData then restores End.
        switch (s.Slider.GripDisplay)
        {
          case GH_SliderGripDisplay.None:
            sWriter.SetInt32("GripDisplay", 0);
            break;
          case GH_SliderGripDisplay.End:
            sWriter.SetInt32("GripDisplay", 1);
            break;
          case GH_SliderGripDisplay.Numeric:
            sWriter.SetInt32("GripDisplay", 2);
            break;
          default: continue;
        }
      }
      return true;
    }

    /// <summary>
    /// Widget data is written before the base component data, in the same order Read consumes it.
    /// </summary>
    public override Boolean Write(GH_IO.Serialization.GH_IWriter writer)
    {
      WriteData(writer);
      return base.Write(writer);
    }

    #region IGH_StateAwareObject Implementation

    /// <summary>
    /// The document recorded by AddedToDocument. It is null while the component is not in a
    /// document.
    /// </summary>
    public GH_Document ActiveDocument
    {
      get { return activeDocument; }
    }

    /// <summary>
    /// Records the document and hooks its enabled event and this object's change event. The
    /// viewport UI is then re-evaluated before the base handler runs.
    /// </summary>
    public override void AddedToDocument(GH_Document document)
    {
      activeDocument = document;
      activeDocument.EnabledChanged += ActiveDocument_EnabledChanged;
      ObjectChanged += ComponentObjectChanged;
      EnableDisableUserInterfaceObject();
      base.AddedToDocument(document);
    }

    /// <summary>
    /// Treated as a removal from the old document followed by an add to the new one, so the
    /// handlers and viewport registrations move across.
    /// </summary>
    public override void MovedBetweenDocuments(GH_Document oldDocument, GH_Document newDocument)
    {
      RemovedFromDocument(oldDocument);
      base.MovedBetweenDocuments(oldDocument, newDocument);
      AddedToDocument(newDocument);
    }

    /// <summary>
    /// Unhooks from the stored activeDocument rather than the argument. Clearing it first makes the
    /// following re-evaluation take the disable path.
    /// </summary>
    public override void RemovedFromDocument(GH_Document document)
    {
      activeDocument.EnabledChanged -= ActiveDocument_EnabledChanged;
      activeDocument = null;
      ObjectChanged -= ComponentObjectChanged;
      EnableDisableUserInterfaceObject();
      base.RemovedFromDocument(document);
    }

    /// <summary>
    /// Only hide and show changes affect viewport UI visibility. Other object changes are ignored.
    /// </summary>
    void ComponentObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
    {
      if (e.Type == GH_ObjectEventType.Hidden)
      {
        EnableDisableUserInterfaceObject();
      }
    }

    void DocumentEditor_FormClosed(object sender, FormClosedEventArgs e)
    {
      EnableDisableUserInterfaceObject();
    }

    /// <summary>
    /// Re-evaluates before the base handler, because the UI is only enabled while the context is
    /// Loaded.
    /// </summary>
    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
      EnableDisableUserInterfaceObject();
      base.DocumentContextChanged(document, context);
    }

    void ActiveDocument_EnabledChanged(Object sender, GH_DocEnabledEventArgs e)
    {
      EnableDisableUserInterfaceObject();
    }

    /// <summary>
    /// The UI is re-evaluated only when the lock state actually changes.
    /// </summary>
    public override bool Locked
    {
      get { return base.Locked; }
      set
      {
        if (base.Locked == value)
          return;
        base.Locked = value;
        EnableDisableUserInterfaceObject();
      }
    }

    /// <summary>
    /// The UI is enabled only with a document that is enabled and Loaded, when the subclass allows
    /// it, and when the component is neither locked nor hidden. Enabling adds the component to the
    /// bounding box conduit and adds the viewport object and each grip to the Rhino view UI under
    /// this InstanceGuid. Disabling unregisters them and leaves the conduit.
    /// </summary>
    protected void EnableDisableUserInterfaceObject()
    {
      var enable = true;
      if (activeDocument == null) enable = false;
      else if (!activeDocument.Enabled) enable = false;
      else if (activeDocument.Context != GH_DocumentContext.Loaded) enable = false;
      else if (!CanEnableUserInterfaceObject()) enable = false;
      else if (Locked) enable = false;
      else if (Hidden) enable = false;

      if (enable)
      {
        var doc = OnPingDocument();
        if (doc != null)
        {
          DisplayConduitBoundingBox.Add(this);
          var uiObject = ComponentUserInterfaceObject();
          if (uiObject != null)
            doc.RhinoDocument?.ViewUserInterface.Add(uiObject, InstanceGuid);
          // Grips are looked up by index 0 to Grips.Count()-1. An index with no grip returns null
          // and is skipped.
          for (var i = 0; i < Grips.Count(); i++)
          {
            var grip = GetGrip(i);
            if (grip != null)
              doc.RhinoDocument?.ViewUserInterface.Add(grip, InstanceGuid);
          }
        }
      }
      else
      {
        for (var i = 0; i < Grips.Count(); i++)
        {
          var grip = GetGrip(i);
          if (grip != null)
            grip.Unregister();
        }
        ComponentUserInterfaceObject()?.Unregister();
        DisplayConduitBoundingBox.Remove(this);
      }
    }

    /// <summary>
    /// Uses WriteData's layout inside a loose chunk named "WidgetData", serialized to XML.
    /// </summary>
    public string SaveState()
    {
      var chunk = new GH_IO.Serialization.GH_LooseChunk("WidgetData");
      WriteData(chunk);
      return chunk.Serialize_Xml();
    }

    /// <summary>
    /// Reads in merge mode, so only indices that already exist are overwritten. Any exception is
    /// swallowed, leaving whatever was read before it. The solution expires only if reading
    /// finishes.
    /// </summary>
    public void LoadState(string state)
    {
      try
      {
        var chunk = new GH_IO.Serialization.GH_LooseChunk("WidgetData");
        chunk.Deserialize_Xml(state);
        ReadData(chunk, true);
        ExpireSolution(true);
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Trims ranges, values, size factors, grips and sliders from the top down until the count
    /// matches the number of items in the "Domain" input. For example, 4 ranges against 2 Domain
    /// items remove indices 3 and 2. A new solution is then forced.
    /// </summary>
    void ValidateData() //validates data length again current input data
    {
      var downParamIndex = Params.IndexOfInputParam("Domain");
      if (downParamIndex >= 0 && !Params.Input[downParamIndex].VolatileData.IsEmpty && m_interval.Count() > Params.Input[downParamIndex].VolatileDataCount)
      {
        for (var i = m_interval.Count(); i > Params.Input[downParamIndex].VolatileDataCount; i--)
        {
          m_interval.Remove(i - 1);
          m_parameter.Remove(i - 1);
          m_UiAdjustFactors.Remove(i - 1);
          if (m_grips.ContainsKey(i - 1))
          {
            if (m_grips[i - 1] != null)
              m_grips[i - 1].Unregister();
            m_grips.Remove(i - 1);
          }
          if (m_sliders.ContainsKey(i - 1))
          {
            m_sliders.Remove(i - 1);
            CheckSliderCountChanged();
          }
        }
      }

      OnPingDocument().NewSolution(true);
    }

    #endregion

    #region IRcpAware Members

    /// <summary>
    /// The same proxy is reused until its OnDelete clears the field.
    /// </summary>
    public IRcpItem PublishRcpItem()
    {
      return m_publishedProxy ?? (m_publishedProxy = new WidgetPublishProxy(this));
    }

    /// <summary>
    /// Draws one numeric strip per widget slider in the remote control panel. Drags on a strip are
    /// forwarded to the owner's slider and stored value.
    /// </summary>
    class WidgetPublishProxy : RcpDocumentObjectItem<ScalarWidgetComponent>
    {
      /// <summary>
      /// m_down is set while a press that began on a strip is held. m_draggingIndex is -1 when no
      /// strip holds the press.
      /// </summary>
      bool m_down;
      List<GH_SliderBase> m_sliders = new List<GH_SliderBase>();
      int m_draggingIndex = -1;

      public WidgetPublishProxy(ScalarWidgetComponent component) : base(component)
      {
        SetupSliders(component);
      }

      public override void OnDelete()
      {
        base.OnDelete();
        Owner.m_publishedProxy = null;
      }


      /// <summary>
      /// The item is 20 UI units tall per slider. Each strip gets an equal share of the client
      /// bounds after they are inflated by 2 px vertically. For example, a client height of 40 for
      /// 2 sliders inflates to 44, giving two strips 22 high at offsets 0 and 22. Indices with no
      /// slider get no strip.
      /// </summary>
      public void SetupSliders(ScalarWidgetComponent component)
      {
        if (component is null) return;
        Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Global_Proc.UiAdjust(20) * component.SliderCount());
        m_sliders = new List<GH_SliderBase>();
        for (var i = 0; i < component.SliderCount(); i++)
        {
          var sr = Owner.GetSlider(i);
          if (sr != null)
          {
            var gsr = new GH_SliderBase();
            var bounds = ClientBounds;
            bounds.Inflate(0, 2);
            bounds.Height = bounds.Height / component.SliderCount();
            bounds.Y += i * bounds.Height;
            gsr.Bounds = bounds;
            gsr.Type = sr.Slider.Type;
            gsr.FormatMask = sr.Slider.FormatMask;
            // For an angular owner, the strip's range and value come from the widget's stored
            // range and value passed through FromRadians, not from the slider.
            if (component is AngularWidgetComponent)
            {
              var awc = component as AngularWidgetComponent;
              var param = component.GetParameter(0);
              var interval = component.GetInterval(0);
              gsr.Minimum = (Decimal)awc.FromRadians(interval.T0);
              gsr.Maximum = (Decimal)awc.FromRadians(interval.T1);
              gsr.Value = (Decimal)awc.FromRadians(param);
            }
            else
            {
              gsr.Minimum = sr.Slider.Minimum;
              gsr.Maximum = sr.Slider.Maximum;
              gsr.Value = sr.Slider.Value;
            }
            gsr.DecimalPlaces = sr.Slider.DecimalPlaces;
            gsr.DrawControlBackground = false;
            gsr.DrawControlBorder = false;
            gsr.GripDisplay = GH_SliderGripDisplay.Numeric;
            gsr.RailDisplay = GH_SliderRailDisplay.None;
            gsr.TickDisplay = GH_SliderTickDisplay.None;
            gsr.DrawControlShadows = false;
            var fill = RcpItem.NormalFill;
            var edge = RcpItem.NormalEdge;

            gsr.GripTopColour = fill;
            gsr.GripBottomColour = fill;
            gsr.GripEdgeColour = edge;
            gsr.TextColour = edge;

            gsr.Font = new Font(GH_FontServer.StandardAdjusted.FontFamily, Global_Proc.UiAdjust(6));
            m_sliders.Add(gsr);
          }
        }
      }

      /// <summary>
      /// Matches the height set in SetupSliders and Render, so the panel allots 20 UI units per
      /// slider.
      /// </summary>
      public override int DesiredHeight
      {
        get
        {
          return Global_Proc.UiAdjust(20) * Owner.SliderCount();
        }
      }

      /// <summary>
      /// With no owner, it draws an error outline and a message. Otherwise it resizes, fills and
      /// outlines the item, then refreshes every strip from the owner's slider each frame, so edits
      /// made elsewhere appear without a rebuild.
      /// </summary>
      public override void Render(Graphics G)
      {
        if (Owner == null)
        {
          G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
          using (Pen dash_pen = new Pen(ErrorHint, 2))
          {
            G.DrawRectangle(dash_pen, ClientBounds);
          }
          using (SolidBrush txt_brush = new SolidBrush(ErrorHint))
          {
            G.DrawString("Slider missing", GH_FontServer.StandardBold, txt_brush, ClientBounds, GH_TextRenderingConstants.NearCenter);
          }
        }
        else
        {
          Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, Global_Proc.UiAdjust(20) * Owner.SliderCount());
          using (SolidBrush fill_brush = new SolidBrush(FieldFill))
          {
            G.FillRectangle(fill_brush, ClientBounds);
          }
          using (Pen fill_brush = new Pen(NormalEdge, 2))
          {
            G.DrawRectangle(fill_brush, ClientBounds);
          }
          for (var k = 0; k < m_sliders.Count; k++)
          {
            var sr = Owner.GetSlider(k);
            if (sr != null)
            {
              var gsr = m_sliders[k];
              var bounds = ClientBounds;
              bounds.Inflate(0, 2);
              bounds.Height = bounds.Height / m_sliders.Count;
              bounds.Y += k * bounds.Height;
              gsr.Bounds = bounds;
              gsr.Type = sr.Slider.Type;
              gsr.FormatMask = sr.Slider.FormatMask;
              if (Owner != null)
              {
                if (Owner is AngularWidgetComponent)
                {
                  var awc = Owner as AngularWidgetComponent;
                  var param = Owner.GetParameter(k);
                  var interval = Owner.GetInterval(k);
                  gsr.Minimum = (Decimal)awc.FromRadians(interval.T0);
                  gsr.Maximum = (Decimal)awc.FromRadians(interval.T1);
                  gsr.Value = (Decimal)awc.FromRadians(param);
                }
                else
                {
                  gsr.Minimum = sr.Slider.Minimum;
                  gsr.Maximum = sr.Slider.Maximum;
                  gsr.Value = sr.Slider.Value;
                }
              }
              gsr.DecimalPlaces = sr.Slider.DecimalPlaces;
              gsr.DrawControlBackground = false;
              gsr.DrawControlBorder = false;
              gsr.GripDisplay = GH_SliderGripDisplay.Numeric;
              gsr.RailDisplay = GH_SliderRailDisplay.None;
              gsr.TickDisplay = GH_SliderTickDisplay.None;
              gsr.DrawControlShadows = false;
              var fill = RcpItem.NormalFill;
              var edge = RcpItem.NormalEdge;
              // The strip being dragged uses the active fill and edge colours.
              if (m_down && k == m_draggingIndex)
              {
                fill = RcpItem.ActiveFill;
                edge = RcpItem.ActiveEdge;
              }
              gsr.GripTopColour = fill;
              gsr.GripBottomColour = fill;
              gsr.GripEdgeColour = edge;
              gsr.TextColour = edge;

              gsr.Font = new Font(GH_FontServer.StandardAdjusted.FontFamily, Global_Proc.UiAdjust(6));

              // The nickname is drawn on the left when it ends at least 10 px before the grip, and
              // on the right otherwise. For example, a label 60 px wide starting at x 20 stays
              // left only if the grip's left edge is past 90.
              var nickname = sr.ImpliedNickName;
              if (!string.IsNullOrWhiteSpace(nickname))
              {
                using (SolidBrush str_brush = new SolidBrush(NormalEdge))
                {
                  var bnd = gsr.Bounds;
                  bnd.Y += Global_Proc.UiAdjust(1);
                  bnd.X += Global_Proc.UiAdjust(10);
                  bnd.Height -= Global_Proc.UiAdjust(1);
                  bnd.Width -= Global_Proc.UiAdjust(12);
                  var labelwidth = GH_FontServer.StringWidth(nickname, GH_FontServer.StandardBold);
                  if (bnd.X + labelwidth + 10 < gsr.Grip.Left)
                    G.DrawString(nickname, GH_FontServer.StandardBold, str_brush, bnd, GH_TextRenderingConstants.NearCenter);
                  else
                    G.DrawString(nickname, GH_FontServer.StandardBold, str_brush, bnd, GH_TextRenderingConstants.FarCenter);
                }
              }

              gsr.Render(G);

              // Strips after the first get a one-pixel separator line just above their top edge.
              if (k > 0)
              {
                using (Pen fill_brush = new Pen(NormalEdge, 1))
                {
                  G.DrawLine(fill_brush, gsr.Bounds.Left, gsr.Bounds.Top - 1, gsr.Bounds.Right, gsr.Bounds.Top - 1);
                }
              }
            }
          }

        }
        // Smoothing is set back to HighQuality for whatever the panel draws next.
        G.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      }

      /// <summary>
      /// Unhooks itself first, then copies the new value to the strip and to the owner's slider.
      /// For angular owners the value goes through ToRadians, and it is stored raw with
      /// SetParameterValue, without clamping, before the owner's solution expires.
      /// </summary>
      private void SliderValueChanged(object sender, GH_SliderEventArgs e)
      {
        m_sliders[m_draggingIndex].ValueChanged -= SliderValueChanged;
        m_sliders[m_draggingIndex].Value = e.Slider.Value;
        if (Owner != null)
        {
          if (m_draggingIndex >= 0)
          {
            Owner.GetSlider(m_draggingIndex).Slider.Value = e.Slider.Value;
          }
          if (Owner is AngularWidgetComponent)
          {
            var awc = Owner as AngularWidgetComponent;
            Owner.SetParameterValue(m_draggingIndex, awc.ToRadians((Double)e.Slider.Value));
          }
          else
            Owner.SetParameterValue(m_draggingIndex, (Double)e.Slider.Value);
        }
        Owner.ExpireSolution(true);
      }

      /// <summary>
      /// The first strip that accepts the press becomes the dragged strip, and the mouse is
      /// captured.
      /// </summary>
      public override GH_ObjectResponse MouseDown(MouseEventArgs e)
      {
        for (var i = 0; i < m_sliders.Count; i++)
        {
          if (m_sliders[i].MouseDown(e, e.Location))
          {
            m_down = true;
            m_draggingIndex = i;
            return GH_ObjectResponse.Capture;
          }
        }
        return base.MouseDown(e);
      }

      /// <summary>
      /// The value handler is attached only for the strip's own MouseMove call, so each move
      /// forwards a change at most once and no handler is left attached afterwards.
      /// </summary>
      public override GH_ObjectResponse MouseMove(MouseEventArgs e)
      {
        if (m_draggingIndex < 0)
          return base.MouseMove(e);
        m_sliders[m_draggingIndex].ValueChanged += SliderValueChanged;
        var handled = m_sliders[m_draggingIndex].MouseMove(e, e.Location);
        m_sliders[m_draggingIndex].ValueChanged -= SliderValueChanged;
        if (handled)
          return GH_ObjectResponse.Capture;
        return base.MouseMove(e);
      }

      /// <summary>
      /// m_down is cleared on any release. The drag index resets, and capture is released, only
      /// when a strip handles the release.
      /// </summary>
      public override GH_ObjectResponse MouseUp(MouseEventArgs e)
      {
        m_down = false;
        for (var i = 0; i < m_sliders.Count; i++)
        {
          if (m_sliders[i].MouseUp(e, e.Location))
          {
            m_draggingIndex = -1;
            return GH_ObjectResponse.Release;
          }
        }
        return base.MouseUp(e);
      }
    }

    #endregion
  }
}
