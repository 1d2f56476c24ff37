/*
 * Turns an exception into a tree row whose value is the exception message. Its children give the
 * source, the help link when one is set, one monospaced row per stack-trace line, and a nested row
 * for any inner exception.
 */
using System;
using Eto.Drawing;
using Grasshopper.UI.Icon;
using Grasshopper.Extensions;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreExceptionItem : PluginStoreKeyValueItem
  {
    public PluginStoreExceptionItem(string prefix, Exception exception) : base(
      StandardIcons.Delete(Colors.Crimson),
      $"{prefix} exception", 
      exception.Message)
    {
      this.Children.Add(new PluginStoreKeyValueItem(null, "Source", exception.Source));

      if (!string.IsNullOrWhiteSpace(exception.HelpLink))
        this.Children.Add(new PluginStoreKeyValueItem(null, "HelpLink", exception.HelpLink));

      string trace = exception.StackTrace;

      if (!string.IsNullOrWhiteSpace(trace))
      {
        string[] lines = trace.SplitLines();

        for (int i = 0; i < lines.Length; i++)
        {
          this.Children.Add(new PluginStoreKeyValueItem(null, $"Frame[{i}]", lines[i], true));
        }
      }

      if (exception.InnerException != null)
      {
        // The recursion follows the whole inner-exception chain, and each level is labelled "Inner
        // exception".
        this.Children.Add(new PluginStoreExceptionItem("Inner", exception.InnerException));
      }
    }
  }
}
