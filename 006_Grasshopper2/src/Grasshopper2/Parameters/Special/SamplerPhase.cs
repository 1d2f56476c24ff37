/*
 * Lists the phases of a sampler, with internal access by default: four working stages in the order
 * they are declared, then Finished, Faulted and Cancelled as outcomes.
 */
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Types;
using Drawing = Eto.Drawing;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parsing;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Pickers;

namespace Grasshopper2.Parameters.Special
{
  enum SamplerPhase
  {
    LoadingImage,
    CreatingChannels,
    ApplyingFilter,
    CreatingPreview,
    Finished,
    Faulted,
    Cancelled,
  }
}
