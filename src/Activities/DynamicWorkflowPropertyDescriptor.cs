/*
 * Exposes a workflow parameter as a design-only property of an activity, keeping its value in the
 * activity's ParameterBindings collection under the property's name. GetParameterBindings finds
 * that collection by reflection, so any component with a public ParameterBindings property of that
 * type works. GetValue returns the ActivityBind when one is set, and otherwise the plain value.
 * SetValue creates the entry on first use and stores either a bind or a value. It wraps the change
 * in a ComponentChangeDispatcher so the designer's change service receives the before and after
 * values.
 */
using System;
using System.Reflection;
using System.Globalization;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    public class DynamicWorkflowPropertyDescriptor : PropertyDescriptor
    {
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Type m_propertyType;
        private Type m_componentType;

        #region Constructors
        public DynamicWorkflowPropertyDescriptor(Type componentType, string propertyName, Type propertyType)
            : base(propertyName, new Attribute[] { DesignOnlyAttribute.Yes })
        {
            m_propertyType = propertyType;
            m_componentType = componentType;
        }
        #endregion
        #region PropertyDescriptor Members

        public override Type ComponentType
        {
            get { return m_componentType; }
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }

        public override Type PropertyType
        {
            get { return m_propertyType; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// Returns null in three cases, each logged as a warning: there is no component, there is
        /// no ParameterBindings collection, or there is no entry under this name. Otherwise a set
        /// binding takes precedence over a stored value, so a bound property yields the
        /// ActivityBind itself.
        /// </summary>
        public override object GetValue(object component)
        {
            s_log.DebugFormat("GetValue -- {0}", this);

            if (component == null)
            {
                s_log.Warn("GetValue -- Component is null, returning null");
                return null;
            }

            WorkflowParameterBindingCollection parameterBindings = GetParameterBindings(component);
            if (parameterBindings == null)
            {
                s_log.Warn("GetValue -- No WorkflowParameterBindingCollection found, returning null");
                return null;
            }

            if (!parameterBindings.Contains(this.Name))
            {
                s_log.WarnFormat("GetValue -- Parameter '{0}' not in collection, returning null", this.Name);
                return null;
            }

            if (parameterBindings[this.Name].IsBindingSet(WorkflowParameterBinding.ValueProperty))
            {
                return parameterBindings[this.Name].GetBinding(WorkflowParameterBinding.ValueProperty);
            }
            else
            {
                return parameterBindings[this.Name].GetValue(WorkflowParameterBinding.ValueProperty);
            }

        }

        public override void SetValue(object component, object value)
        {
            IServiceProvider serviceProvider = GetSite(component);
            // The dispatcher is created only for sited components. It reads the old value through
            // this descriptor before anything changes, and when the using block ends it reports
            // the change to the change service if one exists. That also happens on the early
            // return below.
            using (ComponentChangeDispatcher changeDispatcher = serviceProvider != null ? new ComponentChangeDispatcher(serviceProvider, component, this) : null)
            {
                s_log.DebugFormat("SetValue -- {0}", this);

                WorkflowParameterBindingCollection parameterBindings = GetParameterBindings(component);
                if (parameterBindings == null)
                {
                    s_log.Warn("SetValue -- No WorkflowParameterBindingCollection found");
                    return;
                }

                // Store value. Use binding if neccessary.
                WorkflowParameterBinding binding = null;
                // A missing entry is created and added, so the first SetValue for a name also
                // registers the parameter.
                if (parameterBindings.Contains(this.Name))
                {
                    binding = parameterBindings[this.Name];
                }
                else
                {
                    binding = new WorkflowParameterBinding(this.Name);
                    parameterBindings.Add(binding);
                }

                // An ActivityBind is stored as a binding; anything else, including null, is stored
                // as the plain value.
                ActivityBind activityBind = value as ActivityBind;
                if (activityBind != null)
                {
                    binding.SetBinding(WorkflowParameterBinding.ValueProperty, activityBind);
                }
                else
                {
                    binding.SetValue(WorkflowParameterBinding.ValueProperty, value);
                }

                // Raising the value-changed event lets the dispatcher record the new value before
                // its Dispose reports it.
                OnValueChanged(component, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Always true, so the value is serialized even when unchanged; CanResetValue and
        /// ResetValue offer no way back to a default.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override void ResetValue(object component)
        { }

        public override TypeConverter Converter
        {
            // A new converter is created on each read.
            get { return new ActivityBindTypeConverter(); }
        }
        #endregion


        /// <summary>
        /// Looks for a public instance property named ParameterBindings whose type is exactly
        /// WorkflowParameterBindingCollection and that takes no index arguments, then reads it
        /// through InvokeMember. The result is null when no such property exists or when the
        /// property returns null.
        /// </summary>
        private static WorkflowParameterBindingCollection GetParameterBindings(object component)
        {
            Validate.IsNotNull(component, "component");

            WorkflowParameterBindingCollection parameterBindings = null;

            PropertyInfo propertyInfo = component.GetType().GetProperty("ParameterBindings", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.FlattenHierarchy | BindingFlags.ExactBinding, null, typeof(WorkflowParameterBindingCollection), new Type[0], new ParameterModifier[0]);
            if (propertyInfo != null)
            {
                parameterBindings = component.GetType().InvokeMember("ParameterBindings", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.FlattenHierarchy | BindingFlags.ExactBinding, null, component, new object[0], CultureInfo.InvariantCulture) as WorkflowParameterBindingCollection;
            }

            return parameterBindings;
        }

        #region TypeDescriptor Overrides
        /// <summary>
        /// Merges the descriptor's own attributes with those declared on the property type, so
        /// attributes declared on that type also apply to this property.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get
            {
                ArrayList attributes = new ArrayList();
                attributes.AddRange(base.Attributes);
                attributes.AddRange(TypeDescriptor.GetAttributes(this.PropertyType));

                return new AttributeCollection((Attribute[])attributes.ToArray(typeof(Attribute)));
            }
        }
        #endregion

        #region Object Overrides
        public override string ToString()
        {
            // This string appears in the debug log lines of GetValue and SetValue.
            return string.Format(CultureInfo.InvariantCulture, "{0} -- ComponentType = {1}; Name = {2}", this.GetType().FullName, this.ComponentType.FullName, this.Name);
        }
        #endregion


    }



    /// <summary>
    /// Numbered kinds of property type, where zero means no type is chosen.
    /// </summary>
    public enum DynamicPropertyType
    {
        /// <summary>
        /// Is not defined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// System.String
        /// </summary>
        SystemString = 1,
        /// <summary>
        /// System.Int32
        /// </summary>
        SystemInt32 = 2
    }
}
