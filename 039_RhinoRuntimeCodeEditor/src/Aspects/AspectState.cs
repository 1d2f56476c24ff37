/*
 * Binds an aspect type to persistent configs and passes the settings file and schema straight to
 * the base.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Storage;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class AspectState<TAspect> : PersistentConfigsJson<TAspect> where TAspect : IAspect
  {
    public AspectState(string settingsFile, PersistentConfigsSchema schema) : base(settingsFile, schema)
    {
    }
  }

}
