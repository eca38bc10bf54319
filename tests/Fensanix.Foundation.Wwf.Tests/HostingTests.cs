/*
 * Tests the hosting services of the workflow runtime: the STA scheduler, the dummy persistence
 * service and the error factories. Two nested subclasses expose protected members of the scheduler
 * and the persistence service, so tests can call them directly as the runtime would, without
 * starting a runtime. RecordingLog keeps only the formatted error lines, which lets the last test
 * check what each error factory wrote. The first and third tests instead run small flowcharts
 * through TestHost and wait for them to complete or go idle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.ComponentModel;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Wwf.Activities;
using Fensanix.Foundation.Wwf.Runtime.Hosting;
using Xunit;

namespace Fensanix.Foundation.Wwf.Tests
{
    public class HostingTests
    {
        /// <summary>
        /// Calls the scheduler as the runtime does.
        /// </summary>
        public class Scheduler : STAThreadWorkflowSchedulerService
        {
            public void Run() { Start(); }
            public void Halt() { Stop(); }
            /// <summary>
            /// Each call passes a fresh instance id, since these tests identify timers only by
            /// timerId, and Drop cancels by that same timerId.
            /// </summary>
            public void At(WaitCallback callback, DateTime whenUtc, Guid timerId) { Schedule(callback, Guid.NewGuid(), whenUtc, timerId); }
            public void Drop(Guid timerId) { Cancel(timerId); }
        }

        /// <summary>
        /// Calls the persistence service as the runtime does.
        /// </summary>
        public class Persistence : DummyPersistenceService
        {
            public bool Unloads(Activity activity) { return UnloadOnIdle(activity); }
            /// <summary>
            /// The second argument of SaveWorkflowInstanceState is the unlock flag, passed as true;
            /// Load, LoadScope and SaveScope use fresh ids and empty activities because the test
            /// only checks that they throw.
            /// </summary>
            public void Save(Activity activity) { SaveWorkflowInstanceState(activity, true); }
            public void Load() { LoadWorkflowInstanceState(Guid.NewGuid()); }
            public void LoadScope() { LoadCompletedContextActivity(Guid.NewGuid(), new Activity()); }
            public void SaveScope() { SaveCompletedContextActivity(new Activity()); }
        }

        /// <summary>
        /// Every member is a no-op except ErrorFormat, which formats its arguments and stores the
        /// line in Errors; debug logging reports as disabled.
        /// </summary>
        public class RecordingLog : ILog
        {
            public readonly List<string> Errors = new List<string>();
            public bool IsDebugEnabled { get { return false; } }
            public void Debug(object message) { }
            public void DebugFormat(string format, params object[] args) { }
            public void Info(object message) { }
            public void InfoFormat(string format, params object[] args) { }
            public void Warn(object message) { }
            public void Warn(object message, Exception exception) { }
            public void WarnFormat(string format, params object[] args) { }
            public void ErrorFormat(string format, params object[] args) { Errors.Add(string.Format(format, args)); }
        }

        [Fact]
        public void WorkflowCallbacksRunOnTheSchedulersStaThreadsUntilTheRuntimeStops()
        {
            Thread thread = null;
            // The probe stores the thread it runs on, and Run waits for the workflow to end, so
            // thread is set before the asserts read it.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new ProbeActivity("Probe", context => thread = Thread.CurrentThread), new FinishActivity()).Chain("Start", "Probe", "Finish")))
            {
                host.AssertCompleted();
                Assert.Equal(ApartmentState.STA, thread.GetApartmentState());
                Assert.Equal("STAThreadWorkflowSchedulerService", thread.Name);
            }
            // Disposing the host disposes the runtime; the test expects the scheduler's thread to
            // have ended by then, without any extra wait.
            Assert.False(thread.IsAlive);
        }

        [Fact]
        public void TimersPostWhenDueAtOnceWhenOverdueAndNeverWhenCancelledOrStopped()
        {
            Scheduler scheduler = new Scheduler();
            scheduler.Run();
            ManualResetEvent due = new ManualResetEvent(false), overdue = new ManualResetEvent(false), cancelled = new ManualResetEvent(false), stopped = new ManualResetEvent(false);
            Guid cancelledId = Guid.NewGuid();
            // Three timers: one due in 400 ms, one already a second overdue, and one due in 300 ms
            // that is cancelled at once.
            scheduler.At(state => due.Set(), DateTime.UtcNow.AddMilliseconds(400), Guid.NewGuid());
            scheduler.At(state => overdue.Set(), DateTime.UtcNow.AddSeconds(-1), Guid.NewGuid());
            scheduler.At(state => cancelled.Set(), DateTime.UtcNow.AddMilliseconds(300), cancelledId);
            scheduler.Drop(cancelledId);
            // The overdue timer must fire within 2 s, and at that moment the 400 ms timer must not
            // have fired yet, so the overdue one was posted right away.
            Assert.True(overdue.WaitOne(2000));
            Assert.False(due.WaitOne(0));
            Assert.True(due.WaitOne(5000));
            // Timers scheduled while earlier ones fire each post once.
            int posted = 0;
            // Adds 20,000 timers each due 1 ms out while earlier ones are already firing;
            // Interlocked keeps the count exact because the callbacks run on the scheduler's
            // thread.
            for (int i = 0; i < 20000; i++)
                scheduler.At(state => Interlocked.Increment(ref posted), DateTime.UtcNow.AddMilliseconds(1), Guid.NewGuid());
            // Polls at most 100 times every 100 ms, about 10 s, until all 20,000 callbacks have
            // counted.
            for (int i = 0; i < 100 && posted < 20000; i++)
                Thread.Sleep(100);
            Assert.Equal(20000, posted);
            // One timer due in 300 ms and one due in 60 days, both scheduled just before the
            // scheduler stops.
            scheduler.At(state => stopped.Set(), DateTime.UtcNow.AddMilliseconds(300), Guid.NewGuid());
            scheduler.At(state => stopped.Set(), DateTime.UtcNow.AddDays(60), Guid.NewGuid());
            scheduler.Halt();
            // WaitAny must time out after 800 ms. The events stay set once signalled, so this also
            // catches the dropped timer if it fired at any earlier point, as well as either timer
            // added before Halt.
            Assert.False(WaitHandle.WaitAny(new WaitHandle[] { cancelled, stopped }, 800) != WaitHandle.WaitTimeout);
            // A null callback is refused with ArgumentNullException even after the scheduler has
            // stopped.
            Assert.Throws<ArgumentNullException>(() => scheduler.At(null, DateTime.UtcNow, Guid.NewGuid()));
        }

        [Fact]
        public void IdleInstancesStayInMemoryUntilTheirMessageArrives()
        {
            using (TestHost host = new TestHost())
            {
                host.Start(f => f.Steps(new StartActivity(), new WaitForMessageActivity(), new FinishActivity()).Chain("Start", "WaitForMessage", "Finish"));
                // The instance must go idle within 5 s while still not completed, so it is waiting
                // for its message rather than finishing.
                Assert.True(host.Idled.WaitOne(5000));
                Assert.False(host.Completed);
                // The message is addressed to the idle instance's id, and the test expects it to
                // carry the flow through to Finish.
                host.Messages.SendMessageToWorkflow(host.Instance.InstanceId, TestHost.Message("Wake"));
                host.WaitForEnd().AssertCompleted();
            }
        }

        [Fact]
        public void DummyPersistenceSavesNothingAndRefusesEveryLoad()
        {
            Persistence persistence = new Persistence();
            // UnloadOnIdle answers false, so the runtime keeps idle instances in memory, which the
            // previous test relies on.
            Assert.False(persistence.Unloads(new Activity()));
            persistence.Save(new Activity());
            Assert.Throws<NotSupportedException>(() => persistence.Load());
            Assert.Throws<NotSupportedException>(() => persistence.LoadScope());
            Assert.Throws<NotSupportedException>(() => persistence.SaveScope());
        }

        [Fact]
        public void EachErrorFactoryLogsItsCodeWithItsMessageFilledIn()
        {
            RecordingLog log = new RecordingLog();
            Guid id = Guid.NewGuid();
            FensanixError[] errors =
            {
                FensanixErrors.NoStartActivity(log),
                FensanixErrors.MultipleStartActivities(log),
                FensanixErrors.ExpectedServiceNotAvailable(log, typeof(Version)),
                FensanixErrors.LastActivityNoFinishActivity(log, "Step1"),
                FensanixErrors.FoundNoSuccessorForSwitchActivity(log, "Switch1"),
                FensanixErrors.ExceptionInWorkflow(log, "Flow1", id, new InvalidOperationException("Boom")),
            };
            // The codes run from 20000 to 20005 in the order the factories are listed.
            Assert.Equal(new[] { 20000, 20001, 20002, 20003, 20004, 20005 }, Array.ConvertAll(errors, error => error.Code));
            Assert.Contains("System.Version", errors[2].Message);
            Assert.Contains("'Step1'", errors[3].Message);
            Assert.Contains("'Switch1'", errors[4].Message);
            // The exception appears in the message in its ToString form, type name, colon, then
            // text.
            Assert.Contains("'Flow1' with ID '" + id + "'. The exception is: 'System.InvalidOperationException: Boom", errors[5].Message);
            Assert.Equal(6, log.Errors.Count);
            // Each factory writes exactly one error line, six in all, and that line contains both
            // its code and its filled-in message.
            Assert.All(errors, error => Assert.Contains(log.Errors, line => line.Contains(error.Code.ToString()) && line.Contains(error.Message)));
        }
    }
}
