// IDE stand-in: the host's event objects (DoEveryTime / DoOnce / Remove), shared by every IDE type.
using System;
using System.Collections.Generic;

namespace SolbeTec.Events
{
    /// <summary>An IDE event: handlers added for every firing or for the next one only.</summary>
    public sealed class EventHook<D> where D : Delegate
    {
        private readonly List<(D Handler, bool Once)> handlers = new List<(D, bool)>();

        public void DoEveryTime(D handler) { lock (handlers) handlers.Add((handler, false)); }

        public void DoOnce(D handler) { lock (handlers) handlers.Add((handler, true)); }

        public bool Remove(D handler)
        {
            lock (handlers)
            {
                int i = handlers.FindIndex(h => h.Handler.Equals(handler));
                if (i < 0) return false;
                handlers.RemoveAt(i);
                return true;
            }
        }

        /// <summary>Calls each handler on a copy of the list, so a handler may add or remove handlers.</summary>
        public void Fire(Action<D> invoke)
        {
            (D Handler, bool Once)[] copy;
            lock (handlers)
            {
                copy = handlers.ToArray();
                handlers.RemoveAll(h => h.Once);
            }
            foreach (var h in copy) invoke(h.Handler);
        }
    }
}
