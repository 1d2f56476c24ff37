using System;
using System.IO;
using System.Linq;
#if NETFRAMEWORK || WINDOWS
using System.Windows.Forms;
#endif
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;

namespace Import_SVG
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
  public class PasteSvg : Command
  {
    public override string EnglishName => "PasteSvg";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var opts = new SvgFileReadOptions(new Rhino.FileIO.FileReadOptions());
      // Pasted content is always imported as hatches, ignoring the saved ObjectType.
      opts.ObjectType = 1;

      if (HostUtils.RunningOnOSX)
      {
        string svgData = "";
        // On macOS a file URI on the clipboard takes priority; the text is read only when no URI
        // exists.
        var urls = Eto.Forms.Clipboard.Instance.Uris;
        if (urls != null && urls.Count() > 0)
        {
          var url = urls[0];
          // A URI whose path lacks ".svg" leaves svgData empty, so the paste fails rather than
          // falling back to text.
          if (url.AbsolutePath.Contains(".svg"))
          {
            svgData = System.IO.File.ReadAllText(url.LocalPath);
          }
        }
        else
        {
          svgData = Eto.Forms.Clipboard.Instance.Text;
        }

        if (string.IsNullOrEmpty(svgData) == false)
        {
          var reader = new SvgReader(svgData, doc, opts);
          if (reader.ReadFile())
            return Result.Success;
        }
        return Result.Failure;
      }

#if NETFRAMEWORK || WINDOWS
      // The first matching format whose data parses successfully wins; formats that do not parse
      // are skipped and the next is tried.
      var iData = Clipboard.GetDataObject();
      foreach (string format in iData.GetFormats())
      {
        if (format.Equals("image/x-inkscape-svg", StringComparison.OrdinalIgnoreCase) ||
            format.Equals("Scalable Vector Graphics", StringComparison.OrdinalIgnoreCase))
        {
          // Only MemoryStream payloads are handled; other data types for these formats are
          // ignored.
          var mstream = iData.GetData(format) as MemoryStream;
          if (mstream != null)
          {
            using (StreamReader reader = new StreamReader(mstream))
            {
              // Remove any trailing terminator character
              var svgData = reader.ReadToEnd().TrimEnd('\0');
              var svgReader = new SvgReader(svgData, doc, opts);
              if (svgReader.ReadFile())
                return Result.Success;
            }
          }
        }
      }
#endif

      return Result.Failure;
    }

  }
}
