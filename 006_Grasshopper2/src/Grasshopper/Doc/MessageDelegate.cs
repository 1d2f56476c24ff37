/*
 * Callback that receives a document object together with a message.
 */
namespace Grasshopper.Doc
{
    public delegate void MessageDelegate(IDocumentObject obj, Message message);
}
