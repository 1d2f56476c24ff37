/*
 * A bindable service that exposes the current theme, activation by id, a query over themes and
 * lookup of a theme by id.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Display;

namespace Rhino.Runtime.Code.Editor.UI;

public interface IThemeService : IBinder
{
   public ITheme CurrentTheme { get;  }
   
   public void Activate(string id);
   public IEnumerable<ITheme> Query();
   public ITheme OfIdentity(string id);
}
