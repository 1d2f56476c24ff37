/*
 * A theme identified by id, with a display name and an Appearance.
 */
using System.Text.Json.Serialization;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.UI;

public interface ITheme
{
   string Id { get; }
   string Name { get; }
   public Appearance Appearance { get; }
}
