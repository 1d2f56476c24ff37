using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-704a-4f9b-84f7-9fe6e23eb8dc")]
  [Author("ObleDor")]
  public sealed class ImageSamplerObject : Parameter
  {
    #region Io

    public ImageSamplerObject()
      : base(new Nomen("Image Sampler", "Sample colours or their properties from an image.", "Params", "Input", 10, Rank.Obscure), Access.Tree)
    {
      // Hidden by default. The Display toggle is relabelled to control drawing of the sample
      // locations on the image.
      Display = ObjectDisplay.Hidden;
      ImageUri = "default";
    }
    public ImageSamplerObject(IReader reader) : base(reader) { }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
    }

    protected override IAttributes CreateAttributes() => new ImageSamplerAttributes(this);

    #endregion

    #region Settings

    /// <summary>
    /// Determines what happens to sample coordinates which fall outside the unit square.
    /// The values are stored by number and must not change.
    /// </summary>
    public enum BoundaryBehaviour
    {
      Clip = 0,
      Clamp = 1,
      Wrap = 2,
      Flip = 3
    }

    /// <summary>
    /// The filter applied to the image before it is sampled.
    /// The values are stored by number and must not change.
    /// </summary>
    public enum ImageFilter
    {
      None = 0,
      Blur = 1,
      Median = 2,
      Edges = 3,
      Sharpen = 4
    }

    /// <summary>
    /// Determines what a sample reports at every sampled coordinate.
    /// The values are stored by number and must not change.
    /// </summary>
    public enum SampleOutput
    {
      LinearRGB = 0,
      LuminancePerceived = 1,
      LuminanceOkLab = 2,
      LuminanceCieLab = 3,
      LuminanceRelative = 4,
      HueHSL = 10,
      HueOkLch = 11,
      Saturation = 20,
      Chroma = 21,
      Opacity = 100
    }

    /// <summary>
    /// The URI of the image file to sample.
    /// A changed URI also cancels the loading of the previous image.
    /// </summary>
    public string ImageUri
    {
      get => CustomValues.Get(nameof(ImageUri), (string)null);
      set
      {
        // Blank text removes the stored URI but still notifies, while an identical URI returns
        // early without any notification.
        if (string.IsNullOrWhiteSpace(value))
          CustomValues.Delete(nameof(ImageUri));
        else if (string.Equals(ImageUri, value))
          return;
        else
          CustomValues.Set(nameof(ImageUri), value);
        SourceSettingChanged();
      }
    }

    /// <summary>
    /// The domain in x-coordinates from which sample coordinates are taken.
    /// Setting the domain to its current value does nothing.
    /// </summary>
    public Interval DomainX
    {
      get => new Interval(CustomValues.Get("DomainX0", 0.0), CustomValues.Get("DomainX1", 1.0));
      set
      {

        // Domains only affect how coordinates map onto the image, not the filtered image. A plain
        // Expire is therefore enough, and the source is kept.
        if (value == DomainX)
          return;
        CustomValues.Set("DomainX0", value.T0);
        CustomValues.Set("DomainX1", value.T1);
        Expire();
      }
    }

    /// <summary>
    /// The domain in y-coordinates from which sample coordinates are taken.
    /// Setting the domain to its current value does nothing.
    /// </summary>
    public Interval DomainY
    {
      get => new Interval(CustomValues.Get("DomainY0", 0.0), CustomValues.Get("DomainY1", 1.0));
      set
      {

        if (value == DomainY)
          return;
        CustomValues.Set("DomainY0", value.T0);
        CustomValues.Set("DomainY1", value.T1);
        Expire();
      }
    }

    /// <summary>
    /// Determines what happens to sample coordinates in x which fall outside the image.
    /// </summary>
    public BoundaryBehaviour BoundaryX
    {
      get => (BoundaryBehaviour)CustomValues.Get(nameof(BoundaryX), 1);
      set
      {

        if (value == BoundaryX)
          return;
        CustomValues.Set(nameof(BoundaryX), (int)value);
        SourceSettingChanged();
      }
    }

    /// <summary>
    /// Determines what happens to sample coordinates in y which fall outside the image.
    /// </summary>
    public BoundaryBehaviour BoundaryY
    {
      get => (BoundaryBehaviour)CustomValues.Get(nameof(BoundaryY), 1);
      set
      {

        if (value == BoundaryY)
          return;
        CustomValues.Set(nameof(BoundaryY), (int)value);
        SourceSettingChanged();
      }
    }

    /// <summary>
    /// Determines what a sample reports at every sampled coordinate.
    /// </summary>
    public SampleOutput Output
    {
      get => (SampleOutput)CustomValues.Get(nameof(Output), 0);
      set
      {

        if (value == Output)
          return;
        CustomValues.Set(nameof(Output), (int)value);
        SourceSettingChanged();
      }
    }

    /// <summary>
    /// The filter applied to the image before it is sampled.
    /// </summary>
    public ImageFilter FilterType
    {
      get => (ImageFilter)CustomValues.Get(nameof(FilterType), 0);
      set
      {

        if (value == FilterType)
          return;
        CustomValues.Set(nameof(FilterType), (int)value);
        SourceSettingChanged();
      }
    }

    /// <summary>
    /// The radius of the filter in image pixels, the blur radius or the edge softness.
    /// The median filter radius is limited to 30 pixels, see Median.
    /// </summary>
    public double FilterRadius
    {
      get => CustomValues.Get(nameof(FilterRadius), 2.0);
      set
      {

        // Negative radii are stored as zero, so a source never sees a negative radius.
        value = Math.Max(0.0, value);
        if (value.Equals(FilterRadius))
          return;
        CustomValues.Set(nameof(FilterRadius), value);
        SourceSettingChanged();
      }
    }

    private void AddSettingsUndo(string verb, string noun, string keyPattern) => AddUndoRecord(new Undo.VerbNoun(verb, noun), new Undo.Actions.CustomValueAction(this, keyPattern, Undo.Effects.ExpireSolution));

    #endregion Settings


    #region Image


    /// <summary>
    /// Inputs are interpreted as 2D points.
    /// </summary>
    public override ITypeAssistant TypeAssistantWeak => TypeAssistantServer.Find<Point2d>();

    /// <summary>
    /// The active image source, or null while there is no active image source.
    /// The lock is not held while the source is started.
    /// </summary>
    private ImgSource _source;
    private readonly object _sourceLock = new object();

    /// <summary>
    /// The raw image of the active source.
    /// </summary>
    private Bitmap _preview;

    /// <summary>
    /// The active image source, creating it when the source settings no longer match it.
    /// A source which no longer matches is cancelled.
    /// </summary>
    private ImgSource CurrentSource
    {
      get
      {
        // Settings are read before taking the lock, so the comparison and the new source use one
        // consistent snapshot.
        string uri = ImageUri;
        ImageFilter filter = FilterType;
        double radius = FilterRadius;
        BoundaryBehaviour limitX = BoundaryX;
        BoundaryBehaviour limitY = BoundaryY;
        SampleOutput output = Output;
        ImgSource source;
        lock (_sourceLock)
        {
          // Checked and replaced under the lock, so that two callers never both create a source
          // for the same settings.
          if (_source != null && _source.Matches(uri, filter, radius, limitX, limitY, output))
            return _source;
          _source?.Cancel();
          // The previous source is handed over even though it is cancelled.
          source = new ImgSource(_source, uri, filter, radius, limitX, limitY, output);
          _source = source;
        }

        // Started outside of the lock.
        source.Start(() => OnFiltered(source), () => OnFinished(source));
        return source;
      }
    }

    /// <summary>
    /// Requests a resample after a setting changed, if the active source still matches the settings.
    /// </summary>
    private void SourceSettingChanged()
    {
      ImgSource active;
      lock (_sourceLock)
        active = _source;
      // Without an active source nothing has been loaded yet, so there is no image to resample.
      if (active == null)
        return;
      // Reading CurrentSource replaces the source when the changed setting no longer matches it.
      // The new source expires the solution itself through OnFiltered. Only when the same source
      // survives, because the setting made no difference to it, must an expire be requested here.
      if (ReferenceEquals(CurrentSource, active))
        Document?.Solution.DelayedExpire(this);
    }

    private bool IsCurrent(ImgSource source)
    {
      lock (_sourceLock)
        return ReferenceEquals(source, _source);
    }

    /// <summary>
    /// Called when the source has filtered its image.
    /// A current source which nobody awaits requests a new solution from the application thread.
    /// </summary>
    private void OnFiltered(ImgSource source)
    {
      // An awaited source is already being consumed by a running solution, and a source that is no
      // longer current has been replaced. Only a current source that nobody waits for needs a new
      // solution.
      if (source.IsAwaited || !IsCurrent(source))
        return;

      // Marshalled to the application thread because filtering finishes on another thread.
      Application.Instance?.AsyncInvoke(() => Document?.Solution.DelayedExpire(this));
    }

    /// <summary>
    /// Called when the source has finished.
    /// A current source provides the preview and the canvas is redrawn.
    /// </summary>
    private void OnFinished(ImgSource source)
    {
      // A replaced source must not overwrite the preview of its successor.
      if (!IsCurrent(source))
        return;
      _preview = source.Preview;
      // The preview changed, so the canvas is redrawn on the application thread.
      Application.Instance?.AsyncInvoke(() => Editor.Instance?.Canvas.Invalidate());
    }

    /// <summary>
    /// The active, awaited source once it has filtered its image.
    /// A source which finishes cancelled is replaced by the active source and awaited again.
    /// </summary>
    private ImgSource AwaitFilteredSource(CancellationToken token)
    {
      ImgSource source;
      // A source can be cancelled while it is being waited on, when a setting changes
      // mid-solution. The loop then picks up the replacement through CurrentSource and waits
      // again, until the source it waited for was not cancelled.
      do
      {
        source = CurrentSource;
        // Marked before waiting, so that OnFiltered sees the source is awaited and does not
        // schedule a second solution for the same image.
        source.MarkAwaited();
        source.WaitForFilter(token);
      } while (source.Phase == SamplerPhase.Cancelled);
      return source;
    }

    /// <summary>
    /// The raw image of the active source, null until a source has finished.
    /// </summary>
    public Bitmap Preview
    {
      get
      {
        // Makes sure a source exists for the current settings.
        _ = CurrentSource;
        return _preview;
      }
    }

    /// <summary>
    /// The width and height of the image.
    /// </summary>
    public bool TryGetImageSize(out int width, out int height) => CurrentSource.TryGetImageSize(out width, out height);

    #endregion


    #region Input panel

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendImageLoader(panel);
      AppendStateInputSpecial(panel);
      AppendDomainToPanel(panel);
      AppendBoundaryToPanel(panel);
      AppendOutputToPanel(panel);
      AppendFilterToPanel(panel);
    }
    
    private void AppendImageLoader(InputPanel panel)
    {
      using (panel.BeginCategory("Image"))
      {
        OpenFileDialog CreateDialog()
        {
          var dialog = new OpenFileDialog
          {
            Title = "Load Image File"
          };
          dialog.Filters.Add(new FileFilter("Image Files", ".png", ".jpg", ".jpeg", ".bmp"));
          dialog.Filters.Add(new FileFilter("Portable Network Graphics", ".png"));
          dialog.Filters.Add(new FileFilter("JPEG Files", ".jpg", ".jpeg"));
          dialog.Filters.Add(new FileFilter("Bitmap Files", ".bmp"));

          // Pointing at the current image or folder saves navigating there, invalid URIs are ignored.
          try
          {
            if (File.Exists(ImageUri))
              dialog.FileName = ImageUri;
            else
            {
              string directory = System.IO.Path.GetDirectoryName(ImageUri);
              if (Directory.Exists(directory))
                dialog.Directory = new Uri(directory);
            }
          }
          catch
          {
            // Invalid paths or URIs are no reason to prevent the dialog.
          }

          return dialog;
        }

        var load = new Nomen("Load Image", "Load an image file from the disk.");
        var loadButton = new PushButton(null, load, () =>
        {
          var dialog = CreateDialog();
          if (dialog.Show((Window)null) == DialogResult.Ok)
            ImageUri = dialog.FileName;
        });

        panel.AddBar(false, loadButton);
      }
    }
    
    /// <summary>
    /// The State category, with the display toggle relabelled to show the sample locations.
    /// </summary>
    private void AppendStateInputSpecial(InputPanel panel)
    {
      AppendStateInput(panel, true, true);
      var stateBar = panel.FindBar("State");
      // Nothing is relabelled if the State bar is absent.
      if (stateBar is null)
        return;

      foreach (var item in stateBar.Elements)
        if (item is RadioToggle toggle && toggle.Nomen.Name == nameof(Display))
        {
          toggle.OverrideText("Show");
          toggle.OverrideInfo("Draw the sample locations on the image.");
          toggle.OnText = "Dotted";
          toggle.OffText = "Clean";
        }
    }

    private void AppendDomainToPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Domain"))
      {
        AppendDomainAxis(panel, true);
        AppendDomainAxis(panel, false);
      }
    }

    /// <summary>
    /// One domain bar with a text field and buttons to set the unit or image domain.
    /// </summary>
    private void AppendDomainAxis(InputPanel panel, bool horizontal)
    {
      string axis = horizontal ? "Horizontal" : "Vertical";
      string span = horizontal ? "from left to right" : "from bottom to top";
      string length = horizontal ? "width" : "height";
      string direction = horizontal ? "x" : "y";

      var bar = new Bar();
      bar.Style = bar.Style.WithoutCategories();
      var field = bar.AddTextField(null, new Nomen($"{axis} Domain", $"The range of {direction}-coordinates which spans the image {span}."), FormatInterval(horizontal ? DomainX : DomainY), "<min> to <max>");
      field.Prefix = direction;
      field.Validator = text => TryParseDomain(text, out _);

      // Text written back by the program is not applied again.
      bool writingBack = false;
      void ApplyDomain(Interval domain, string verb)
      {
        // Re-applying the current domain would add an empty undo record.
        if (domain == (horizontal ? DomainX : DomainY))
          return;
        // The trailing star lets the undo record cover both stored keys, DomainX0 and DomainX1, or
        // DomainY0 and DomainY1.
        AddSettingsUndo(verb, $"{axis} Domain", horizontal ? nameof(DomainX) + "*" : nameof(DomainY) + "*");
        if (horizontal)
          DomainX = domain;
        else
          DomainY = domain;
        // Expire is also requested through the solution, so the change is picked up even while the
        // domain setter returns early.
        Document?.Solution.DelayedExpire(this);
      }
      void WriteBack()
      {
        writingBack = true;
        try { field.SetText(FormatInterval(horizontal ? DomainX : DomainY)); }
        finally { writingBack = false; }
      }

      field.TextChanged += (_, text) =>
      {
        if (!writingBack && TryParseDomain(text, out var domain))
          ApplyDomain(domain, "Modify");
      };

      // Enter and Escape both replace the typed text with the formatted domain that is actually in
      // effect.
      field.EnterPressed = WriteBack;
      field.EscapePressed = WriteBack;

      var unit = new PushButton(AbstractIcon.FromName("SampleNormalised"), new Nomen("Unit", $"Set the {axis.ToLowerInvariant()} domain to run from zero to one."), () =>
      {
        ApplyDomain(new Interval(0.0, 1.0), "Normalise");
        WriteBack();
      });
      var image = new PushButton(AbstractIcon.FromName("SampleImage"), new Nomen("Image", $"Set the {axis.ToLowerInvariant()} domain to the image {length} in pixels."), () =>
      {
        // Does nothing while the image size is not yet known.
        if (!TryGetImageSize(out int width, out int height))
          return;
        ApplyDomain(new Interval(0.0, horizontal ? width : height), "Fit");
        WriteBack();
      });
      unit.Style = IconTextStyle.Icon;
      image.Style = IconTextStyle.Icon;
      unit.SetSizeLimits(24, 24);
      image.SetSizeLimits(24, 24);

      bar.AddSpacer(Nomen.Empty, 5, 5);
      bar.Add(unit);
      bar.Add(image);
      panel.Add(new BarControl(bar));
    }

    private static bool TryParseDomain(string text, out Interval domain)
    {
      domain = Interval.Unset;
      var result = Interpret.Interval(Fragments.Create(text ?? string.Empty, Fragmentation.Intervals));
      // Zero-length domains are rejected because sampling divides by the domain length.
      if (!result.Success || !result.Value.IsValid || result.Value.Length == 0.0)
        return false;
      domain = result.Value;
      return true;
    }

    /// <summary>
    /// The invariant culture keeps the decimal point stable for the parser. For example, "0.###"
    /// turns 1.23456 into "1.235" and 2.0 into "2".
    /// </summary>
    private static string FormatInterval(Interval domain) => $"{domain.T0.ToString("0.###", CultureInfo.InvariantCulture)} to {domain.T1.ToString("0.###", CultureInfo.InvariantCulture)}";

    private void AppendBoundaryToPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Limits"))
      {
        panel.AddBar(true, CreateLimitToggles("Horizontal", "left and right", nameof(BoundaryX))).ElementHeight = 24;
        panel.AddBar(true, CreateLimitToggles("Vertical", "bottom and top", nameof(BoundaryY))).ElementHeight = 24;
      }
    }

    private BarItem[] CreateLimitToggles(string axis, string edges, string key)
    {
      bool horizontal = key == nameof(BoundaryX);
      var limit = horizontal ? BoundaryX : BoundaryY;

      var clip = new Nomen("Clip", $"Coordinates beyond the {edges} edges yield null values.", axis, key);
      var clamp = new Nomen("Clamp", "Coordinates beyond the image yield the colour of the nearest pixel.", axis, key);
      var wrap = new Nomen("Wrap", $"The image repeats beyond the {edges} edges.", axis, key);
      var flip = new Nomen("Mirror", $"The image repeats beyond the {edges} edges, with every other copy mirrored.", axis, key);

      void Set(bool state, BoundaryBehaviour value)
      {
        // Radio toggles also report being switched off. Only the toggle that turns on applies its
        // value, and an unchanged value adds no undo record.
        if (!state || (horizontal ? BoundaryX : BoundaryY) == value)
          return;
        AddSettingsUndo(value.ToString(), $"{axis} Limit", key);
        if (horizontal)
          BoundaryX = value;
        else
          BoundaryY = value;
      }

      var clipToggle = new RadioToggle(AbstractIcon.FromName("SampleClip"), clip, limit == BoundaryBehaviour.Clip, s => Set(s, BoundaryBehaviour.Clip))
      {
        OnColour = OpenColor.Pink6
      };
      var clampToggle = new RadioToggle(AbstractIcon.FromName("SampleClap"), clamp, limit == BoundaryBehaviour.Clamp, s => Set(s, BoundaryBehaviour.Clamp))
      {
        OnColour = OpenColor.Pink7
      };
      var wrapToggle = new RadioToggle(AbstractIcon.FromName("SampleWrap"), wrap, limit == BoundaryBehaviour.Wrap, s => Set(s, BoundaryBehaviour.Wrap))
      {
        OnColour = OpenColor.Pink8
      };
      var flipToggle = new RadioToggle(null, flip, limit == BoundaryBehaviour.Flip, s => Set(s, BoundaryBehaviour.Flip))
      {
        OnColour = OpenColor.Pink9
      };

      return new BarItem[] { clipToggle, clampToggle, wrapToggle, flipToggle };
    }

    private void AppendOutputToPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Output"))
      {
        var options = new DropDown<SampleOutput>(new Nomen("Output", "The property of the colour to sample."), output =>
        {
          AddSettingsUndo("Sample", OutputName(output), nameof(Output));
          Output = output;
        });

        void Add(SampleOutput output, string group, string info) => options.AddOption(output, new Nomen(OutputName(output), info, group));
        Add(SampleOutput.LinearRGB, "Colour", "Sample the colour.");
        Add(SampleOutput.Opacity, "Colour", "Sample the opacity, 0.0 for fully transparent pixels and 1.0 for fully opaque pixels.");
        Add(SampleOutput.HueHSL, "Hue and Saturation", "Sample the hue angle of the HSL and HSV colour spaces.");
        Add(SampleOutput.HueOkLch, "Hue and Saturation", "Sample the perceptual hue angle of the Oklch colour space.");
        Add(SampleOutput.Saturation, "Hue and Saturation", "Sample the saturation of the HSV colour space.");
        Add(SampleOutput.Chroma, "Hue and Saturation", "Sample the chroma of the Oklch colour space. Colours inside the sRGB gamut never exceed a chroma of about 0.32.");
        Add(SampleOutput.LuminancePerceived, "Luminance", "Sample the perceived luminance of the HSP colour space.");
        Add(SampleOutput.LuminanceOkLab, "Luminance", "Sample the perceptual lightness of the Oklab colour space.");
        Add(SampleOutput.LuminanceCieLab, "Luminance", "Sample the L* lightness of the Cie L*a*b* colour space, divided by 100.");
        Add(SampleOutput.LuminanceRelative, "Luminance", "Sample the relative luminance, the physical brightness of a colour. This is the Y channel of the Cie XYZ colour space.");

        options.SetValue(Output);
        panel.AddBar(false, options).ElementHeight = 24;
      }
    }

    private static string OutputName(SampleOutput output)
    {
      switch (output)
      {
        case SampleOutput.LinearRGB: return "Colour (linear RGB)";
        case SampleOutput.Opacity: return "Opacity";
        case SampleOutput.HueHSL: return "Hue (HSV)";
        case SampleOutput.HueOkLch: return "Hue (Oklch)";
        case SampleOutput.Saturation: return "Saturation (HSV)";
        case SampleOutput.Chroma: return "Chroma (Oklch)";
        case SampleOutput.LuminancePerceived: return "Luminance (Percieved)";
        case SampleOutput.LuminanceOkLab: return "Luminance (Oklab)";
        case SampleOutput.LuminanceCieLab: return "Luminance (Cie L*)";
        case SampleOutput.LuminanceRelative: return "Luminance (Yxy)";
        default: return output.ToString();
      }
    }

    private void AppendFilterToPanel(InputPanel panel)
    {
      using (panel.BeginCategory("Output"))
      {
        TextField radiusField = null;
        var filters = new DropDown<ImageFilter>(new Nomen("Filter", "The filter applied to the image before it is sampled."), filter =>
        {
          AddSettingsUndo("Filter", filter.ToString(), nameof(FilterType));
          FilterType = filter;
          // The radius only matters for actual filters, so the field is disabled for None.
          radiusField.Enabled = filter != ImageFilter.None;
        });

        filters.AddOption(ImageFilter.None, new Nomen("None", "Sample the image as is.", "None"));
        filters.AddOption(ImageFilter.Blur, new Nomen("Blur", "Blur the image before sampling.", "Filters"));
        filters.AddOption(ImageFilter.Median, new Nomen("Median", "Replace every pixel with the median of the circle around it before sampling. This removes noise while keeping edges sharp. The radius cannot exceed 30 pixels.", "Filters"));
        filters.AddOption(ImageFilter.Edges, new Nomen("Edges", "Sample the edges in the image instead of the image itself. The radius smooths the image before edges are detected, use zero for none.", "Filters"));
        filters.AddOption(ImageFilter.Sharpen, new Nomen("Sharpen", "Sharpen the image before sampling.", "Filters"));
        filters.SetValue(FilterType);

        radiusField = new TextField(null, new Nomen("Filter Radius", "The filter radius, in pixels."), FormatRadius(FilterRadius))
        {
          Placeholder = "radius",
          Suffix = "px",
          Validator = text => TryParseRadius(text, out _),
          Enabled = FilterType != ImageFilter.None
        };
        radiusField.TextChanged += (_, text) =>
        {
          // Unchanged or unparsable text is ignored, so typing adds no redundant undo records.
          if (!TryParseRadius(text, out double radius) || radius.Equals(FilterRadius))
            return;
          AddSettingsUndo("Modify", "Filter Radius", nameof(FilterRadius));
          FilterRadius = radius;
        };

        panel.AddBar(false, filters, Spacer.Default(), radiusField).ElementHeight = 24;
      }
    }

    private static bool TryParseRadius(string text, out double radius)
    {
      radius = 0.0;
      var result = Interpret.Number(Fragments.Create(text ?? string.Empty, Fragmentation.Default));
      // NaN, infinite and negative radii are refused in the field, which keeps the setter's clamp
      // to zero from silently changing what was typed.
      if (!result.Success || double.IsNaN(result.Value) || double.IsInfinity(result.Value) || result.Value < 0.0)
        return false;
      radius = result.Value;
      return true;
    }

    private static string FormatRadius(double radius) => radius.ToString("0.###", CultureInfo.InvariantCulture);

    #endregion Input panel

    #region Samples

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Starts or joins the filtering of the image and blocks until it finished.
      var source = AwaitFilteredSource(solution.Token);
      // Null channels mean loading or filtering failed. The tree is cleared so that no stale
      // samples pass through.
      var channels = source.Channels;
      if (channels is null)
      {
        // The source may fail without recording an exception, hence the fallback text.
        string failure = source.Error?.Message ?? "Unknown failure.";
        intermediateResult.SetTree(null);
        intermediateResult.AddMessage(Message.Error("Image Failure", $"The image could not be processed: {failure}"));
        return intermediateResult;
      }

      int w = channels.Width;
      int h = channels.Height;
      var domainX = DomainX;
      var domainY = DomainY;
      // Checked again at solve time because stored values bypass the panel's validation.
      if (!domainX.IsValid || !domainY.IsValid || domainX.Length == 0.0 || domainY.Length == 0.0)
      {
        intermediateResult.SetTree(null);
        intermediateResult.AddMessage(Message.Error("Invalid Domain", "The sampling domains must have a non-zero length."));
        return intermediateResult;
      }

      var limitX = BoundaryX;
      var limitY = BoundaryY;
      // Taken from the source rather than the setting, so values and visualisation match the image
      // that was actually filtered.
      var output = source.Output;

      // All samples are stored outside of the tree to be used for visualisation.
      var samples = new ConcurrentBag<(PointF sample, Color result)>();
      int invalidType = 0;

      bool TrySample(IPear pear, out double r, out double g, out double b, out double a)
      {
        r = g = b = a = 0.0;
        Point2d point;
        if (pear.Type == typeof(Point2d))
          point = (Point2d)pear.Item;
        else if (pear.Type == typeof(Point3d))
          point = ((Point3d)pear.Item).To2d();
        else if (!ConversionServer.Convert(pear.Item, out point))
        {
          // Only records that some item failed, so one error message covers every bad item.
          // Interlocked keeps the flag correct if MapSample runs on several threads.
          Interlocked.Exchange(ref invalidType, 1);
          return false;
        }

        // Maps the point into the unit square of the domain. For example, with DomainX from 0 to
        // 10, x = 2.5 gives sx = 0.25. Values outside 0 to 1 lie beyond the image and are resolved
        // by the boundary behaviour.
        double sx = (point.X - domainX.T0) / domainX.Length;

        // The domain is in mathematical y, which points up, while images are sampled upside down.
        double sy = 1.0 - (point.Y - domainY.T0) / domainY.Length;

        // The unit coordinates are scaled to pixels here. A false result skips the sample, which
        // yields a null item in the tree, as Clip does beyond the edges.
        if (!channels.Sample(sx * w, sy * h, limitX, limitY, out r, out g, out b, out a))
          return false;

        // Only samples inside the image are kept for visualisation. Samples resolved by clamping,
        // wrapping or mirroring still produce values but are not drawn.
        if (sx >= 0.0 && sx <= 1.0 && sy >= 0.0 && sy <= 1.0)
          samples.Add((new PointF((float)sx, (float)sy), ImgChannels.Visualise(r, g, b, a, output)));
        return true;
      }

      IPear MapSample(IPear pear)
      {
        if (!TrySample(pear, out double r, out double g, out double b, out double a))
          return null;
        // Colours are built from linear channel values with single-precision opacity. Hue outputs
        // become angles in degrees, and every other output becomes a plain number.
        if (output == SampleOutput.LinearRGB)
          return Garden.Pear(Colour.FromRgbLinear(r, g, b, (float)a), pear.Meta);

        double value = ImgChannels.Measure(r, g, b, a, output);
        if (output == SampleOutput.HueHSL || output == SampleOutput.HueOkLch)
          return Garden.Pear(Angle.FromDegrees(value), pear.Meta);
        return Garden.Pear(value, pear.Meta);
      }

      var tree = intermediateResult.Tree();
      tree = tree.ConvertPears(MapSample, null, solution.Token);
      intermediateResult.SetTree(tree);
      if (invalidType != 0)
        intermediateResult.AddMessage(Message.Error("Invalid Type", $"Only 2-dimensional points or values which can be converted into two-dimensional points can be used for sampling."));

      // Only a warning: sampling proceeds with the limited radius.
      if (source.Filter == ImageFilter.Median && source.FilterRadius > 30.0)
        intermediateResult.AddMessage(Message.Warning("Radius Limited", "The median filter radius is limited to 30 pixels."));

      // The samples are read back by visualisation.
      intermediateResult.CustomData.Set("Samples", samples);
      return base.ProcessResult(solution, intermediateResult);
    }

    #endregion Samples
  }
}
