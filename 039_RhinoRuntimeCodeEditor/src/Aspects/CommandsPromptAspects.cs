/*
 * Two command prompts that filter commands by a search term at the Developer exposure level: one
 * over a fixed array, which refreshes once at construction and disposes the commands it holds, and
 * one built on a list selector, which orders matches by Title.
 */
using Rhino.Runtime.Code.Editor.Commands;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public class CommandsPromptOfArrayAspect :
    SelectorOfArrayAspect<ICommand>,
    ICommandsPromptAspect
  {
    protected CommandExposure m_exposureFilter
      = CommandExposure.Developer;

    public CommandsPromptOfArrayAspect(IEnumerable<ICommand> commands)
      : base(commands)
    {
      // Refreshes once with a new search token so the prompt has items before any search.
      RefreshItems(m_searchTokens.NextToken());
    }

    public CommandsPromptOfArrayAspect(
      IEnumerable<ICommand> commands,
      string prompt)
      : base(commands)
    {
      Prompt = prompt;
      RefreshItems(m_searchTokens.NextToken());
    }

    protected override IEnumerable<ICommand> FilterItems(
      IEnumerable<ICommand> items,
      string term)
    {
      return CommandsPromptUtils.FilterCommands(
        items,
        m_exposureFilter,
        string.Empty,
        term);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // This prompt owns the commands passed to it and disposes each one with itself.
        m_items.ForEach((ICommand c) =>
        {
          c.Dispose();
        });
      }

      base.Dispose(disposing);
    }
  }




  public class CommandsPromptOfListAspect
    : SelectorOfListAspect<ICommandsAspect, ICommand>,
      ICommandsPromptAspect
  {
    protected CommandExposure m_exposureFilter
      = CommandExposure.Developer;

    public CommandsPromptOfListAspect(string prompt)
    {
      this.Prompt = prompt;
    }

    protected override IEnumerable<ICommand> FilterItems(
      IEnumerable<ICommand> commands,
      string term)
    {
      return CommandsPromptUtils.FilterCommands(
        commands,
        m_exposureFilter,
        string.Empty,
        term)
        .OrderBy((ICommand c) => c.Title);
    }
  }
}
