/*
 * Holds an immutable array of messages along with counts per level and the worst level, all worked
 * out once in the constructor. Factory methods turn exception chains and conversion records into
 * Error and Warning messages. With, Without and Merge never change an instance; each returns a new
 * one. Except for Without, that new instance is built through the public constructor, so equal
 * messages are combined again at every step. IndexOf finds a message by level and exact text, and
 * With and Merge use it to fold a new message into an existing entry instead of appending it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Conversion;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Provides access to an array of messages.
  /// </summary>
  public sealed class Messages
  {
    private readonly Message[] _messages;

    /// <summary>
    /// Each exception in the InnerException chain becomes one Error message, and AggregateException
    /// members are expanded recursively. The captured info string keeps growing, so later messages
    /// carry the text of earlier ones. For example, outer A with inner B gives the first message
    /// info ending "Error message: A" and the second one ending "Error message: A ... Error
    /// message: B".
    /// </summary>
    public static Messages FromException(Exception exception, string info = null, params MessageAction[] actions)
    {
      if (exception is null) { return Empty; }

      var messages = new List<Message>();
      void AddException(Exception x)
      {
        if (x is AggregateException aex)
        {
          // An aggregate contributes only its inner exceptions, never a message of its own.
          foreach (var inner in aex.InnerExceptions) { AddException(inner); }
          return;
        }

        // Only the first message added can get this default text, because info is no longer blank
        // after that.
        if (string.IsNullOrWhiteSpace(info)) { info = "No further details are known about this error."; }
        info += Environment.NewLine + " Error message: " + x.Message;

        messages.Add(Message.Error(x.Message, info, actions));
      }
      for (; exception is { }; exception = exception.InnerException) { AddException(exception); }

      return new Messages(messages.ToArray());
    }

    /// <summary>
    /// Weird and Strange merits become warnings and Zilch becomes an error. Any other merit is
    /// skipped, and a record that yields no messages returns Empty.
    /// </summary>
    public static Messages FromConversionRecord(ConversionRecord record, params MessageAction[] actions)
    {
      if (record is null) { return Empty; }
      if (record.Count == 0) { return Empty; }

      var messages = new List<Message>();
      foreach (var message in record.AllMessages)
      {
        switch (message.Merit)
        {
          case Merit.Weird:
          case Merit.Strange:
            // The merit name forms the title, so Strange gives "Strange data conversion.".
            messages.Add(Message.Warning(string.Format("{0} data conversion.", message.Merit), message.Text, actions)); break;

          case Merit.Zilch:
            messages.Add(Message.Error("Failed data conversion.", message.Text, actions)); break;
        }
      }

      return messages.Count == 0 ? Empty : new Messages(messages.ToArray());
    }

    /// <summary>
    /// Indexer for messages.
    /// </summary>
    public Message this[int index] => _messages[index];

    /// <summary>
    /// Gets a non-negative count of how many messages are contained.
    /// </summary>
    public int Count => _messages.Length;

    /// <summary>
    /// Counts each message by its Valence, but at least once. The sum is kept in a long and clamped
    /// to int.MaxValue, so valences 0 and 3 give 1 + 3 = 4.
    /// </summary>
    public int RealCount
    {
      get
      {
        long sum = 0;
        for (int q = 0; q < _messages.Length; q++) { sum += Math.Max(1, _messages[q].Valence); }
        return sum < int.MaxValue ? (int)sum : int.MaxValue;
      }
    }

    /// <summary>
    /// Gets a non-negative count of Remark messages.
    /// </summary>
    public int RemarkCount { get; }

    /// <summary>
    /// Gets a non-negative count of Warning messages.
    /// </summary>
    public int WarningCount { get; }

    /// <summary>
    /// Gets a non-negative count of Error messages.
    /// </summary>
    public int ErrorCount { get; }

    /// <summary>
    /// Determines the most severe message level in this collection.
    /// If there are no messages, <see cref="MessageLevel.Unset"/> is returned.
    /// </summary>
    public MessageLevel WorstMessageLevel { get; }

    public IEnumerable<Message> Remarks => LevelEnumerator(MessageLevel.Remark);
    public IEnumerable<Message> Warnings => LevelEnumerator(MessageLevel.Warning);
    public IEnumerable<Message> Errors => LevelEnumerator(MessageLevel.Error);

    /// <summary>
    /// Gets an empty collection.
    /// </summary>
    [NotNull]
    public static Messages Empty { get; } = new Messages(false);

    /// <summary>
    /// Convenience constructor for creating a collection of messages.
    /// </summary>
    /// <param name="messages">An array of messages to wrap in a new collection.</param>
    public Messages([CanBeNull] params Message[] messages)
      : this(true, messages) { }
    
    /// <summary>
    /// Only Empty skips validation. With validation, a null array becomes empty and equal messages
    /// are combined.
    /// </summary>
    private Messages(bool validate, params Message[] messages)
    {
      if (validate)
      {
        if (messages is null) { messages = new Message[0]; }
        else
        {
          // Each later message is compared with the earlier ones. On a match it is merged into the
          // earlier slot and removed, so each group keeps its first position: [a, b, a'] with a
          // equal to a' becomes [a merged with a', b].
          for (int i = messages.Length - 1; i > 0; i--)
            for (int j = i - 1; j >= 0; j--)
              if (messages[i].Equals(messages[j]))
              {
                messages[j] = messages[j].Merge(messages[i]);
                messages = messages.RemoveAt(i);
                break;
              }
        }
      }

      _messages = messages;
      ErrorCount = 0;
      RemarkCount = 0;
      WarningCount = 0;
      for (int i = 0; i < messages.Length; i++)
        switch (messages[i].Level)
        {
          case MessageLevel.Error:
            ErrorCount++;
            break;
          case MessageLevel.Remark:
            RemarkCount++;
            break;
          case MessageLevel.Warning:
            WarningCount++;
            break;
        }

      // Starts at 0, so an empty array yields level 0; the scan stops early once Error is reached.
      int level = 0;
      for (int i = 0; i < _messages.Length; i++)
      {
        level = Math.Max(level, (int)_messages[i].Level);
        if (level == (int)MessageLevel.Error)
          break;
      }
      WorstMessageLevel = (MessageLevel)level;
    }

    private IEnumerable<Message> LevelEnumerator(MessageLevel level)
    {
      for (int i = 0; i < _messages.Length; i++)
        if (_messages[i].Level == level)
          yield return _messages[i];
    }

    /// <summary>
    /// Searches from the end, so with several matches the last one is returned. A match needs the
    /// same level and text equal under ordinal comparison.
    /// </summary>
    private int IndexOf(string text, MessageLevel level)
    {
      for (int i = _messages.Length - 1; i >= 0; i--)
      {
        var msg = _messages[i];
        if (msg.Level == level && string.Equals(msg.Text, text, StringComparison.Ordinal))
          return i;
      }
      return -1;
    }

    /// <summary>
    /// A message whose level and text match an existing entry is merged into that entry's position
    /// instead of being appended.
    /// </summary>
    public Messages With(Message message)
    {
      if (message is null) { return this; }
      if (Count == 0) { return new Messages(message); }

      int index = IndexOf(message.Text, message.Level);
      if (index < 0) { return new Messages(_messages.Append(message)); }

      // Working on a copy leaves this instance's array unchanged.
      var copy = _messages.Duplicate();
      copy[index] = copy[index].Merge(message);
      return new Messages(copy);
    }

    /// <summary>
    /// Remove messages by message level. Exact text matches and message's parent objects are not considered.
    /// </summary>
    /// <param name="level">Target message level to remove.</param>
    public Messages Without(MessageLevel level)
    {
      if (Count == 0) { return this; }

      var arr = _messages.RemoveAll(m => m.Level == level);
      // Returns Empty rather than a new instance when every message had the removed level.
      if (arr.IsNullOrEmpty()) { return Empty; }
      return new Messages(arr);
    }

    /// <summary>
    /// Allocates room for both collections, copies this collection's messages, then appends each
    /// incoming message or merges it into its matching slot. IndexOf looks only at this instance's
    /// own messages, so matches among the incoming messages are left to the constructor's pass.
    /// </summary>
    public Messages Merge(Messages messages)
    {
      if (messages is null) { return this; }
      if (messages.Count == 0) { return this; }

      var merged = new Message[Count + messages.Count];

      Array.Copy(_messages, merged, _messages.Length);
      int mergeCount = _messages.Length;
      for (int i = 0; i < messages._messages.Length; i++)
      {
        var msg = messages[i];
        int order = IndexOf(msg.Text, msg.Level);
        if (order < 0) { merged[mergeCount++] = msg; }
        else { merged[order] = merged[order].Merge(msg); }
      }

      // Trims the tail left unused by merged entries; 3 own messages plus 2 incoming with one
      // match gives 4.
      Array.Resize(ref merged, mergeCount);
      return new Messages(merged);
    }
  }
}
