/*
 * Declares a disposable dialog that opens, closes and can be canceled. Its OnCancel callback
 * receives CancelEventArgs and returns a Task.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands;

public delegate Task OnCancel(CancelEventArgs args);

public interface IEditorDialog : IDisposable
{

   void Open();
   void Close();

   // -- event --
   OnCancel OnCancel { get; set; } 

   bool IsCanceled { get; }
   void Cancel();
}
