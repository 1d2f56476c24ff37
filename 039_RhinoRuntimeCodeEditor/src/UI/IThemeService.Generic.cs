/*
 * The contract for a notifying service that registers themes, lists them, finds one by id and
 * tracks or activates the current theme.
 */
using Rhino.Runtime.Code.Editor;
using System.Collections.Generic;

namespace Rhino.Runtime.Code.Editor.UI;

public interface IThemeService<TTheme> : INotifier
    where TTheme : ITheme
{
    TTheme CurrentTheme { get; set; }
    void RegisterTheme(TTheme theme, bool activate);
    void Activate(string id);
    IEnumerable<TTheme> Query();
    TTheme OfIdentity(string id);
}
