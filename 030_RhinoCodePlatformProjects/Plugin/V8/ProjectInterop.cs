using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace RhinoCodePlatform.PriviZa.Projects.Plugin
{
  /// <summary>
  /// Calls the project server of script projects ("teltera.priviza.project"), which the scripting
  /// platform registers with the host's scripting core (Rhino.Runtime.Code.RhinoCode.ProjectServers).
  /// The plug-in is compiled against the host SDK alone, so the call is made through reflection.
  /// </summary>
  static class ProjectInterop
  {
    const string ServerId = "teltera.priviza.project";

    /// <summary>
    /// Invokes <paramref name="endpoint"/> of the project server with <paramref name="inputs"/>;
    /// <paramref name="output"/> then gives the value of a named output. False when no such server is
    /// registered or it does not answer the endpoint.
    /// </summary>
    public static bool TryInvoke(string endpoint, IDictionary<string, object> inputs, out Func<string, object> output)
    {
      output = name => null;

      Type rhinoCode = null;
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        rhinoCode = assembly.GetType("Rhino.Runtime.Code.RhinoCode", false);
        if (rhinoCode != null)
          break;
      }
      if (rhinoCode == null)
        return false;

      var servers = rhinoCode.GetProperty("ProjectServers", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as IEnumerable;
      if (servers == null)
        return false;

      foreach (var server in servers)
      {
        var identity = server.GetType().GetProperty("Id")?.GetValue(server);
        if (identity?.GetType().GetProperty("Id")?.GetValue(identity) as string != ServerId)
          continue;

        var invoke = server.GetType().GetMethod("TryInvoke");
        if (invoke == null)
          return false;

        var contextType = invoke.GetParameters()[1].ParameterType;
        var context = Activator.CreateInstance(contextType);
        var contextInputs = contextType.GetProperty("Inputs").GetValue(context);
        var item = contextInputs.GetType().GetProperty("Item");
        foreach (var input in inputs)
          item.SetValue(contextInputs, input.Value, new object[] { input.Key });

        if (!(bool)invoke.Invoke(server, new object[] { endpoint, context }))
          return false;

        var contextOutputs = contextType.GetProperty("Outputs").GetValue(context);
        output = name => item.GetValue(contextOutputs, new object[] { name });
        return true;
      }

      return false;
    }
  }
}
