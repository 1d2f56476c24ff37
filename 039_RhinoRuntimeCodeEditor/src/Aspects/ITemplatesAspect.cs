/*
 * Extends the site browser with an open-selected-template command and an overload opening a given
 * storage site library.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

public interface ITemplatesAspect : ISiteAspect,
                                    IDeferredAsync
{
  ICommand OpenSelectedTemplateCommand { get; set; }

  Task<bool> Open(IStorageSiteLibrary library);
}
