/*
 * Runs delegates on the IDE main thread. Work from other threads goes into a concurrent queue that
 * is drained on each window-manager pre-process event, but only once Initialize has subscribed to
 * it. Invoke runs the action inline when already on the main thread, while Enqueue always defers
 * it to the next drain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Core.CoreOS.Input;
using CorePlugins.Logic;
using CoreResources.Logic;
using SolbeTec;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Utils;

namespace DalroMex.Feather.GUI
{
  internal static class UiDispatcher
  {
    private static bool initialized;
    private static readonly ConcurrentQueue<UiDispatcher.DispatchDelegate> Queue;

    static UiDispatcher()
    {
      UiDispatcher.initialized = false;
      UiDispatcher.Queue = new ConcurrentQueue<UiDispatcher.DispatchDelegate>();
    }

    /// <summary>
    /// Throws on a second call so the pre-process handler is registered once.
    /// </summary>
    public static void Initialize()
    {
      if (UiDispatcher.initialized)
        throw new InvalidOperationException("UiDispatcher already initialized");
      WindowManager.OnPreProcess.DoEveryTime(new PreProcessEvent(UiDispatcher.WindowManager_OnPreProcess));
      UiDispatcher.initialized = true;
    }

    public static void Invoke(UiDispatcher.DispatchDelegate action)
    {
      if (action == null)
        throw new ArgumentNullException(nameof (action));
      if (IDE.IsMainThread)
        action();
      else
        UiDispatcher.Queue.Enqueue(action);
    }

    public static void Enqueue(UiDispatcher.DispatchDelegate action)
    {
      if (action == null)
        throw new ArgumentNullException(nameof (action));
      UiDispatcher.Queue.Enqueue(action);
    }

    private static void WindowManager_OnPreProcess(TimeSpan delta)
    {
      UiDispatcher.DispatchDelegate action;
      // Drains until empty, including actions queued during the drain; an action that throws stops
      // the drain and leaves the rest queued.
      while (UiDispatcher.Queue.TryDequeue(out action))
        action();
    }

    public delegate void DispatchDelegate();
  }
}
