// IDE stand-in: one-shot timers that elapse on the UI thread when the host's frame loop calls UpdateAll.
using System;
using System.Collections.Generic;
using SolbeTec.Events;

namespace SolbeTec.Timers
{
    public class YoYoTimer
    {
        private static readonly List<YoYoTimer> All = new List<YoYoTimer>();
        private double elapsedMs;

        public YoYoTimer(bool start, int durationMs)
        {
            Duration = durationMs;
            Running = start;
            lock (All)
                All.Add(this);
        }

        public readonly EventHook<Action> OnElapse = new EventHook<Action>();

        public object Tag { get; set; }

        /// <summary>Milliseconds from Start to OnElapse.</summary>
        public int Duration { get; set; }

        public bool Running { get; private set; }

        public void Start() { Running = true; }

        public void Stop() { Running = false; }

        public void Reset() { elapsedMs = 0; }

        /// <summary>Advances every running timer; each one that reaches its Duration stops and fires OnElapse once.</summary>
        public static void UpdateAll(TimeSpan elapsed)
        {
            var due = new List<YoYoTimer>();
            lock (All)
                foreach (YoYoTimer t in All)
                    if (t.Running && (t.elapsedMs += elapsed.TotalMilliseconds) >= t.Duration)
                    {
                        t.Running = false;
                        t.elapsedMs = 0;
                        due.Add(t);
                    }
            foreach (YoYoTimer t in due)
                t.OnElapse.Fire(h => h());
        }
    }
}
