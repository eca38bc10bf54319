/*
 * A queue of callbacks and a list of worker threads share one lock, the queue itself, which is
 * also the monitor idle workers wait on. PostRequest enqueues and pulses, Run dequeues and calls
 * outside the lock, and Start and Stop flip the running flag both loops check. Start must come
 * before any post.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Threading
{
    /// <summary>
    /// Runs posted callbacks on threads of its own, each in a single-threaded apartment and named
    /// after the pool. Start starts the fewest threads; a post finding every thread busy adds one,
    /// up to the most. Stop lets the running callbacks end and ends the threads; callbacks that
    /// have not started by then are dropped.
    /// </summary>
    public class STAThreadPool
    {
        private static readonly ILog s_log = LogProvider.GetLogger(typeof(STAThreadPool));

        private readonly int m_minThreads;
        private readonly int m_maxThreads;
        private readonly string m_name;
        /// <summary>
        /// The thread list, idle count and running flag are read and written only under
        /// lock(m_requests).
        /// </summary>
        private readonly Queue<KeyValuePair<WaitCallback, object>> m_requests = new Queue<KeyValuePair<WaitCallback, object>>();
        private readonly List<Thread> m_threads = new List<Thread>();
        /// <summary>
        /// Threads now waiting for work; PostRequest compares it with the queue length to decide
        /// whether to add a thread.
        /// </summary>
        private int m_idleThreads;
        private bool m_running;

        public STAThreadPool(int minThreads, int maxThreads, string name)
        {
            m_minThreads = minThreads;
            m_maxThreads = maxThreads;
            m_name = name;
        }

        public void Start()
        {
            lock (m_requests)
            {
                m_running = true;
                while (m_threads.Count < m_minThreads)
                    AddThread();
            }
        }

        public void Stop()
        {
            Thread[] threads;
            lock (m_requests)
            {
                m_running = false;
                // Queued callbacks are dropped, and PulseAll wakes every waiting thread so it sees
                // the cleared flag and returns.
                m_requests.Clear();
                Monitor.PulseAll(m_requests);
                threads = m_threads.ToArray();
                m_threads.Clear();
            }
            // Joining happens after the lock is released because each thread needs that lock to
            // leave Run; a thread inside a callback finishes it first. The current thread is
            // skipped so Stop called from a callback doesn't wait on itself.
            foreach (Thread thread in threads)
            {
                if (thread != Thread.CurrentThread)
                    thread.Join();
            }
        }

        public void PostRequest(WaitCallback callback, object state)
        {
            Validate.IsNotNull(callback, "callback");
            lock (m_requests)
            {
                if (!m_running)
                    throw new InvalidOperationException("The thread pool '" + m_name + "' is not started.");
                m_requests.Enqueue(new KeyValuePair<WaitCallback, object>(callback, state));
                // Example: with limits 1 and 3 and the only thread busy, a post leaves one request
                // and no idle thread, so a second thread is added.
                if (m_idleThreads < m_requests.Count && m_threads.Count < m_maxThreads)
                    AddThread();
                Monitor.Pulse(m_requests);
            }
        }

        private void AddThread()
        {
            Thread thread = new Thread(Run);
            thread.Name = m_name;
            thread.IsBackground = true;
            // The apartment must be set before Start; background threads don't keep the process
            // alive.
            thread.SetApartmentState(ApartmentState.STA);
            m_threads.Add(thread);
            thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<WaitCallback, object> request;
                lock (m_requests)
                {
                    m_idleThreads++;
                    while (m_running && m_requests.Count == 0)
                        Monitor.Wait(m_requests);
                    m_idleThreads--;
                    if (!m_running)
                        return;
                    request = m_requests.Dequeue();
                }
                try
                {
                    // Running the callback outside the lock keeps posts and other workers from
                    // blocking on it.
                    request.Key(request.Value);
                }
                catch (Exception ex)
                {
                    // Catching keeps the thread serving later requests; an exception escaping a
                    // thread's method would end the process.
                    s_log.Warn("A callback of the thread pool '" + m_name + "' failed.", ex);
                }
            }
        }
    }
}
