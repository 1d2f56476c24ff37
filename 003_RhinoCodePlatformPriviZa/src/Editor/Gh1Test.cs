/*
 * Wraps a Grasshopper 1 document as an editor template. Either constructor parses the given XML
 * text or binary bytes into an archive once. CreateCode later turns that archive into new code
 * that carries the template's title. Creating fails with LanguageMissingException when no
 * registered language passes the Grasshopper1 spec.
 */
using GH_IO.Serialization;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using System;

namespace RhinoCodePlatform.PriviZa.Editor
{
  public class Gh1Test : Template
  {
    protected readonly GH_Archive m_archive;

    public Gh1Test(Uri uri, string title, string xml)
    {
      m_archive = GH_ArchiveIO.ReadXMLArchive(xml);
      Uri = uri;
      Title = title;
    }

    public Gh1Test(Uri uri, string title, byte[] bin)
    {
      m_archive = GH_ArchiveIO.ReadBinaryArchive(bin);
      Uri = uri;
      Title = title;
    }

    public override global::Rhino.Runtime.Code.Code CreateCode()
    {
      if (RhinoCode.Languages.WherePasses(ScriptSpecs.Grasshopper1).QueryLatest() is Grasshopper1 grasshopper1)
      {
        Grasshopper1Code code = grasshopper1.CreateCode(m_archive);
        code.Title = Title;
        return code;
      }
      throw new LanguageMissingException(ScriptSpecs.Grasshopper1);
    }
  }
}
