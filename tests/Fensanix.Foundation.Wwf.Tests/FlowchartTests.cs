/*
 * Runs small flowcharts in a TestHost and checks the path taken: which probe steps ran and in what
 * order, whether the workflow completed, and the error code or exception it terminated with. Each
 * test builds its flowchart from steps and transitions by name, with Chain linking a run of names
 * and Connect linking two. The helper activities below fix a decision's result, a case's match or
 * a condition's outcome. The probes fill m_ran, and since xUnit gives each test a fresh instance,
 * it starts empty.
 */
using System;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Wwf.Activities;
using Xunit;
using static Fensanix.Foundation.Wwf.Tests.TestFlowchart;

namespace Fensanix.Foundation.Wwf.Tests
{
    public class FlowchartTests
    {
        /// <summary>
        /// Sets Result to the value given to the constructor and closes at once; the name Decide
        /// lets transitions refer to it.
        /// </summary>
        public class Decide : DecisionActivity
        {
            private readonly bool m_result;

            public Decide(bool result)
            {
                m_result = result;
                Name = "Decide";
            }

            protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
            {
                Result = m_result;
                return ActivityExecutionStatus.Closed;
            }
        }

        /// <summary>
        /// Matches gives a fixed answer, and Prepare only records that it ran, so a test can see
        /// which cases the switch prepared.
        /// </summary>
        public class TestCase : CaseActivity
        {
            private readonly bool m_matches;
            public bool Prepared;

            public TestCase(string name, bool matches)
            {
                Name = name;
                m_matches = matches;
            }

            public override bool Matches(SwitchActivity switchActivity, ActivityExecutionContext context)
            {
                return m_matches;
            }

            public override void Prepare(SwitchActivity switchActivity)
            {
                Prepared = true;
            }
        }

        /// <summary>
        /// Evaluate ignores the activity and provider and returns whatever the delegate gives, or
        /// lets its exception out.
        /// </summary>
        public class TestCondition : ActivityCondition
        {
            private readonly Func<bool> m_evaluate;

            public TestCondition(Func<bool> evaluate)
            {
                m_evaluate = evaluate;
            }

            public override bool Evaluate(Activity activity, IServiceProvider provider)
            {
                return m_evaluate();
            }
        }

        private readonly List<string> m_ran = new List<string>();

        private ProbeActivity Probe(string name)
        {
            return new ProbeActivity(name, context =>
            {
                // Each step runs in an execution context of its own.
                Assert.Same(context, context.ExecutionContextManager.GetExecutionContext(context.Activity));
                m_ran.Add(name);
            });
        }

        [Fact]
        public void OneStartRunsEachStepInItsOwnContextAlongTheFirstTransitionToFinish()
        {
            // Steps are listed with B first, yet A runs before B, so order comes from the
            // transitions. A has transitions to B and, added later, to Skipped, and only the first
            // is followed.
            using (TestHost host = new TestHost().Run(f => f.Steps(Probe("B"), new StartActivity(), Probe("A"), Probe("Skipped"), new FinishActivity())
                .Chain("Start", "A", "B", "Finish").Connect("A", "Skipped")))
            {
                host.AssertCompleted();
                Assert.Equal(new[] { "A", "B" }, m_ran);
            }
        }

