// Part of the Android host stand-in: the one thread on which system services call the app back
// (GATT and scan callbacks, text-to-speech progress), in order, as a phone's binder thread does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.Devices
{
    internal static class BinderThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread = Start();

        static Thread Start()
        {
            var t = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Exception on the binder thread: " + e);
                        Android.Runtime.AndroidEnvironment.RaiseThrowable(e);
                    }
                }
            }) { IsBackground = true, Name = "Binder" };
            t.Start();
            return t;
        }

        /// <summary>Queues a callback.</summary>
        public static void Post(Action action) => queue.Add(action);

        /// <summary>Queues a callback and waits until it has run (a run's push returns once the app has it).</summary>
        public static void Run(Action action)
        {
            if (Thread.CurrentThread == thread) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }
    }
}
