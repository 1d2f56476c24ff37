/*
 * Picks which marketing block of the deserialized splash JSON applies to this installation and
 * exposes the current card's fields. Callers set the install kind with SetKind, may set a base for
 * relative image paths with SetBase, and for evaluation installs load the days left with
 * SetRemainingDays. Each getter then resolves through GetMarcomByLicense, which falls back from
 * the specific block to the evaluation block, then marcom.default, then the built-in Default.
 * GetShowNewsTips decides once and caches its answer.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text.Json.Serialization;

namespace RhinoGreet.Models
{
  class SplashSettings
  {
    public static SplashSettings Default { get; } = new SplashSettings();

    /// <summary>
    /// m_remaining starts at this value. Until SetRemainingDays runs, an evaluation install gets
    /// the plain evaluation block, because 90 is above the half-way threshold of 45.
    /// </summary>
    protected const int EVAL_DAYS = 90;
    protected static Uri BASE_URI = new Uri(string.Format(
      "https://content.example/api/app/{0}/splash/", Rhino.RhinoApp.Version.Major));

    protected Uri m_base = BASE_URI;

    protected Rhino.ApplicationSettings.Installation m_kind;
    protected int m_remaining = EVAL_DAYS;
    /// <summary>
    /// Caches the news-tips decision so the random draw happens at most once per instance.
    /// </summary>
    protected bool? m_showNewsTips = null;

    // JSON properties
    [JsonPropertyName("marcom.default")]
    public MarcomByLicense? MarcomDefault { get; set; } = null;

    [JsonPropertyName("marcom.commercial")]
    public MarcomByLicense? MarcomCommercial { get; set; } = null;

    [JsonPropertyName("marcom.educational")]
    public MarcomByLicense? MarcomEducational { get; set; } = null;

    [JsonPropertyName("marcom.evaluation")]
    public MarcomByLicense? MarcomEvaluation { get; set; } = null;

    [JsonPropertyName("marcom.evaluation.half")]
    public MarcomByLicense? MarcomEvaluationHalf { get; set; } = null;

    [JsonPropertyName("marcom.evaluation.2week")]
    public MarcomByLicense? MarcomEvaluation2Week { get; set; } = null;

    [JsonPropertyName("marcom.evaluation.1week")]
    public MarcomByLicense? MarcomEvaluation1Week { get; set; } = null;

    [JsonPropertyName("marcom.evaluation.2day")]
    public MarcomByLicense? MarcomEvaluation2Day { get; set; } = null;

    [JsonPropertyName("marcom.evaluation.1day")]
    public MarcomByLicense? MarcomEvaluation1Day { get; set; } = null;

    [JsonPropertyName("marcom.beta")]
    public MarcomByLicense? MarcomBeta { get; set; } = null;

    public void SetKind(Rhino.ApplicationSettings.Installation kind)
    {
      m_kind = GetInstallKind(kind);
    }

    public void SetBase(string basePath)
    {
      if (!string.IsNullOrEmpty(basePath))
      {
        // A trailing separator makes relative images resolve inside that folder instead of
        // replacing its last segment. A path that does not parse as absolute leaves the previous
        // base in place.
        var suffix = Path.DirectorySeparatorChar.ToString();
        if (!basePath.EndsWith(suffix))
          basePath = $"{basePath}{suffix}";

        if (Uri.TryCreate(basePath, UriKind.Absolute, out var uri))
          m_base = uri;
      }
    }

    public async Task SetRemainingDays()
    {
      if (Rhino.ApplicationSettings.Installation.Evaluation == m_kind)
        m_remaining = await Task.Run(() => Rhino.RhinoApp.DaysUntilExpiration);
    }

    public bool GetShowNewsTips()
    {
      if (m_showNewsTips.HasValue)
        return m_showNewsTips.Value;

      var splash = GetMarcomByLicense();
      // With cards present, the draw runs from -1 to Count-1, so news tips win with probability
      // 1/(Count+1); for example, 3 cards give 1 in 4. If the block turns news tips off, a card
      // always shows, and with no cards news tips always show.
      if (splash.Cards.Count > 0)
      {
        if (splash.ShowNewsTips)
        {
          var choice = new Random().Next(-1, splash.Cards.Count);
          m_showNewsTips = -1 == choice;
        }
        else m_showNewsTips = false;
      }
      else m_showNewsTips = true;

      return m_showNewsTips.Value;
    }

    public bool GetShowGettingStarted()
    {
      return GetMarcomByLicense().ShowGettingStarted;
    }

    /// <summary>
    /// All card getters read the same current card of the resolved block, so image, hover image,
    /// link and label stay consistent with each other.
    /// </summary>
    public bool GetShowLearnMore()
    {
      var cards = GetMarcomByLicense().Cards;
      return cards.GetCurrent().ShowLearnMore;
    }

    public string GetShowLearnMoreLabel()
    {
      var cards = GetMarcomByLicense().Cards;
      return cards.GetCurrent().ShowLearnMoreLabel;
    }

    public string GetMarcomClickUrl()
    {
      var cards = GetMarcomByLicense().Cards;
      return cards.GetCurrent().ClickUri;
    }

    public Uri? GetMarcomImageUri()
    {
      var cards = GetMarcomByLicense().Cards;
      return GetImageUri(m_base, cards.GetCurrent().ImageUri);
    }

    public Uri? GetMarcomHoverImageUri()
    {
      var cards = GetMarcomByLicense().Cards;
      return GetImageUri(m_base, cards.GetCurrent().ImageHoverUri);
    }

    public int GetMarcomHoverBorder()
    {
      var cards = GetMarcomByLicense().Cards;
      return cards.GetCurrent().HoverBorder;
    }

    protected MarcomByLicense GetMarcomByLicense()
    {
      // Each case falls back first to its own block, then to marcom.default, then to the built-in
      // Default, which has news tips and getting started on and no cards.
      var default_license = MarcomDefault ?? MarcomByLicense.Default;
      switch (m_kind)
      {
        case Rhino.ApplicationSettings.Installation.Commercial:
          return MarcomCommercial ?? default_license;

        case Rhino.ApplicationSettings.Installation.Educational:
          return MarcomEducational ?? default_license;

        case Rhino.ApplicationSettings.Installation.Evaluation:
          {
            var eval_license = MarcomEvaluation ?? default_license;
            // Thresholds are checked from the narrowest window outward, so the first match wins.
            // Days 1 and 2 have exact blocks, 3–7 use the one-week block, 8–14 the two-week block,
            // 15–45 the half-way block, and anything above uses plain evaluation; 0 or fewer days
            // also land in the one-week block.
            if (1 == m_remaining)
              return MarcomEvaluation1Day ?? eval_license;

            if (2 == m_remaining)
              return MarcomEvaluation2Day ?? eval_license;

            if (7 >= m_remaining)
              return MarcomEvaluation1Week ?? eval_license;

            if (14 >= m_remaining)
              return MarcomEvaluation2Week ?? eval_license;

            if (EVAL_DAYS / 2 >= m_remaining)
              return MarcomEvaluationHalf ?? eval_license;

            return eval_license;
          }

        case Rhino.ApplicationSettings.Installation.Beta:
          return MarcomBeta ?? default_license;

        default: return default_license;
      }
    }

    protected static Uri? GetImageUri(Uri baseUri, string imageUri)
    {
      // Blank paths mean no image. Absolute URIs are used as given, and anything else is resolved
      // against the base.
      if (string.IsNullOrWhiteSpace(imageUri))
        return null;

      if (Uri.TryCreate(imageUri, UriKind.RelativeOrAbsolute, out var uri))
      {
        if (uri.IsAbsoluteUri)
          return uri;
      }

      return new Uri(baseUri, imageUri);
    }

    protected static Rhino.ApplicationSettings.Installation GetInstallKind(
    Rhino.ApplicationSettings.Installation kind)
    {
      // Collapses installation variants into the kinds GetMarcomByLicense switches on. Lab, resale
      // and corporate variants map to their family, a commercial install running as evaluation
      // counts as evaluation, and any unlisted kind becomes Undefined, which uses the default
      // block.
      switch (kind)
      {
        case Rhino.ApplicationSettings.Installation.Commercial:
          if (Rhino.RhinoApp.IsEvaluation)
            return Rhino.ApplicationSettings.Installation.Evaluation;
          else
            return Rhino.ApplicationSettings.Installation.Commercial;

        case Rhino.ApplicationSettings.Installation.NotForResale:
        case Rhino.ApplicationSettings.Installation.NotForResaleLab:
        case Rhino.ApplicationSettings.Installation.Corporate:
          return Rhino.ApplicationSettings.Installation.Commercial;

        case Rhino.ApplicationSettings.Installation.Educational:
        case Rhino.ApplicationSettings.Installation.EducationalLab:
          return Rhino.ApplicationSettings.Installation.Educational;

        case Rhino.ApplicationSettings.Installation.Evaluation:
        case Rhino.ApplicationSettings.Installation.EvaluationTimed:
          return Rhino.ApplicationSettings.Installation.Evaluation;

        case Rhino.ApplicationSettings.Installation.Beta:
        case Rhino.ApplicationSettings.Installation.BetaLab:
          return Rhino.ApplicationSettings.Installation.Beta;
      }
      return Rhino.ApplicationSettings.Installation.Undefined;
    }
  }
}
