/*
 * Replaces Eto's macOS application AsyncInvoke and the calling thread's SynchronizationContext
 * with versions that hand work to the Cocoa main thread through
 * performSelectorOnMainThread:withObject:waitUntilDone:. Each request wraps its delegate in an
 * NSObject subclass whose exported Apply selector runs it. The message goes to the wrapper itself,
 * which is also passed as the argument. Async wrappers pin themselves with a GCHandle until Apply
 * frees it. Running one twice, or disposing or deallocating it before Apply, throws with a
 * description of the delegate.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation;
using ObjCRuntime;

namespace RhinoMac.Runtime
{
  static class AsyncDebug
  {
    /// <summary>
    /// Signature matches performSelectorOnMainThread:withObject:waitUntilDone:, with receiver,
    /// selector, selector to run, argument object and wait flag.
    /// </summary>
    [DllImport(Constants.libobjcLibrary,
               EntryPoint = "objc_msgSend")]
    public extern static void void_objc_msgSend_IntPtr_IntPtr_bool(
       IntPtr receiver,
       IntPtr selector,
       IntPtr arg1,
       IntPtr arg2,
       bool arg3);

    [DllImport(Constants.libobjcLibrary,
               EntryPoint = "objc_msgSendSuper")]
    public extern static void void_objc_msgSendSuper(
       IntPtr receiver,
       IntPtr selector);

    /// <summary>
    /// Both flags are constants set to true, so each call installs the handler factory and also
    /// sets the context for the calling thread only.
    /// </summary>
    internal static void Register(Eto.Platform platform)
    {
      const bool debugSynchronizationContext = true;
      const bool debugAsync = true;
      if (debugAsync)
      {
        // From then on, Eto builds this handler whenever the platform needs an application
        // handler.
        platform.Add<Eto.Forms.Application.IHandler>(() => new CustomAsyncApplicationHandler());
      }
      if (debugSynchronizationContext)
      {
        System.Threading.SynchronizationContext.SetSynchronizationContext(new CustomSyncContext());
      }
    }

    [Register("__RhinoMac_NSAsyncActionDispatcher")]
    internal sealed class NSAsyncActionDispatcher : NSAsyncDispatcher
    {
      private Action action;

      public NSAsyncActionDispatcher(Action action)
      {
        // Null is rejected here, so inside Apply a null action can only mean the dispatcher
        // already ran.
        this.action = action ?? throw new ArgumentNullException (nameof (action));
      }

      protected override string GetMethodInfo()
      {
        if (action == null)
        {
          return "Action is null";
        }
        // This text is appended to the exceptions thrown by Dispose and Dealloc, so they name the
        // delegate that was scheduled.
        return $"Method: {action.Method?.ReflectedType?.Name}.{action.Method?.Name}, Target: {action.Target}";
      }

      public override void Apply()
      {
        if (action == null)
        {
          throw new InvalidOperationException("Async dyspatcher is being executed more than once or is invalid.");
        }

        try
        {
          action();
        }
        finally
        {
          // This runs in finally, so the dispatcher is spent even if the action throws, and a
          // second Apply throws instead of running again. base.Apply frees the GCHandle so the
          // object can be collected.
          action = null;
          base.Apply();
        }
      }
    }

    [Register("__RhinoMac_NSAsyncSynchronizationContextDispatcher")]
    internal sealed class NSAsyncSynchronizationContextDispatcher : NSAsyncDispatcher
    {
      private SendOrPostCallback action;

      private object state;

      public NSAsyncSynchronizationContextDispatcher(SendOrPostCallback action, object state)
      {
        this.state = state;
        this.action = action ?? throw new ArgumentNullException (nameof (action));
      }

      protected override string GetMethodInfo()
      {
        if (action == null)
        {
          return "Action is null";
        }
        return $"Method: {action.Method?.ReflectedType?.Name}.{action.Method?.Name}, Target: {action.Target}";
      }

      public override void Apply()
      {
        if (action == null)
        {
          throw new InvalidOperationException("SyncronizationContext async dispatcher is being executed more than once or is invalid.");
        }

        try
        {
          // Only the callback is checked for null in the constructor. A null state is passed
          // through as is.
          action(state);
        }
        finally
        {
          action = null;
          state = null;
          base.Apply();
        }
      }
    }

    [Register("__RhinoMac_NSSynchronizationContextDispatcher")]
    internal sealed class NSSynchronizationContextDispatcher : NSDispatcher
    {
      /// <summary>
      /// This dispatcher takes no GCHandle. Send keeps it alive because it waits for completion.
      /// </summary>
      private readonly SendOrPostCallback d;
      private readonly object state;

      public NSSynchronizationContextDispatcher(SendOrPostCallback d, object state)
      {
        this.d = d ?? throw new ArgumentNullException(nameof(d));
        this.state = state;
      }

      public override void Apply()
      {
        d(state);
      }
    }

    /// <summary>
    /// The selector handle is looked up once and reused for every dispatch.
    /// </summary>
    static IntPtr PerformSelectorOnMainThreadWithObjectWaitUntilDoneHandle = Selector.GetHandle("performSelectorOnMainThread:withObject:waitUntilDone:");

    // The thought here is to override the base ApplicationHandler.AsyncInvoke to be this one
    internal class CustomAsyncApplicationHandler : Eto.Mac.Forms.ApplicationHandler, Eto.Forms.Application.IHandler
    {
      void Eto.Forms.Application.IHandler.AsyncInvoke(Action action)
      {
        var nsActionDispatcher = new NSAsyncActionDispatcher(action);
        // With waitUntilDone set to false, the call returns at once. The GCHandle taken in the
        // constructor keeps the wrapper alive until the main thread applies it.
        void_objc_msgSend_IntPtr_IntPtr_bool(
          nsActionDispatcher.Handle,
          PerformSelectorOnMainThreadWithObjectWaitUntilDoneHandle,
          NSDispatcher.ApplyHandle,
          nsActionDispatcher.Handle,
          false);
      }
    }

    class CustomSyncContext : SynchronizationContext
    {
      public override SynchronizationContext CreateCopy()
      {
        // The context holds no state, so a fresh instance is an equivalent copy.
        return new CustomSyncContext();
      }

      public override void Post(SendOrPostCallback d, object state)
      {
        var nsSyncCtxDispatcher = new NSAsyncSynchronizationContextDispatcher(d, state);
        void_objc_msgSend_IntPtr_IntPtr_bool(
          nsSyncCtxDispatcher.Handle,
          PerformSelectorOnMainThreadWithObjectWaitUntilDoneHandle,
          NSDispatcher.ApplyHandle,
          nsSyncCtxDispatcher.Handle,
          false);
      }

      public override void Send(SendOrPostCallback d, object state)
      {
        // waitUntilDone is true, so the callback has finished before the using block disposes the
        // wrapper.
        using (var nsSyncCtxDispatcher = new NSSynchronizationContextDispatcher(d, state))
        {
          void_objc_msgSend_IntPtr_IntPtr_bool(
            nsSyncCtxDispatcher.Handle,
            PerformSelectorOnMainThreadWithObjectWaitUntilDoneHandle,
            NSDispatcher.ApplyHandle,
            nsSyncCtxDispatcher.Handle,
            true);
        }
      }
    }

    internal abstract class NSDispatcher : NSObject
    {
      public const string ApplySelectorName = "RhinoMac_xamarinApplySelector";
      /// <summary>
      /// Resolved once, this handle is passed as the selector to perform, which routes to the
      /// exported Apply.
      /// </summary>
      public static readonly IntPtr ApplyHandle = Selector.GetHandle(ApplySelectorName);

      [Export(ApplySelectorName)]
      [Preserve(Conditional = true)]
      public abstract void Apply();

      protected NSDispatcher()
      {
        // The object is marked as a managed subclass rather than a direct wrapper of a native
        // class.
        IsDirectBinding = false;
      }
    }

    internal abstract class NSAsyncDispatcher : NSDispatcher
    {
      readonly GCHandle gch;

      bool isApplied;

      protected NSAsyncDispatcher()
      {
        // A normal handle roots the object, so the GC cannot collect it while only native code
        // refers to it.
        gch = GCHandle.Alloc(this);
      }

      public override void Apply()
      {
        // The pin is released and the object marked applied. After this, Dispose and Dealloc no
        // longer throw.
        gch.Free();
        isApplied = true;
      }

      protected abstract string GetMethodInfo();

      protected override void Dispose (bool disposing)
      {
        // Disposing a dispatcher that never ran means its work was lost, so this throws instead of
        // disposing quietly.
        if (!isApplied)
        {
          throw new InvalidOperationException("Incorrect dispose of NSAsyncDispatcher when it has not yet been applied. " + GetMethodInfo());
        }
        base.Dispose (disposing);
      }

      /// <summary>
      /// Also exported as the native dealloc. It throws if the object is freed before Apply ran.
      /// </summary>
      [Export("dealloc")]
      public void Dealloc()
      {
        if (!isApplied)
        {
          throw new InvalidOperationException("Incorrect dealloc of NSAsyncDispatcher when it has not yet been applied. " + GetMethodInfo());
        }
      }
    }
  }
}
