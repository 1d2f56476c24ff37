/*
 * Collects named string resources in memory and emits them as one "Plugin.Data.resources" compile
 * resource. All Add calls must come before ToCompileResource, because Generate finalizes the
 * writer. Dispose closes both the writer and the stream.
 */
using System;
using System.IO;
using System.Resources;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.Projects.Plugin
{
  internal class PluginResource : IDisposable
  {
    protected const string PLUGIN_DATA_KEY = "Plugin.Data";
    
    protected readonly ResourceWriter m_writer;
    protected readonly MemoryStream m_stream;

    public PluginResource()
    {
      m_stream = new MemoryStream();
      m_writer = new ResourceWriter(m_stream);
    }
    
    public void Add(string name, string value)
    {
      m_writer.AddResource(name, value);
    }

    public CompileResource ToCompileResource()
    {
      m_writer.Generate();
      // Generate writes the full resource image into the stream before its bytes are copied out.
      m_stream.Position = 0;
      return new CompileResource($"{PLUGIN_DATA_KEY}.resources", m_stream.ToArray());
    }

    public void Dispose()
    {
      Dispose(true);
      m_writer.Close();
      m_writer.Dispose();
      m_stream.Close();
      m_stream.Dispose();
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {

    }
  }
}
