/*
 * Turns model settings into the text shown as a file's DisplaySettings.
 */
namespace RhinoGreet.Models
{
    internal abstract class GreetFileFormatter
    {
        public abstract string GetDisplaySettings(FileInfo.ModelSettings settings);
    }
}
