/*
 * Lets a workflow activity expose properties that are declared at design time rather than compiled
 * in. A subclass overrides GetPropertyDescriptors to supply descriptors keyed by property name.
 * The designer merges those descriptors into the property grid, and GetPropertyType answers type
 * queries from the same list. InitializeProperties creates one named parameter binding per
 * descriptor, giving each value a place to be stored, and the designer refreshes type information
 * after every change so the list is rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;

using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class DynamicPropertyActivityDesigner : BaseActivityDesigner
    {
        protected override void PreFilterProperties(IDictionary properties)
        {
            // The base filter runs first, then the activity adds its dynamic descriptors into the
            // same dictionary, so they appear next to the ordinary properties.
            base.PreFilterProperties(properties);

            DynamicPropertyActivity activity = Activity as DynamicPropertyActivity;
            activity.GetPropertyDescriptors(properties);
        }


        protected override void OnActivityChanged(ActivityChangedEventArgs e)
        {
            base.OnActivityChanged(e);
            // Refresh discards cached type information for the activity, so the next property
            // query runs PreFilterProperties again and picks up added or removed declarations.
            TypeDescriptor.Refresh(e.Activity);
        }
    }

    [Designer(typeof(DynamicPropertyActivityDesigner), typeof(IDesigner))]
    public class DynamicPropertyActivity : BaseActivity, IDynamicPropertyTypeProvider
    {
        private static readonly ILog s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly DependencyProperty ParameterBindingsProperty = DependencyProperty.Register("ParameterBindings", typeof(WorkflowParameterBindingCollection), typeof(DynamicPropertyActivity), new PropertyMetadata(DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata, new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content) }));

        public DynamicPropertyActivity()
            : base()
        {
            this.SetReadOnlyPropertyValue(ParameterBindingsProperty, new WorkflowParameterBindingCollection(this));

            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "DynamicPropertyActivity";
        }
        #region IDynamicPropertyTypeProvider Members

        public AccessTypes GetAccessType(IServiceProvider serviceProvider, string propertyName)
        {
            // Every dynamic property is reported as read-only, whatever its name.
            return AccessTypes.Read;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public WorkflowParameterBindingCollection ParameterBindings
        {
            get { return this.GetValue(ParameterBindingsProperty) as WorkflowParameterBindingCollection; }
        }

        public Type GetPropertyType(IServiceProvider serviceProvider, string propertyName)
        {
            // Rebuilds the descriptor list on each call and looks the name up; an unknown name, or
            // an entry that is not a DynamicWorkflowPropertyDescriptor, yields null.
            var properties = new Dictionary<string, object>();
            GetPropertyDescriptors(properties);
            if (properties.ContainsKey(propertyName))
            {
                var descriptor = properties[propertyName] as DynamicWorkflowPropertyDescriptor;
                if (descriptor != null)
                {
                    return descriptor.PropertyType;
                }
            }

            return null;
        }
        #endregion
        protected override void InitializeProperties()
        {
            s_log.Debug("InitializeProperties -- Start");
            IDictionary properties = new Hashtable();
            GetPropertyDescriptors(properties);

            var enumerator = properties.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var parameterName = enumerator.Key as string;
                Validate.IsNotNullOrEmpty(parameterName, "parameterName");

                // A binding is added only when none of that name exists, so running initialization
                // again does not duplicate bindings.
                if (!ParameterBindings.Contains(parameterName))
                {
                    s_log.DebugFormat("InitializeProperties -- Adding WorkflowParameterBinding '{0}'", parameterName);
                    ParameterBindings.Add(new WorkflowParameterBinding(parameterName));

                }
            }

            base.InitializeProperties();
            s_log.Debug("InitializeProperties -- Done");
        }

        /// <summary>
        /// Empty here, so this class on its own exposes no dynamic properties; subclasses fill the
        /// dictionary with name-to-descriptor entries.
        /// </summary>
        protected internal virtual void GetPropertyDescriptors(IDictionary properties)
        {
        }
    }
}