        [Theory]
        [InlineData(true, "Yes")]
        [InlineData(false, "No")]
        public void DecisionFollowsTheTransitionLeavingTheEdgeOfItsResult(bool result, string expected)
        {
            // With result true the Bottom edge leads to Yes, and with false the Right edge leads
            // to No; either way exactly one probe runs.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new Decide(result), Probe("No"), Probe("Yes"), new FinishActivity())
                .Chain("Start", "Decide").Connect("Decide", "No", DesignerEdges.Right).Connect("Decide", "Yes", DesignerEdges.Bottom)
                .Connect("Yes", "Finish").Connect("No", "Finish")))
            {
                host.AssertCompleted();
                Assert.Equal(new[] { expected }, m_ran);
            }
        }

        [Fact]
        public void SwitchPreparesAndRunsTheFirstMatchingCaseInTransitionOrder()
        {
            TestCase second = new TestCase("Second", true);
            TestCase unmatched = new TestCase("Unmatched", false);
            ConditionCaseActivity first = Named(new ConditionCaseActivity(), "First");
            first.Condition = new TestCondition(() => true);
            ConditionCaseActivity noCondition = Named(new ConditionCaseActivity(), "NoCondition");
            ConditionCaseActivity throwing = Named(new ConditionCaseActivity(), "Throwing");
            throwing.Condition = new TestCondition(() => { throw new InvalidOperationException(); });
            // Transitions leave the switch to DefaultActivity, Unmatched, NoCondition, Throwing,
            // First and Second, in that order. Only AfterFirst runs and the workflow completes, so
            // a case with no condition and a case whose condition throws are passed over rather
            // than failing. The default is skipped though linked first, and Second, after the
            // first match, is never prepared.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new SwitchActivity(), new DefaultActivity(), unmatched, noCondition, throwing, first, second, Probe("AfterFirst"), new FinishActivity())
                .Chain("Start", "Switch").Chain("Switch", "DefaultActivity").Chain("Switch", "Unmatched").Chain("Switch", "NoCondition")
                .Chain("Switch", "Throwing").Chain("Switch", "First").Chain("Switch", "Second").Chain("First", "AfterFirst", "Finish")))
            {
                host.AssertCompleted();
                Assert.Equal(new[] { "AfterFirst" }, m_ran);
                Assert.False(second.Prepared);
            }
        }

        [Fact]
        public void SwitchWithoutMatchTakesDefaultElseFailsWith20004()
        {
            TestCase matching = new TestCase("Matching", true);
            // Matching would match but has no transition from the switch, so it is never prepared;
            // since Unmatched fails, the default leads on to AfterDefault.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new SwitchActivity(), new TestCase("Unmatched", false), new DefaultActivity(), matching, Probe("AfterDefault"), new FinishActivity())
                .Chain("Start", "Switch").Chain("Switch", "Unmatched").Chain("Switch", "DefaultActivity").Chain("DefaultActivity", "AfterDefault", "Finish").Chain("Matching", "Finish")))
            {
                host.AssertCompleted();
                Assert.Equal(new[] { "AfterDefault" }, m_ran);
                Assert.False(matching.Prepared);
            }
            // Without a default, a switch that matches nothing terminates the workflow with 20004.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new SwitchActivity(), new TestCase("Unmatched", false), new FinishActivity())
                .Chain("Start", "Switch", "Unmatched", "Finish")))
                Assert.Equal(20004, host.ErrorCode);
        }

        [Fact]
        public void StepsThatOnlyCloseLetTheFlowchartGoOn()
        {
            ConditionCaseActivity always = Named(new ConditionCaseActivity(), "Case");
            always.Condition = new TestCondition(() => true);
            // The note, switch and case steps close without work of their own, and the flow still
            // reaches Finish.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new NoteActivity(), new SwitchActivity(), always, new FinishActivity(), new DefaultActivity())
                .Chain("Start", "NoteActivity", "Switch", "Case", "Finish").Chain("Switch", "DefaultActivity", "Finish")))
                host.AssertCompleted();
        }

        /// <summary>
        /// Each row is an error code and a flowchart: no Start step gives 20000, two Start steps
        /// give 20001, and a path from Start that stops at a step with no transition out, never
        /// reaching Finish, gives 20003.
        /// </summary>
        public static IEnumerable<object[]> BrokenFlowcharts()
        {
            yield return new object[] { 20000, (Action<TestFlowchart>)(f => f.Steps(new NoteActivity(), new FinishActivity()).Chain("NoteActivity", "Finish")) };
            yield return new object[] { 20001, (Action<TestFlowchart>)(f => f.Steps(new StartActivity(), Named(new StartActivity(), "Again"), new FinishActivity()).Chain("Start", "Finish").Chain("Again", "Finish")) };
            yield return new object[] { 20003, (Action<TestFlowchart>)(f => f.Steps(new StartActivity(), new NoteActivity(), new FinishActivity()).Chain("Start", "NoteActivity")) };
        }

        [Theory]
        [MemberData(nameof(BrokenFlowcharts))]
        public void BrokenFlowchartTerminatesTheWorkflowWithItsCode(int code, Action<TestFlowchart> build)
        {
            using (TestHost host = new TestHost().Run(build))
                Assert.Equal(code, host.ErrorCode);
        }

        [Fact]
        public void FaultedStepTerminatesTheWorkflowWithItsException()
        {
            InvalidOperationException fault = new InvalidOperationException("step failed");
            // The fault object itself must reach host.Error, and After never runs; Fails is a
            // plain ProbeActivity, not one made by Probe, so it records nothing either.
            using (TestHost host = new TestHost().Run(f => f.Steps(new StartActivity(), new ProbeActivity("Fails", context => { throw fault; }), Probe("After"), new FinishActivity())
                .Chain("Start", "Fails", "After", "Finish")))
            {
                Assert.Same(fault, host.Error);
                Assert.Empty(m_ran);
            }
        }
    }
}
