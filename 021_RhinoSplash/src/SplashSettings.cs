/*
 * Loads Rhino splash-screen marketing settings and answers which news, getting-started and card
 * content to show. GetSplashSettingsAsync waits for the installation kind, then deserializes
 * settings JSON from a local settings file when one exists, or else downloads it. Any failure
 * falls back to Default. The nested Flex types and converters let a JSON field hold either a
 * single value or a list or dictionary. Every getter goes through GetMarcomByLicense, which picks
 * a block by normalized installation kind and, for evaluations, by remaining days.
 * SetRemainingDays must be awaited first for the day-based tiers to apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.UI;

namespace RhinoSplash
{
  internal class SplashSettings
  {
    /// <summary>
    /// This is the starting value of m_remaining, so an evaluation whose days were never queried is
    /// treated as having 90 days left.
    /// </summary>
    protected const int EVAL_DAYS = 90;

    protected Uri m_base;
    protected Installation m_kind;
    /// <summary>
    /// This caches the first GetShowNewsTips answer, so its random choice is made only once per
    /// settings instance.
    /// </summary>
    protected bool? m_showNewsTips;

    public static async Task<SplashSettings> GetSplashSettingsAsync()
    {
      try
      {
        // If the splash card is hidden, or the kind is still Undefined after polling, Default is
        // returned without reading any file or network.
        if (!RhinoSplashSkin.GetSplashCardVisibility())
          return Default;

        var kind = await QueryInstallKindAsync();
        if (kind == Installation.Undefined)
          return Default;

        string file;
        if (RhinoSplashSkin.TryGetSettingsFile(out file))
        {
          var settings = JsonConvert.DeserializeObject<SplashSettings>(File.ReadAllText(file));
          // Relative image paths in a local file resolve against that file's folder. Downloaded
          // settings keep the web base set by the constructor.
          settings.SetBase(Path.GetDirectoryName(file));
          settings.SetKind(kind);
          return settings;
        }

        var baseUri = new Uri(string.Format("https://www.splash-vendor.example/api/rhino/{0}/splash/settings.json", RhinoApp.Version.Major));

        using (var client = new ExtendedWebClient())
        {
          var culture = new CultureInfo(AppearanceSettings.LanguageIdentifier);
          // The request asks for the settings in the language of Rhino's UI culture.
          client.Headers["Accept-Language"] = culture.Name;

          var settings3 = JsonConvert.DeserializeObject<SplashSettings>(await client.DownloadStringTaskAsync(baseUri));
          settings3.SetKind(kind);
          return settings3;
        }
      }
      catch
      {
        // The catch takes every exception, including bad JSON, a missing file and network errors,
        // so callers always get a usable object. SetRemainingDays is not called on any path here.
        return Default;
      }
    }

    public static async Task<Installation> QueryInstallKindAsync()
    {
      Installation kind = Installation.Undefined;
      // The token source cancels after 30000 ms. Together with the 100 ms delay, this polls about
      // 300 times before giving up and returning Undefined.
      using (var ts = new CancellationTokenSource(30000))
      {
        kind = await Task.Run(async () =>
        {
          var kind2 = Rhino.RhinoApp.InstallationType;
          while (kind2 == Installation.Undefined)
          {
            await Task.Delay(100);
            if (ts.Token.IsCancellationRequested)
              break;
            kind2 = Rhino.RhinoApp.InstallationType;
          }
          return kind2;
        });
      }
      return kind;
    }

    /// <summary>
    /// Default has every marcom block null, so its getters resolve to MarcomByLicense.Default. Its
    /// kind is never set here.
    /// </summary>
    public static SplashSettings Default { get; } = new SplashSettings();

    public class FlexListValue<T>
    {
      protected readonly T[] m_items;
      public int Count { get { return m_items.Length; } }

      public FlexListValue()
      {
        m_items = new T[0];
      }
      public FlexListValue(T single)
      {
        m_items = new T[] { single };
      }
      public FlexListValue(List<T> items)
      {
        // OfType drops null elements, so a JSON array containing null yields fewer items.
        m_items = items.OfType<T>().ToArray();
      }
    }
    public class FlexObjectValue<T>
    {
      protected readonly bool m_isSingle;
      protected readonly bool m_isDict;
      protected readonly T m_single;
      protected readonly Dictionary<string, T> m_dict;

      public FlexObjectValue(T single)
      {
        m_isSingle = true;
        m_single = single;
      }
      public FlexObjectValue(Dictionary<string, T> dict)
      {
        m_isDict = true;
        m_dict = dict;
      }

      /// <summary>
      /// A single value ignores both keys. A dictionary tries key, then fallbackKey, then
      /// defaultValue. An instance built with a null dictionary is marked as a dictionary, so
      /// TryGetValue would be called on null.
      /// </summary>
      public T GetValue(string key, string fallbackKey, T defaultValue)
      {
        if (m_isSingle)
          return m_single;

        if (m_isDict)
        {
          T result;
          if (m_dict.TryGetValue(key, out result))
            return result;

          T fallbackResult;
          if (m_dict.TryGetValue(fallbackKey, out fallbackResult))
            return fallbackResult;

          return defaultValue;
        }

        return defaultValue;
      }
    }

    public abstract class FlexListValueConverter<T> : JsonConverter
    {
      protected readonly JTokenType m_tokenType;
      protected abstract object CreateEmpty();
      protected abstract object CreateSingle(T single);
      protected abstract object CreateList(List<T> items);

      protected FlexListValueConverter(JTokenType tokenType)
      {
        m_tokenType = tokenType;
      }

      public override bool CanConvert(Type objectType)
      {
        return objectType == typeof(object) || objectType == typeof(T) || objectType == typeof(List<T>);
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        try
        {
          var token = JToken.Load(reader);
          // A token of the configured type, such as one JSON object for cards, becomes a one-item
          // list. An array becomes a list.
          if (token.Type == m_tokenType)
            return CreateSingle(token.ToObject<T>());
          if (token.Type == JTokenType.Array)
            return CreateList(token.ToObject<List<T>>());
        }
        catch
        {
        }
        // Any other token type, or a conversion error swallowed above, yields the empty list
        // instead of failing the whole settings load.
        return CreateEmpty();
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        if (value is T)
          writer.WriteValue((T)value);
        else
        {
          var list = value as List<T>;
          if (list != null)
            serializer.Serialize(writer, list);
          else
            writer.WriteNull();
        }
      }
    }
    public abstract class FlexObjectValueConverter<T> : JsonConverter
    {
      protected readonly JTokenType m_tokenType;

      protected FlexObjectValueConverter(JTokenType tokenType)
      {
        m_tokenType = tokenType;
      }

      public override bool CanConvert(Type objectType)
      {
        return objectType == typeof(object) || objectType == typeof(T) || objectType == typeof(Dictionary<string, T>);
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        var token = JToken.Load(reader);
        if (token.Type == m_tokenType)
          return CreateSingle(token.ToObject<T>());
        if (token.Type == JTokenType.Object)
          return CreateDict(token.ToObject<Dictionary<string, T>>());

        // Unlike the list converter, this one throws on an unexpected token. Inside
        // GetSplashSettingsAsync, that throw ends in Default.
        throw new JsonSerializationException(string.Format("Unexpected token type: {0}", token.Type));
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        if (value is T)
          writer.WriteValue((T)value);
        else
        {
          var dict = value as Dictionary<string, T>;
          if (dict != null)
            serializer.Serialize(writer, dict);
          else
            writer.WriteNull();
        }
      }

      protected virtual object CreateSingle(T single)
      {
        return new FlexObjectValue<T>(single);
      }
      protected virtual object CreateDict(Dictionary<string, T> dict)
      {
        return new FlexObjectValue<T>(dict);
      }
    }

    public class MarcomCard
    {
      /// <summary>
      /// This is the card returned when no card is available. Unlike a fresh MarcomCard, its Learn
      /// More label is localized rather than empty.
      /// </summary>
      public static MarcomCard Empty { get; } = new MarcomCard() { ClickUri = string.Empty, ImageUri = string.Empty, ImageHoverUri = string.Empty, HoverBorder = 0, ShowLearnMore = false, ShowLearnMoreLabel = Localization.LocalizeString("Learn More...", 40) };

      [JsonProperty("uri")]
      public string ClickUri { get; set; } = string.Empty;
      [JsonProperty("image")]
      public string ImageUri { get; set; } = string.Empty;
      [JsonProperty("image.hover")]
      public string ImageHoverUri { get; set; } = string.Empty;
      [JsonProperty("border.hover")]
      public int HoverBorder { get; set; } = 0;
      [JsonProperty("showLearnMore")]
      public bool ShowLearnMore { get; set; } = false;
      [JsonProperty("showLearnMoreLabel")]
      public string ShowLearnMoreLabel { get; set; } = string.Empty;
    }
    public class MarcomCardList : FlexListValue<MarcomCard>
    {
      public static MarcomCardList Empty { get; } = new MarcomCardList();
      /// <summary>
      /// The current card is picked once, at construction. The single-item and empty lists leave it
      /// at 0.
      /// </summary>
      protected readonly int m_current;

      protected MarcomCardList() { }
      public MarcomCardList(MarcomCard single) : base(single) { }
      public MarcomCardList(List<MarcomCard> items) : base(items)
      {
        var random = new Random();
        // With an empty array, Next(0) returns 0, which GetCurrent treats as out of range. With 3
        // cards, the index is 0, 1 or 2.
        m_current = random.Next(m_items.Length);
      }
      
      public MarcomCard GetCurrent()
      {
        // An out-of-range index, as in an empty list, returns MarcomCard.Empty, so callers never
        // get null.
        if (m_current >= 0 && m_current < m_items.Length)
          return m_items[m_current];
        else
          return MarcomCard.Empty;
      }
    }
    public class MarcomCardListConverter : FlexListValueConverter<MarcomCard>
    {
      /// <summary>
      /// JTokenType.Object makes a lone card object count as the single form.
      /// </summary>
      public MarcomCardListConverter() : base(JTokenType.Object) { }
      protected override object CreateEmpty()
      {
        return MarcomCardList.Empty;
      }
      protected override object CreateSingle(MarcomCard single)
      {
        return new MarcomCardList(single);
      }
      protected override object CreateList(List<MarcomCard> items)
      {
        return new MarcomCardList(items);
      }
    }

    public class MarcomByLicense
    {
      /// <summary>
      /// This block is used whenever neither the specific block nor marcom.default is present in
      /// the JSON.
      /// </summary>
      public static MarcomByLicense Default { get; } = new MarcomByLicense() { ShowNewsTips = true, ShowGettingStarted = true, Cards = MarcomCardList.Empty };

      [JsonProperty("showNewsTips")]
      public bool ShowNewsTips { get; set; } = true;

      [JsonProperty("showGettingStarted")]
      public bool ShowGettingStarted { get; set; } = true;

      [JsonProperty("cards")]
      [JsonConverter(typeof(MarcomCardListConverter))]
      public MarcomCardList Cards { get; set; } = MarcomCardList.Empty;
    }

    [JsonProperty("marcom.default")]
    public MarcomByLicense MarcomDefault { get; set; }

    [JsonProperty("marcom.commercial")]
    public MarcomByLicense MarcomCommercial { get; set; }

    [JsonProperty("marcom.educational")]
    public MarcomByLicense MarcomEducational { get; set; }

    [JsonProperty("marcom.evaluation")]
    public MarcomByLicense MarcomEvaluation { get; set; }

    [JsonProperty("marcom.evaluation.half")]
    public MarcomByLicense MarcomEvaluationHalf { get; set; }

    [JsonProperty("marcom.evaluation.2week")]
    public MarcomByLicense MarcomEvaluation2Week { get; set; }

    [JsonProperty("marcom.evaluation.1week")]
    public MarcomByLicense MarcomEvaluation1Week { get; set; }

    [JsonProperty("marcom.evaluation.2day")]
    public MarcomByLicense MarcomEvaluation2Day { get; set; }

    [JsonProperty("marcom.evaluation.1day")]
    public MarcomByLicense MarcomEvaluation1Day { get; set; }

    [JsonProperty("marcom.beta")]
    public MarcomByLicense MarcomBeta { get; set; }

    /// <summary>
    /// This stays at 90 until SetRemainingDays runs for an evaluation install.
    /// </summary>
    protected int m_remaining = EVAL_DAYS;

    public SplashSettings()
    {
      m_base = new Uri(string.Format("https://www.splash-vendor.example/api/rhino/{0}/splash/", RhinoApp.Version.Major));
    }

    public void SetKind(Installation kind)
    {
      // The raw installation type is normalized, so lab and other variants map onto the five kinds
      // that GetMarcomByLicense switches on.
      m_kind = GetInstallKind(kind);
    }
    public void SetBase(string basePath)
    {
      if (!string.IsNullOrEmpty(basePath))
      {
        // A base URI without a trailing separator would drop its last folder when relative paths
        // are combined. With the separator, C:\cards becomes C:\cards\ and a.png resolves to
        // C:\cards\a.png.
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
          basePath += Path.DirectorySeparatorChar.ToString();

        Uri baseUri;
        // A path that is not a valid absolute URI leaves the previous base in place.
        if (Uri.TryCreate(basePath, UriKind.Absolute, out baseUri))
          m_base = baseUri;
      }
    }
    public async Task SetRemainingDays()
    {
      // Only evaluation installs query the expiration. The query runs on a worker thread and is
      // awaited.
      if (Installation.Evaluation == m_kind)
      {
        int remaining = await Task.Run(() => RhinoApp.DaysUntilExpiration);
        m_remaining = remaining;
      }
    }

    public bool GetShowNewsTips()
    {
      if (m_showNewsTips != null)
        return m_showNewsTips.Value;

      var card = this.GetMarcomByLicense();
      if (card.Cards.Count > 0)
      {
        if (card.ShowNewsTips)
        {
          // -1 because if a specific is random, we show news Tips. We only don't show newsTips when the MarcomSettings are in place for an active Card.
          var specificOrRandom = new Random().Next(-1, card.Cards.Count);
          m_showNewsTips = (-1 == specificOrRandom);
        }
        else
        {
          m_showNewsTips = false;
        }
      }
      else
      {
        // With no cards to show, news tips are always shown.
        m_showNewsTips = true;
      }

      return m_showNewsTips.Value;
    }
    public bool GetShowGettingStarted()
    {
      return this.GetMarcomByLicense().ShowGettingStarted;
    }

    public bool GetShowLearnMore()
    {
      // These card getters use the same randomly chosen current card, so image, hover image, link
      // and label stay consistent with each other.
      return this.GetMarcomByLicense().Cards.GetCurrent().ShowLearnMore;
    }
    public string GetShowLearnMoreLabel()
    {
      return this.GetMarcomByLicense().Cards.GetCurrent().ShowLearnMoreLabel;
    }
    public string GetMarcomClickUrl()
    {
      return this.GetMarcomByLicense().Cards.GetCurrent().ClickUri;
    }
    public Uri GetMarcomImageUri()
    {
      return GetAbsoluteUri(m_base, this.GetMarcomByLicense().Cards.GetCurrent().ImageUri);
    }
    public Uri GetMarcomHoverImageUri()
    {
      return GetAbsoluteUri(m_base, this.GetMarcomByLicense().Cards.GetCurrent().ImageHoverUri);
    }
    public int GetMarcomHoverBorder()
    {
      return this.GetMarcomByLicense().Cards.GetCurrent().HoverBorder;
    }

    protected MarcomByLicense GetMarcomByLicense()
    {
      // Each kind falls back to marcom.default, and that in turn falls back to the built-in
      // Default.
      var marcomDefault = MarcomDefault ?? MarcomByLicense.Default;
      switch (m_kind)
      {
        case Installation.Commercial:
          return MarcomCommercial ?? marcomDefault;

        case Installation.Educational:
          return MarcomEducational ?? marcomDefault;

        case Installation.Evaluation:
          var marcomEval = MarcomEvaluation ?? marcomDefault;
          // The tiers are checked from fewest days up. For example, 10 days left gives the
          // two-week block, 30 gives the half block and 60 gives the plain evaluation block. Zero
          // or negative days satisfy 7 >= m_remaining, so they get the one-week block.
          if (1 == m_remaining)
            return MarcomEvaluation1Day ?? marcomEval;
          else if (2 == m_remaining)
            return MarcomEvaluation2Day ?? marcomEval;
          else if (7 >= m_remaining)
            return MarcomEvaluation1Week ?? marcomEval;
          else if (14 >= m_remaining)
            return MarcomEvaluation2Week ?? marcomEval;
          else if (45 >= m_remaining)
            return MarcomEvaluationHalf ?? marcomEval;
          return marcomEval;

        case Installation.Beta:
          return MarcomBeta ?? marcomDefault;

        default:
          return marcomDefault;
      }
    }

    protected static Uri GetAbsoluteUri(Uri baseUri, string targetUri)
    {
      Uri uri;
      // Absolute targets, such as full web addresses or file paths, are used as they are. Relative
      // ones are combined with the base.
      if (Uri.TryCreate(targetUri, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri)
        return uri;

      // A null target becomes an empty string, which resolves to the base itself.
      return new Uri(baseUri, targetUri ?? string.Empty);
    }
    protected static Installation GetInstallKind(Installation kind)
    {
      switch (kind)
      {
        case Installation.Commercial:
          // A commercial install that the app still reports as an evaluation is treated as an
          // evaluation.
          return RhinoApp.IsEvaluation ? Installation.Evaluation : Installation.Commercial;

        case Installation.NotForResale:
        case Installation.NotForResaleLab:
        case Installation.Corporate:
          return Installation.Commercial;

        case Installation.Educational:
        case Installation.EducationalLab:
          return Installation.Educational;

        case Installation.Evaluation:
        case Installation.EvaluationTimed:
          return Installation.Evaluation;

        case Installation.Beta:
        case Installation.BetaLab:
          return Installation.Beta;
      }

      // Any kind not listed becomes Undefined. GetMarcomByLicense then uses the default block for
      // it.
      return Installation.Undefined;
    }
  }
}
