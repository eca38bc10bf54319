// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): dependency
// properties, dependency objects and activity binds.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Workflow.ComponentModel.Compiler;

namespace System.Workflow.ComponentModel
{
    [Flags]
    public enum DependencyPropertyOptions
    {
        ReadOnly = 2,
        Metadata = 8
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(DependencyPropertyOptions options)
            : this(options, new Attribute[0])
        {
        }

        public PropertyMetadata(DependencyPropertyOptions options, params Attribute[] attributes)
        {
        }
    }

    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            return new DependencyProperty(name, propertyType);
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Holds values and binds keyed by DependencyProperty. A property with a bind set reads as the
    /// bind's value; an unset value-type property reads as its default.
    /// </summary>
    public abstract class DependencyObject : IComponent
    {
        private readonly Dictionary<DependencyProperty, object> m_values = new Dictionary<DependencyProperty, object>();
        private readonly Dictionary<DependencyProperty, ActivityBind> m_binds = new Dictionary<DependencyProperty, ActivityBind>();
        internal bool m_designMode = true;

        public event EventHandler Disposed;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISite Site { get; set; }

        protected internal bool DesignMode
        {
            get { return m_designMode; }
        }

        public object GetValue(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            if (m_binds.TryGetValue(dependencyProperty, out bind))
                return bind.GetRuntimeValue(this);
            object value;
            if (m_values.TryGetValue(dependencyProperty, out value))
                return value;
            return dependencyProperty.PropertyType.IsValueType ? Activator.CreateInstance(dependencyProperty.PropertyType) : null;
        }

        /// <summary>
        /// Stores a plain value, replacing a bind set earlier.
        /// </summary>
        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            m_binds.Remove(dependencyProperty);
            m_values[dependencyProperty] = value;
        }

        protected internal void SetReadOnlyPropertyValue(DependencyProperty dependencyProperty, object value)
        {
            m_values[dependencyProperty] = value;
        }

        public void SetBinding(DependencyProperty dependencyProperty, ActivityBind bind)
        {
            m_values.Remove(dependencyProperty);
            m_binds[dependencyProperty] = bind;
        }

        public ActivityBind GetBinding(DependencyProperty dependencyProperty)
        {
            ActivityBind bind;
            return m_binds.TryGetValue(dependencyProperty, out bind) ? bind : null;
        }

        public bool IsBindingSet(DependencyProperty dependencyProperty)
        {
            return m_binds.ContainsKey(dependencyProperty);
        }

        /// <summary>
        /// Called once for each activity when the runtime creates a workflow instance.
        /// </summary>
        protected internal virtual void InitializeProperties()
        {
        }

        /// <summary>
        /// The activity this object belongs to, from which an ActivityBind searches the tree.
        /// </summary>
        internal virtual Activity BindingContext
        {
            get { return null; }
        }

        public void Dispose()
        {
            EventHandler disposed = Disposed;
            if (disposed != null)
                disposed(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Binds a property to a public property, or to a dynamic parameter, of the activity of the
    /// given name in the same workflow.
    /// </summary>
    [TypeConverter(typeof(ActivityBindTypeConverter))]
    public sealed class ActivityBind
    {
        public ActivityBind(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }

        internal object GetRuntimeValue(DependencyObject owner)
        {
            Activity context = owner.BindingContext;
            Activity source = context == null ? null : context.RootActivity.GetActivityByName(Name);
            if (source == null)
                throw new InvalidOperationException("The activity '" + Name + "' of the bind was not found.");
            PropertyInfo property = source.GetType().GetProperty(Path, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
                return property.GetValue(source, null);
            IDynamicPropertyTypeProvider provider = source as IDynamicPropertyTypeProvider;
            PropertyInfo bindings = source.GetType().GetProperty("ParameterBindings", typeof(WorkflowParameterBindingCollection));
            if (provider != null && bindings != null && provider.GetPropertyType(null, Path) != null)
            {
                WorkflowParameterBinding binding = ((WorkflowParameterBindingCollection)bindings.GetValue(source, null))[Path];
                return binding == null ? null : binding.Value;
            }
            throw new InvalidOperationException("The activity '" + Name + "' has no property '" + Path + "'.");
        }

        public override string ToString()
        {
            return "Activity=" + Name + ", Path=" + Path;
        }
    }

    public class ActivityBindTypeConverter : TypeConverter
    {
    }
}
