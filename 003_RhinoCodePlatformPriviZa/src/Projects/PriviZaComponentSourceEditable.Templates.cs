/*
 * Turns each script archive this source provides, in any language, into an editable component
 * template. The getter is an iterator, so archives load only when enumeration starts, and
 * parameter or component version errors are rethrown as a project build error.
 */
using System;
using System.Collections.Generic;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.GH1.Exceptions;
using RhinoCodePlatform.Projects;
using Rhino.UI;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code;
using System.Linq;

namespace RhinoCodePlatform.PriviZa.Projects
{
  public sealed class PriviZaComponentSourceEditable: PriviZaComponentSource
  {
    public override IEnumerable<PriviZaComponentEditable> Templates
    {
      get
      {
        IScriptArchive[] archives;
        try
        {
          // ToArray loads every archive inside the try, so version errors raised lazily by
          // GetScripts are caught here rather than escaping during the yield loop.
          archives = GetScripts(LanguageSpec.Any).ToArray();
        }
        catch (Exception e) when (e is InvalidScriptParameterVersion || e is InvalidScriptComponentVersion)
        {
          throw new ProjectBuildException(string.Format(Localization.LocalizeString("\"{0}\" is saved on Rhino 8.9 or earlier. Re-save in this Rhino to update", 11), Title));
        }
        
        foreach (var archive in archives)
        {
          yield return new PriviZaComponentEditable(this, archive);
        }
      }
    }
  }
}
