using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Grasshopper.Extensions;
using Grasshopper.UI;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents a high-level message, either remark, warning or error. Optionally, 
  /// a message can offer a number of actions that will be presented to the user in 
  /// the form of buttons.
  /// </summary>
  public sealed class Message : IComparable<Message>, IEquatable<Message>
  {
    /// <summary>
    /// Indicates the valence of this message. Merging two messages sums their valences.
    /// </summary>
    public int Valence { get; set; }

    /// <summary>
    /// Actions to be associted with this message.
    /// </summary>
    private readonly MessageAction[] _actions;

    /// <summary>
    /// Represents a remark-level message.
    /// </summary>
    public static Message Remark(string text, string info, params MessageAction[] actions) =>
        new Message(text, info, MessageLevel.Remark, actions);

    /// <summary>
    /// Represents a warning-level message.
    /// </summary>
    public static Message Warning(string text, string info, params MessageAction[] actions) =>
        new Message(text, info, MessageLevel.Warning, actions);

    /// <summary>
    /// Represents an error-level message.
    /// </summary>
    public static Message Error(string text, string info) =>
        new Message(text, info, MessageLevel.Error, null);

    /// <summary>
    /// Represents an error-level message.
    /// </summary>
    public static Message Error(string text, string info, params MessageAction[] actions) =>
        new Message(text, info, MessageLevel.Error, actions);

    /// <summary>
    /// Represents an error-level message.
    /// </summary>
    /// <param name="delegates">Delegates to wrap into message actions.</param>
    public static Message Error(string text, string info, params MessageDelegate[] delegates) =>
        Error(text, info, delegates.Convert((d) => new MessageAction(d)));

    /// <summary>
    /// Creates a new message.
    /// </summary>
    /// <param name="text">Main term of the message, an error text</param>
    /// <param name="actions">Associated actions that hopefully resolves the problem.</param>
    private Message(string text, string info, MessageLevel level, MessageAction[] actions)
    {
      // Info and level are normalised here, so Info is never null or whitespace-only and the level
      // is never None.
      if (string.IsNullOrWhiteSpace(text))
        throw new ArgumentException("'text' argument must contain actual text.");
      if (string.IsNullOrWhiteSpace(info))
        info = string.Empty;
      if (level == MessageLevel.None)
        level = MessageLevel.Remark;

      this.Valence = 1;
      this.Text = text;
      this.Info = info;
      this.Level = level;
      if (actions.IsNullOrEmpty())
      {
        // An empty actions array is stored as null, and Actions then yields nothing.
        _actions = null;
      }
      else
      {
        _actions = actions;
      }
    }

    /// <summary>
    /// The user visible clear text of this message.
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// The user visible meaningful information about this message.
    /// </summary>
    public string Info { get; }

    /// <summary>
    /// Gets the urgency level of this message.
    /// </summary>
    public MessageLevel Level { get; }

    /// <summary>
    /// Iterates over this message's actions.
    /// </summary>
    public IEnumerable<MessageAction> Actions
    {
      get
      {
        if (_actions is not null)
        {
          for (int i = 0; i < _actions.Length; i++)
            yield return _actions[i];
        }
      }
    }

    /// <summary>
    /// Create a new message that is a valence-weighted merge of this message and another.
    /// </summary>
    internal Message Merge(Message other)
    {
      // Text comes only from this message. Info is joined with a newline unless the two are equal
      // ignoring case, and the more severe level wins.
      var info = this.Info;
      if (!string.IsNullOrWhiteSpace(other.Info))
      {
        if (string.IsNullOrWhiteSpace(info))
          info = other.Info;
        else if (!string.Equals(info, other.Info, StringComparison.OrdinalIgnoreCase))
          info = info + Environment.NewLine + other.Info;
      }
      MessageLevel level = this.Level;
      if (level < other.Level)
        level = other.Level;

      // Actions from both messages are deduplicated by ordinal Name and Info, keeping the first
      // one seen. This message's actions come first.
      var actions = new List<MessageAction>();
      foreach (var actA in this.Actions)
      {
        bool add = true;
        foreach (var existing in actions)
        {
          if (string.Equals(existing.Name, actA.Name, StringComparison.Ordinal) && 
            string.Equals(existing.Info, actA.Info, StringComparison.Ordinal))
          {
            add = false;
            break;
          }
        }
        if (add)
          actions.Add(actA);
      }
      foreach (var actB in other.Actions)
      {
        bool add = true;
        foreach (var existing in actions)
        {
          if (string.Equals(existing.Name, actB.Name, StringComparison.Ordinal) &&
            string.Equals(existing.Info, actB.Info, StringComparison.Ordinal))
          {
            add = false;
            break;
          }
        }
        if (add)
          actions.Add(actB);
      }

      // The constructor sets Valence to 1, so the summed valence must be assigned afterwards. For
      // example merging valences 2 and 3 gives 5.
      return new Message(this.Text, info, level, actions.ToArray())
      {
        // Carry forward the combined valence of both messages.
        Valence = this.Valence + other.Valence
      };
    }

    /// <summary>
    /// Text and Info both hash with case, consistent with the ordinal Equals. Actions and Valence
    /// are left out of both.
    /// </summary>
    public override int GetHashCode() => this.Text.GetHashCode() ^ this.Info.GetHashCode() ^ this.Level.GetHashCode();

    public override string ToString() => this.Text;

    #region sorting and equality operators

    /// <summary>
    /// Compare message instances, usable for sorting.
    /// Note that the comparer does currently not handle the actions collection.
    /// </summary>
    public int CompareTo(Message other)
    {
      if (other == null)
        return 1;

      int gt = this.Level.CompareTo(other.Level);
      if (gt != 0)
        return gt;
      // Culture-sensitive comparison, while Equals is ordinal, so CompareTo can return 0 for
      // messages that are not Equal.
      gt = this.Text.CompareTo(other.Text);
      if (gt != 0)
        return gt;
      gt = this.Info.CompareTo(other.Info);
      if (gt != 0)
        return gt;

      /* IGNORE ACTIONS */ return 0;
    }

    /// <summary>
    /// Compare message intances for equality.
    /// Note that the comparer does currently not handle the actions collection.
    /// </summary>
    public override bool Equals(object obj) => obj is Message other && this.Equals(other);

    /// <summary>
    /// Compare message intances for equality.
    /// Note that the comparer does currently not handle the actions collection.
    /// </summary>
    public bool Equals(Message other)
    {
      if (other == null)
        return false;

      if (this.Level != other.Level)
        return false;
      if (!string.Equals(this.Text, other.Text, StringComparison.Ordinal))
        return false;
      if (!string.Equals(this.Info, other.Info, StringComparison.Ordinal))
        return false;

      /* IGNORE ACTIONS */ return true;
    }

    #endregion
  }
}
