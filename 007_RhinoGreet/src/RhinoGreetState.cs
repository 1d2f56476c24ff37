using System.IO;
using System.Text;
using System.Text.Json;

//Rhino libraries
using Rhino;

namespace RhinoGreet
{
/// <summary>
/// This class is used for Reading and Writing this plugins LastState.
/// LastState is a JSON dump of the model so that it can be restored the next time.
/// </summary>
internal sealed class RhinoGreetState
{
  #region interface
  /// <summary>
  /// This interface class is implemented by ViewModel class using this plugin.
  /// </summary>
  public interface IModel
  {
    void Read(ref Utf8JsonReader reader);
    void Write(Utf8JsonWriter writer);
  }
  #endregion

  #region methods
  //-------------------------------------------------------


  /// <summary>
  /// Try to Read the Laststate from file.
  /// </summary>
  public static bool TryLoad(string path, IModel model)
  {
    try
    {
      //Ensure a Valid Directory exists.
      if (!Directory.Exists(path)) Directory.CreateDirectory(path);
      //Open the File.
      var fpath = Path.Combine(path, FILE);
      if (File.Exists(fpath))
      {
        var str = File.ReadAllText(fpath);
        // The text is re-encoded to UTF-8 bytes because Utf8JsonReader reads only UTF-8 input.
        byte[] jsonBytes = Encoding.UTF8.GetBytes(str);
        var reader = new Utf8JsonReader(jsonBytes);

        // The reader is passed by ref because it is a struct, and the model must advance this same
        // reader.
        model.Read(ref reader);
        return true;
      }
    }
    catch { }
    return false;
  }

  /// <summary>
  /// Attempt to write this plugins LastState to file.
  /// </summary>
  public static bool TrySave(string path, IModel model)
  {
    try
    {
      //Ensure a Valid Directory exists.
      if (!Directory.Exists(path)) Directory.CreateDirectory(path);

      // The JSON is built fully in memory and written in one call, so a failure in model.Write
      // leaves any existing file untouched.
      using (var stream = new MemoryStream())
      {
        using (var writer = new Utf8JsonWriter(stream, s_options))
        {
          model.Write(writer);
          // Flush is needed before ToArray, or buffered JSON would be missing from the file.
          writer.Flush();
          File.WriteAllBytes(Path.Combine(path, FILE), stream.ToArray());
          return true;
        }
      }
    }

    catch { }
    return false;
  }
  //-------------------------------------------------------
  #endregion

  #region static
  //-------------------------- Static --------------------------

  const string FILE = "lastState.json";
  static readonly JsonWriterOptions s_options = new JsonWriterOptions() { Indented = true };
  //------------------------------------------------------------
  #endregion
}
}
