/*
 * Models the marketing section of the splash JSON. Each license block carries news-tips and
 * getting-started flags plus a cards value, which the converter's three factory overrides turn
 * into a MarcomCardList from an empty, single-object or list form. The list picks one card at
 * random to show, and an out-of-range pick falls back to MarcomCard.Empty.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using Rhino.UI;

namespace RhinoGreet.Models
{
  class MarcomCard
  {
    /// <summary>
    /// Fallback card when no card is selected: it has no image or link, hides learn-more, and
    /// carries a localized label.
    /// </summary>
    public static MarcomCard Empty { get; } = new MarcomCard
    {
      ClickUri = string.Empty,
      ImageUri = string.Empty,
      ImageHoverUri = string.Empty,
      HoverBorder = 0,
      ShowLearnMore = false,
      ShowLearnMoreLabel = Localization.LocalizeString("Learn More...", 5),
    };

    // JSON properties
    [JsonPropertyName("uri")]
    public string ClickUri { get; set; } = string.Empty;

    [JsonPropertyName("image")]
    public string ImageUri { get; set; } = string.Empty;

    [JsonPropertyName("image.hover")]
    public string ImageHoverUri { get; set; } = string.Empty;

    [JsonPropertyName("border.hover")]
    public int HoverBorder { get; set; }

    [JsonPropertyName("showLearnMore")]
    public bool ShowLearnMore { get; set; }

    [JsonPropertyName("showLearnMoreLabel")]
    public string ShowLearnMoreLabel { get; set; } = string.Empty;
  }

  class MarcomCardList
  {
    /// <summary>
    /// Shared zero-card list. Its m_current stays 0, which GetCurrent treats as out of range and so
    /// returns the empty card.
    /// </summary>
    public static MarcomCardList Empty { get; } = new MarcomCardList();

    protected readonly int m_current;
    protected readonly MarcomCard[] m_cards;

    public int Count => m_cards.Length;

    protected MarcomCardList()
    {
      m_cards = Array.Empty<MarcomCard>();
    }

    /// <summary>
    /// A single card leaves m_current at its default of 0, so that card is always the one shown.
    /// </summary>
    public MarcomCardList(MarcomCard single)
    {
      m_cards = new MarcomCard[] { single };
    }

    public MarcomCardList(List<MarcomCard> items)
    {
      // OfType drops null entries. Random.Next(n) picks a value from 0 to n-1; with no cards it
      // returns 0, which GetCurrent rejects.
      m_cards = items.OfType<MarcomCard>().ToArray();
      m_current = new Random().Next(m_cards.Length);
    }

    public MarcomCard GetCurrent()
    {
      if (m_current >= 0 && m_current < m_cards.Length)
        return m_cards[m_current];
      return MarcomCard.Empty;
    }
  }

  class MarcomCardListConverter : FlexListConverter<MarcomCard, MarcomCardList>
  {
    public MarcomCardListConverter() : base(JsonValueKind.Object)
    {
    }

    protected override MarcomCardList CreateEmpty()
    {
      return MarcomCardList.Empty;
    }

    protected override MarcomCardList CreateSingle(MarcomCard single)
    {
      return new MarcomCardList(single);
    }

    protected override MarcomCardList CreateList(List<MarcomCard> items)
    {
      return new MarcomCardList(items);
    }
  }

  class MarcomByLicense
  {
    public static MarcomByLicense Default { get; } = new MarcomByLicense
    {
      ShowNewsTips = true,
      ShowGettingStarted = true,
      Cards = MarcomCardList.Empty,
    };

    // JSON properties
    [JsonPropertyName("showNewsTips")]
    public bool ShowNewsTips { get; set; } = true;

    [JsonPropertyName("showGettingStarted")]
    public bool ShowGettingStarted { get; set; } = true;

    /// <summary>
    /// When the JSON has no cards entry, this stays the shared empty list, so every card getter
    /// returns MarcomCard.Empty's values.
    /// </summary>
    [JsonPropertyName("cards")]
    [JsonConverter(typeof(MarcomCardListConverter))]
    public MarcomCardList Cards { get; set; } = MarcomCardList.Empty;
  }
}
