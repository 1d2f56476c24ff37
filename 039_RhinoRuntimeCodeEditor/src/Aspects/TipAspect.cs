using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Provides tip text information.
  /// </summary>
  public class TipAspect : Aspect, ITipAspect
  {
    #region Properties

    /// <inheritdoc />
    public bool HasTip
    {
      get => m_hasTip;
      protected set
      {
        if (m_hasTip == value)
          return;

        m_hasTip = value;
        OnPropertyChanged(nameof(HasTip));
      }
    }

    /// <inheritdoc />
    public bool HasMore
    {
      get => m_hasMore;
      protected set
      {
        if (m_hasMore == value)
          return;

        m_hasMore = value;
        OnPropertyChanged(nameof(HasMore));
      }
    }

    /// <inheritdoc />
    public bool HasLink
    {
      get => m_hasLink;
      protected set
      {
        if (m_hasLink == value)
          return;

        m_hasLink = value;
        OnPropertyChanged(nameof(HasLink));
      }
    }

    /// <inheritdoc />
    public MessageKind TipKind
    {
      get => m_tipKind;
      protected set
      {
        if (m_tipKind == value)
          return;

        m_tipKind = value;
        OnPropertyChanged(nameof(TipKind));
      }
    }

    /// <inheritdoc />
    public string TipHeader
    {
      get => m_tipHeader;
      protected set
      {
        // Null is stored as an empty string, so the text properties never return null.
        var text = value ?? string.Empty;
        if (m_tipHeader == text)
          return;

        m_tipHeader = text;
        OnPropertyChanged(nameof(TipHeader));
      }
    }

    /// <inheritdoc />
    public string TipText
    {
      get => m_tip;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_tip == text)
          return;

        m_tip = text;
        OnPropertyChanged(nameof(TipText));
      }
    }

    /// <inheritdoc />
    public string TipMoreText
    {
      get => m_more;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_more == text)
          return;

        m_more = text;
        OnPropertyChanged(nameof(TipMoreText));
        // HasMore follows the text; a whitespace-only value counts as having no more text.
        HasMore = !string.IsNullOrWhiteSpace(m_more);
      }
    }

    /// <inheritdoc />
    public string TipLinkText
    {
      get => m_link;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_link == text)
          return;

        m_link = text;
        OnPropertyChanged(nameof(TipLinkText));
      }
    }

    /// <inheritdoc />
    public Uri TipLinkUri
    {
      get => m_linkUri;
      protected set
      {
        if (m_linkUri == value)
          return;

        m_linkUri = value;
        OnPropertyChanged(nameof(TipLinkUri));
      }
    }

    #endregion

    #region Data
    /// <summary>
    /// A new tip shows by default, and Empty is built through the protected parameterless
    /// constructor.
    /// </summary>
    protected bool m_hasTip = true;

    protected MessageKind m_tipKind = MessageKind.Information;

    protected string m_tipHeader = string.Empty;

    protected string m_tip = string.Empty;

    protected string m_more = string.Empty;

    protected bool m_hasMore;

    protected string m_link = string.Empty;

    protected bool m_hasLink;

    protected Uri m_linkUri;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="TipAspect"/> class.
    /// </summary>
    protected TipAspect() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="TipAspect"/> class.
    /// </summary>
    /// <param name="kind">
    /// The kind of tip message.
    /// </param>
    /// <param name="header">
    /// The tip heading text.
    /// </param>
    /// <param name="tip">
    /// The tip message text text.
    /// </param>
    public TipAspect(MessageKind kind, string header, string tip)
    {
      TipKind = kind;
      TipHeader = header;
      TipText = tip;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TipAspect"/> class.
    /// </summary>
    /// <param name="kind">
    /// The kind of tip message.
    /// </param>
    /// <param name="header">
    /// The tip heading text.
    /// </param>
    /// <param name="tip">
    /// The tip message text text.
    /// </param>
    /// <param name="linkText">
    /// The link label text.
    /// </param>
    /// <param name="linkUri">
    /// The link <see cref="Uri"/> to open on request.
    /// </param>
    public TipAspect(MessageKind kind, string header, string tip,
      string linkText, Uri linkUri)
      : this(kind, header, tip)
    {
      // HasLink is set only by this constructor; it is not derived from the link text or uri.
      HasLink = true;
      TipLinkText = linkText;
      TipLinkUri = linkUri;
    }

    #endregion

    #region Static Properties

    /// <summary>
    /// Gets a hidden <see cref="TipAspect"/>.
    /// </summary>
    public static TipAspect Empty { get; } = new TipAspect { HasTip = false };

    #endregion
  }
}
