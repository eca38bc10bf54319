/*
 * Implements a switch case that matches an incoming message by name and exposes a template
 * message's parameters as dynamic workflow parameter bindings. Template is supplied through its
 * protected setter or through an override of UpdateTemplate, which does nothing here.
 * GetPropertyDescriptors builds one descriptor per template parameter. InitializeProperties uses
 * those descriptors to create one binding per parameter, and GetPropertyType uses them to answer
 * type queries. At run time a switch calls Matches to compare the template and Message names, then
 * Prepare copies the Message parameter values into the same-named bindings. Execute closes at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Messages;
using System.Reflection;

namespace Fensanix.Foundation.Wwf.Activities {

  [Designer(typeof(ProcessMessageActivityDesigner), typeof(IDesigner))]
  public class ProcessMessageActivity : CaseActivity, IDynamicPropertyTypeProvider {
    private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    #region Dependency properties

    /// <summary>
    /// Registered ReadOnly and Metadata, hidden from the property grid but serialized as content.
    /// Its value is assigned once, in the constructor.
    /// </summary>
    public static readonly DependencyProperty ParameterBindingsProperty = DependencyProperty.Register(
       "ParameterBindings",
      typeof ( WorkflowParameterBindingCollection ),
      typeof ( ProcessMessageActivity ),
      new PropertyMetadata ( DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata, new Attribute[]
                             {
                               new BrowsableAttribute(false),
                               new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)
                             }));

    public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(Message), typeof(ProcessMessageActivity));

    #endregion Dependency properties

    /// <summary>
    /// Stays null unless Template's protected setter assigns it. A null template makes Matches fail
    /// and leaves GetPropertyDescriptors adding nothing.
    /// </summary>
    private Message m_template;

    // ===

    [System.Diagnostics.DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.Name = "ProcessMessageActivity";
    }

    // ===

    [Browsable ( true )]
    [Description ( "The message that will be matched against the template" )]
    [DesignerSerializationVisibility ( DesignerSerializationVisibility.Visible )]
    public Message Message
    {
      get
      {
        return (Message) GetValue(MessageProperty);
      }
      set
      {
        SetValue(MessageProperty, value);
      }
    }

    public ProcessMessageActivity()
    {
      s_log.Debug(".ctor -- Start");

      // The binding collection is created before InitializeComponent so that ParameterBindings is
      // never unset afterwards.
      SetReadOnlyPropertyValue(ParameterBindingsProperty, new WorkflowParameterBindingCollection(this));
      InitializeComponent();

      s_log.Debug(".ctor -- Done");
    }

    protected override void InitializeProperties()
    {
      s_log.Debug("InitializeProperties -- Start");

      // One binding is added per template parameter before base initialization runs. Hashtable
      // enumeration order is not defined, so the order of the bindings is not either.
      IDictionary parameters = new Hashtable();
      GetPropertyDescriptors(parameters);
      IDictionaryEnumerator enumerator = parameters.GetEnumerator();
      while (enumerator.MoveNext())
      {
        string parameterName = enumerator.Key as string;
        Validate.IsNotNullOrEmpty(parameterName, "parameterName");
        s_log.DebugFormat("InitializeProperties -- Adding WorkflowParameterBinding '{0}'", parameterName);
        ParameterBindings.Add(new WorkflowParameterBinding ( parameterName ));
      }

      base.InitializeProperties();

      s_log.Debug("InitializeProperties -- Start");
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public WorkflowParameterBindingCollection ParameterBindings
    {
      get
      {
        return GetValue(ParameterBindingsProperty) as WorkflowParameterBindingCollection;
      }
    }

    public AccessTypes GetAccessType(IServiceProvider serviceProvider, string propertyName)
    {
      // Every dynamic property reports read-only access, whatever its name.
      return AccessTypes.Read;
    }

    public Type GetPropertyType(IServiceProvider serviceProvider, string propertyName)
    {
      // The descriptors are rebuilt, and UpdateTemplate called, on each query. Unknown names, and
      // values that are not DynamicWorkflowPropertyDescriptor, yield null.
      Dictionary<string, object> properties = new Dictionary<string,object>();
      GetPropertyDescriptors(properties);
      if ( properties.ContainsKey(propertyName) )
      {
        DynamicWorkflowPropertyDescriptor descriptor = properties[propertyName] as DynamicWorkflowPropertyDescriptor;
        if ( null != descriptor )
        {
          return descriptor.PropertyType;
        }
      }
      return null;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    protected internal Message Template
    {
      get { return m_template; }
      protected set { m_template = value; }      
    }

    internal void GetPropertyDescriptors(IDictionary properties)
    {
      s_log.Debug("GetPropertyDescriptors -- Start");

      // Runs first so that an override can refresh Template before it is read.
      UpdateTemplate();
      Message message = Template;
      if (null == message)
      {
        s_log.Debug("GetPropertyDescriptors -- Template is null => nothing to do");
        return;
      }
      Collection<Parameter> parameters = message.Parameters;
      if (null == parameters || parameters.Count == 0)
      {
        s_log.Debug("GetPropertyDescriptors -- Template has no parameters => nothing to do");
        return;
      }
      foreach (Parameter parameter in parameters)
      {
        DynamicWorkflowPropertyDescriptor descriptor = new DynamicWorkflowPropertyDescriptor(GetType(), parameter.Name, parameter.Type);
        // IDictionary.Add throws ArgumentException on a repeated key, so two template parameters
        // sharing a Name fail here.
        properties.Add(parameter.Name, descriptor);
        s_log.DebugFormat("GetPropertyDescriptors -- Added property '{0}' of type '{1}'", parameter.Name, parameter.Type.FullName);
      }

      s_log.DebugFormat("GetPropertyDescriptors -- Done");
    }

    protected virtual void UpdateTemplate()
    {
    }

    protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
    {
      s_log.DebugFormat("Execute -- QualifiedName = {0}", QualifiedName);

      // Finishes immediately. Matching and copying of values were already done through Matches and
      // Prepare before launch.
      return ActivityExecutionStatus.Closed;
    }

    public override bool Matches(SwitchActivity switchActivity, ActivityExecutionContext context)
    {
      Message message = Message;
      if ( null == message )
      {
        s_log.Debug("Matches -- No match because the Message property is null");
        return false;
      }
      Message template = Template;
      if ( null == template )
      {
        s_log.Debug("Matches -- No match because the Template property of this activity is null");
        return false;
      }
      // Only the names are compared, with ordinal string equality. Parameters play no part in
      // matching.
      if ( template.Name != message.Name)
      {
        s_log.DebugFormat("Matches -- No match because the message names differ -- Expected: {0}; Message: {1}", template.Name, message.Name);
        return false;
      }
      s_log.DebugFormat("Matches -- Message name matches: {0}", message.Name);
      return true;
    }

    public override void Prepare(SwitchActivity switchActivity)
    {
      Message message = Message;
      if (null == message)
      {
        s_log.Warn("Prepare -- Message is null");
        return;
      }
      foreach (Parameter parameter in message.Parameters)
      {
        object value = parameter.Value;
        // Each Message parameter needs a binding of the same name, which means a parameter the
        // template does not declare has no binding.
        WorkflowParameterBinding binding = ParameterBindings[parameter.Name];
        Validate.IsNotNull(binding, "binding");
        binding.Value = parameter.Value;
        object printValue = ((null == value)? "<null>" : value);
        s_log.DebugFormat("Prepare -- Set dynamic property: {0} = {1}", parameter.Name, printValue );
      }
    }
  }
}
