/*
 * Defines the scene style pin, which carries an AssetStyling value of shading and colouring for
 * scenic objects. It starts as flat shading with full colour, and components such as Plant read it
 * through Id, falling back to AssetStyling.Default when no pin is connected.
 */
using System;

using GrasshopperIO;

using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using static Grasshopper2.Prose;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parsing;
using Grasshopper2.Data;

namespace DisplayComponents.Scene
{
   [IoId("00000000-127b-461d-a96c-aa2e5090571b")]
   [Author("MorganT")]
   public sealed class StylePin : Pin<AssetStyling>
   {
      public static readonly Guid Id = IO.GetIoId(typeof(StylePin));
      public StylePin() : base(new Nomen(
         "Scene Style", "A shading and colour override for scenic model objects.",
         "Display", "Scene", 100, Rank.Normal))
      {
         UserName = "style";
         Set(new AssetStyling(AssetShading.Flat, AssetColouring.Colour));
      }
      public StylePin(IReader reader) : base(reader)
      {

      }
      public override Guid PinTypeId => Id;
   }   
}
