/*
 * Runs the child activities of a composite workflow activity as a flowchart whose edges are the
 * Transitions collection. Execute requires exactly one StartActivity, records the qualified-name
 * prefix its siblings share, and launches it in a new execution context while subscribing to its
 * Closed event. Each time a launched child closes, OnEvent completes that child's context, copies
 * its run-time property values back onto the template child, and asks FindNextActivity for the
 * successor. A decision picks an edge by its result, a switch picks a matching case or a default,
 * and any other activity follows its first outgoing transition. The flowchart closes when a
 * FinishActivity completes or a child faults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

using Fensanix.Foundation.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Collections.ObjectModel;

namespace Fensanix.Foundation.Wwf.Activities 
{
  [Designer(typeof(FlowchartActivityDesigner), typeof(IRootDesigner))]
  [Designer(typeof(FlowchartActivityDesigner), typeof(IDesigner))]
  public class FlowchartActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>,IServiceProvider
  {
    /// <summary>
    /// Flowchart edges. Each one names its source and destination by simple Name and, for
    /// decisions, the source edge. There is no setter, so designers and serializers change the
    /// collection in place.
    /// </summary>
    private Collection<Transition> m_transitions = new Collection<Transition>();

    // ===

    private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    // ===

    public FlowchartActivity()
    {
      LogDebug(".ctor", "Start");

      InitializeComponent();

      LogDebug(".ctor", "Done");
    }

    /// <summary>
    /// Sets the default Name. CanModifyActivities is switched on only around that assignment and
    /// switched off again afterwards.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.CanModifyActivities = true;
      this.Name = "FlowchartActivity";
      this.CanModifyActivities = false;
    }

    // ===

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public Collection<Transition> Transitions
    {
      get { return m_transitions; }
    }
    /// <summary>
    /// Follows the component-model ShouldSerialize&lt;Property&gt; convention. Transitions are
    /// written only when this flowchart has no Parent, that is, when it is the root activity.
    /// </summary>
    private bool ShouldSerializeTransitions()
    {
      return Parent == null;
    }

    // ===

    protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
    {
      // Scans every direct child. A second StartActivity throws MultipleStartActivities, and
      // finding none throws NoStartActivity, so exactly one is accepted.
      Activity startActivity = null;
      foreach(Activity activity in Activities)
      {
        StartActivity tmpStartActivity = activity as StartActivity;
        if (null == tmpStartActivity)
        {
          continue;
        }
        LogDebug("Execute", "Found start activity: {0}", tmpStartActivity.Name);

        if (null != startActivity)
        {
          throw new FensanixException(FensanixErrors.MultipleStartActivities(s_log));
        }
        startActivity = tmpStartActivity;
      }

      if (null == startActivity)
      {
        throw new FensanixException(FensanixErrors.NoStartActivity(s_log));
      }

      // Strips the start activity's own Name from its QualifiedName. For example, QualifiedName
      // "A.Start" with Name "Start" gives the prefix "A.". GetDestinationActivity prepends this
      // prefix to each transition's simple destination name.
      m_childActivitiesQualifiedNamePrefix = startActivity.QualifiedName.Substring(0, startActivity.QualifiedName.Length - startActivity.Name.Length);

      LogDebug("Execute", "About to execute start activity");
      LaunchActivity(startActivity, executionContext);
      LogDebug("Execute", "Start activity executed");

      // The flowchart stays in the Executing state. It closes only when OnEvent calls
      // CloseActivity.
      return ActivityExecutionStatus.Executing;
    }

    // ===

    #region IActivityEventListener<ActivityExecutionStatusChangedEventArgs> Members

    void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
    {
      LogDebug("OnEvent", "Start");

      // Reached through the Closed subscription made in LaunchActivity. The sender serves as the
      // flowchart's own context for completing the child context, closing, and launching the
      // successor.
      ActivityExecutionContext context = sender as ActivityExecutionContext;
      Activity finishedActivity = e.Activity;

      LogDebug("OnEvent", "Finished Activity = {0}", finishedActivity.QualifiedName);

      // Unsubscribe
      finishedActivity.UnregisterForStatusChange(Activity.ClosedEvent, this);

      // Dispose the execution context of the finished activity
      ActivityExecutionContextManager executionContextManager = context.ExecutionContextManager;
      // The finished child's context is completed before any successor is launched, so every step
      // runs in the fresh context that LaunchActivity creates for it.
      executionContextManager.CompleteExecutionContext(executionContextManager.GetExecutionContext(finishedActivity));

      // A faulted child closes the whole flowchart at once. Its properties are not recovered and
      // no transition is followed.
      if (ActivityExecutionResult.Faulted == e.ExecutionResult)
      {
        s_log.ErrorFormat("OnEvent -- An error occured while executing activity '{0}'", finishedActivity.QualifiedName);
        context.CloseActivity();
        return;
      }

      // Must run before FindNextActivity. Successors are looked up by name among the template
      // children and launched from them, so run-time values have to be written back to those
      // templates first.
      RecoverProperties(finishedActivity);

      // Null comes back only after a FinishActivity. Every other dead end throws inside
      // FindNextActivity.
      Activity nextActivity = FindNextActivity(finishedActivity, context);
      if (null == nextActivity)
      {
        LogDebug("OnEvent", "No next activity found, about to close execution context");
        context.CloseActivity();
      }
      else
      {
        LogDebug("OnEvent", "Found next Activity: {0}; About to launch this activity.", nextActivity.QualifiedName);
        LaunchActivity(nextActivity, context);
        LogDebug("OnEvent", "Launched activity {0}", nextActivity.QualifiedName);
      }

      LogDebug("OnEvent", "Done");
    }

    // ===

    private void RecoverProperties(Activity activityClone)
    {
      LogDebug("RecoverProperties", "Start");

      Validate.IsNotNull(activityClone, "activityClone");
      // The clone and its template share a QualifiedName, which is how the template is found.
      // Every public instance property of the clone's runtime type is then compared and copied.
      Activity originalActivity = GetActivityByName(activityClone.QualifiedName, false);
      Validate.IsNotNull(originalActivity, "originalActivity");

      LogDebug("RecoverProperties", "About to recover properties for activity {0}", activityClone.QualifiedName);

      Type type = activityClone.GetType();
      PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
      int numRecovered = 0;
      int numFailed = 0;
      int numSkipped = 0;
      foreach (PropertyInfo property in properties)
      {
        // Binding collections are merged entry by entry rather than replaced. A source binding
        // whose Value is data-bound is left alone, and a name missing from the template collection
        // is skipped. These entries are not counted in the tallies.
        if (property.PropertyType == typeof(WorkflowParameterBindingCollection))
        {
          WorkflowParameterBindingCollection sourceParameterBindingCollection = (WorkflowParameterBindingCollection)property.GetValue(activityClone, null);
          WorkflowParameterBindingCollection targetParameterBindingCollection = (WorkflowParameterBindingCollection)property.GetValue(originalActivity, null);
          foreach (WorkflowParameterBinding sourceParameterBinding in sourceParameterBindingCollection)
          {
            if (sourceParameterBinding.IsBindingSet(WorkflowParameterBinding.ValueProperty))
            {
              LogDebug("RecoverProperties", "Skipped ParameterBindings[{0}]: binding is set", sourceParameterBinding.ParameterName);
            }
            else if (!targetParameterBindingCollection.Contains(sourceParameterBinding.ParameterName))
            {
              LogDebug("RecoverProperties", "Skipped ParameterBindings[{0}]: not present in source collection", sourceParameterBinding.ParameterName);
            }
            else
            {
              targetParameterBindingCollection[sourceParameterBinding.ParameterName].Value = sourceParameterBinding.Value;
              LogDebug("RecoverProperties", "Recovered ParameterBindings[{0}]", sourceParameterBinding.ParameterName);
            }
          }
        }
        else if (!property.CanRead || !property.CanWrite)
        {
          LogDebug("RecoverProperties", "Skipped property '{0}': Not readable or writable", property.Name);
          numSkipped++;
          continue;
        }
        else
        {
          object cloneValue = property.GetValue(activityClone, null);
          object originalValue = property.GetValue(originalActivity, null);
          // object.Equals treats two nulls as equal, so a property that is null on both sides is
          // skipped.
          if (object.Equals(cloneValue, originalValue))
          {
            LogDebug("RecoverProperties", "Skipped property '{0}': Values are equal", property.Name);
            numSkipped++;
            continue;
          }
          else if (originalActivity is ConditionCaseActivity && property.Name.Equals("Condition"))
          {
            if ( s_log.IsDebugEnabled )
            {
            LogDebug("RecoverProperties", "Skipped property '{0}': The property 'Condition' of activity '{1}' of type '{2}' can not be set.", property.Name, originalActivity.Name, originalActivity.GetType());
            }
            numSkipped++;
            continue;
          }
          else
          {
            // Reflection wraps setter exceptions in TargetInvocationException. An inner
            // InvalidOperationException is tallied as skipped, and any other failure is tallied as
            // failed. Neither one stops the loop.
            try
            {
              property.SetValue(originalActivity, cloneValue, null);
              LogDebug("RecoverProperties", "Recovered property '{0}'", property.Name);
              numRecovered++;
            }
            catch (TargetInvocationException tie)
            {
              if ((tie.InnerException != null) && (tie.InnerException is InvalidOperationException))
              {
                s_log.DebugFormat("RecoverProperties -- Can not set property '{0}' at runtime. This will be skipped. -- Exception: {1}", property.Name, tie.InnerException);
                numSkipped++;
              }
              else
              {
                s_log.WarnFormat("RecoverProperties -- Failed to set property '{0}' -- Exception: {1}", property.Name, tie);
                numFailed++;
              }
            }
            catch (Exception exception)
            {
              s_log.WarnFormat("RecoverProperties -- Failed to set property '{0}' -- Exception: {1}", property.Name, exception);
              numFailed++;
            }
          }
        }
      }

      LogDebug("RecoverProperties", "Done -- #Recovered = {0}; #Skipped = {1}; #Failed = {2};", numRecovered, numSkipped, numFailed);
    }

    private void LaunchActivity(Activity activity, ActivityExecutionContext context)
    {
      // The context manager creates the context from this activity. The activity held by that
      // context is what later reaches OnEvent as e.Activity and is then treated as the clone in
      // RecoverProperties.
      Validate.IsNotNull(activity, "activity");
      Validate.IsNotNull(context, "context");
      LogDebug("LaunchActivity", "Start -- About to launch activity {0}", activity.QualifiedName);

      // create an execution context
      ActivityExecutionContext executionContext = context.ExecutionContextManager.CreateExecutionContext(activity);
      // subscribe for a close event
      executionContext.Activity.RegisterForStatusChange(Activity.ClosedEvent, this);
      // launch the activity to execute
      executionContext.ExecuteActivity(executionContext.Activity);

      LogDebug("LaunchActivity", "Done");
    }

    // ===

    private Activity FindNextActivity(Activity finishedActivity, ActivityExecutionContext executionContext)
    {
      Validate.IsNotNull(finishedActivity, "finishedActivity");
      LogDebug("FindNextActivity", "Start -- Searching activity succeeding to {0}", finishedActivity.QualifiedName);

      // FinishActivity is tested first, so a finish activity needs no outgoing transition.
      FinishActivity finishActivity = finishedActivity as FinishActivity;
      if (null != finishActivity)
      {
        LogDebug("FindNextActivity", "Finished activity is a FinishActivity -- Valid workflow end detected -- returning null");
        return null;
      }

      ReadOnlyCollection<Transition> transitions = GetOutgoingTransitions(finishedActivity);
      // Any other activity without an outgoing transition throws LastActivityNoFinishActivity.
      if (null == transitions || transitions.Count == 0)
      {
        throw new FensanixException(FensanixErrors.LastActivityNoFinishActivity(s_log, finishedActivity.QualifiedName));
      }
      DecisionActivity decisionActivity = null;
      SwitchActivity switchActivity = null;
      Activity nextActivity = null;

      // Result selects TrueEdge or FalseEdge, and the first transition leaving on that edge wins.
      // For example, Result false with FalseEdge Right takes the first transition whose
      // SourceActivityEdge is Right. If no transition matches, nextActivity stays null when it
      // reaches the final check.
      if (null != (decisionActivity = finishedActivity as DecisionActivity))
      {
        bool result = decisionActivity.Result;
        string text = result ? decisionActivity.TrueText : decisionActivity.FalseText;
        DesignerEdges edge = result ? decisionActivity.TrueEdge : decisionActivity.FalseEdge;
        LogDebug("FindNextActivity", "DecisionActivity, result = '{0} ({1})' => Need to take edge '{2}'", result, text, edge);

        foreach ( Transition transition in transitions )
        {
          if ( transition.SourceActivityEdge == edge )
          {
            nextActivity = GetDestinationActivity(transition);
            break;
          }
        }
      }
      else if (null != (switchActivity = finishedActivity as SwitchActivity))
      {
        // Transitions are visited in order. The first CaseActivity whose Matches returns true ends
        // the search. The first DefaultActivity seen is kept as a fallback, destinations not found
        // by name are skipped, and other activity types are ignored.
        LogDebug("FindNextActivity", "SwitchActivity -- Looking for matching CaseActivity or DefaultActivity");
        CaseActivity matchingCaseActivity = null;
        DefaultActivity defaultActivity = null;
        foreach (Transition transition in transitions)
        {
          Activity destinationActivity = GetDestinationActivity(transition);
          if (null == destinationActivity)
          {
            continue;
          }

          CaseActivity caseActivity = null;
          if (null != (caseActivity = destinationActivity as CaseActivity))
          {
            LogDebug("FindNextActivity", "SwitchActivity -- Found succeeding CaseActivity: {0} -- About to match", caseActivity.QualifiedName);
            if (caseActivity.Matches(switchActivity, executionContext))
            {
              LogDebug("FindNextActivity", "SwitchActivity -- CaseActivity '{0}' matches SwitchActivity '{1}' -- Stop searching", caseActivity.QualifiedName, switchActivity.QualifiedName);
              matchingCaseActivity = caseActivity;
              break;
            }
            else
            {
              LogDebug("FindNextActivity", "SwitchActivity -- CaseActivity '{0}' does not match SwitchActivity '{1}' -- Continue searching", caseActivity.QualifiedName, switchActivity.QualifiedName);
            }
          }
          else if (null == defaultActivity)
          {
            defaultActivity = destinationActivity as DefaultActivity;
            if (null != defaultActivity)
            {
              LogDebug("FindNextActivity", "SwitchActivity -- Found DefaultActivity: {0} -- Keeping it for later reference", defaultActivity.QualifiedName);
            }
          }
        }

        // Found a matching CaseActivity?
        if (null != matchingCaseActivity)
        {
          LogDebug("FindNextActivity", "SwitchActivity -- About to prepare matching CaseActivity");
          // Prepare runs on the template case before LaunchActivity creates its context, so any
          // values it sets are already in place when the case executes.
          matchingCaseActivity.Prepare(switchActivity);
          LogDebug("FindNextActivity", "SwitchActivity -- Matching CaseActivity prepared -- Ready to be executed");
          nextActivity = matchingCaseActivity;
        }
        else if (null != defaultActivity)
        {
          LogDebug("FindNextActivity", "SwitchActivity -- Found no matching CaseActivity -- Taking DefaultActivity as next activity to execute");
          nextActivity = defaultActivity;
        }
        else
        {
          // When there is neither a matching case nor a default, FoundNoSuccessorForSwitchActivity
          // is thrown.
          throw new FensanixException(FensanixErrors.FoundNoSuccessorForSwitchActivity(s_log, switchActivity.QualifiedName));
        }
      }
      else
      {
        LogDebug("FindNextActivity", "No special activity => taking first found outgoing transition");
        // Only the first outgoing transition, in Transitions order, is followed. Any further
        // outgoing transitions from this activity are ignored.
        nextActivity = GetDestinationActivity(transitions[0]);
      }

      Validate.IsNotNull(nextActivity, "nextActivity");
      LogDebug("FindNextActivity", "Done -- Next activity: {0}", nextActivity.QualifiedName);
      return nextActivity;
    }

    internal ReadOnlyCollection<Transition> GetOutgoingTransitions(Activity activity)
    {
      // Matches the simple Name against SourceActivityName and keeps the Transitions order. When
      // nothing matches, the result is an empty collection rather than null.
      List<Transition> transitions = new List<Transition>();
      if (null != Transitions)
      {
        foreach(Transition transition in Transitions)
        {
          if ( transition.SourceActivityName == activity.Name ) 
            transitions.Add(transition);
        }
      }
      return transitions.AsReadOnly();
    }

    // ===

    private void LogDebug(string methodName, string message)
    {
      // In design mode a placeholder is shown instead of the workflow instance id.
      string id = (DesignMode ? "{DESIGN MODE}" : WorkflowInstanceId.ToString());
      s_log.DebugFormat("WF ID {0} -- {1} -- {2}", id, methodName, message);
    }

    private void LogDebug(string methodName, string format, params object[] parameters)
    {
      // The formatting overload returns early when debug logging is off, which avoids
      // String.Format. The formatting uses the invariant culture, and the plain overload leaves
      // level filtering to the logger.
      if ( ! s_log.IsDebugEnabled ) return;
      LogDebug(methodName, String.Format(CultureInfo.InvariantCulture, format, parameters));
    }

    // ===

    private Activity GetDestinationActivity(Transition transition)
    {
      Validate.IsNotNull(transition, "transition");
      Validate.IsNotNullOrEmpty(transition.DestinationActivityName, "transition.DestinationActivityName");

      // With prefix "A." and destination "Case1", the lookup name is "A.Case1". A lookup that
      // fails returns null: the switch branch skips such destinations, and the other branches
      // carry the null to the final check.
      string name = m_childActivitiesQualifiedNamePrefix + transition.DestinationActivityName;
      LogDebug("GetDestinationActivity", "Looking for activity '{0}'", name);
      Activity activity = GetActivityByName(name);
      if ( null == activity )
      {
        LogDebug("GetDestinationActivity", "Activity '{0}' not found...", name);
      }
      else
      {
        LogDebug("GetDestinationActivity", "Activity '{0}' found", name);
      }
      return activity;
    }

    /// <summary>
    /// Supplies no services. Every request returns null.
    /// </summary>
    public object GetService ( System.Type serviceType )
    {
      return null;
    }

    #endregion

    /// <summary>
    /// Assigned in Execute. C# concatenation treats null as empty, so before Execute runs a lookup
    /// would use the bare destination name.
    /// </summary>
    private string m_childActivitiesQualifiedNamePrefix;
  }
}
