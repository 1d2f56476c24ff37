using Grasshopper.Types.Colour;
using Grasshopper.UI.Skinning.Preference.ColourScheme;
using System.Runtime.CompilerServices;

namespace Grasshopper.UI.Skinning
{
}
