/*
 * Defines a workflow step that reads rows from a named table or view into a DataSet. At design
 * time each entry in DynamicQueryParameterDeclarations becomes a typed dynamic property of the
 * same name, and values reach the activity through ParameterBindings. At run time Execute copies
 * each bound value into the where parameter whose PropertyName names it, descending into combined
 * parameters. It then hands the table name, filters, ordering and row limit to GetDataSet and
 * stores the returned set behind Result. GetDataSet returns null in this class, and Execute passes
 * its result to Validate.IsNotNull.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Workflow.ComponentModel;
using System.Collections;
using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Design;

using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation.Wwf.Activities
{
    /// <summary>
    ///  This activity represents a select statement. The table name and the parameters can be defined using the properties of the activity.
    /// </summary>
    // Disable warnings for missing documentation comments on public members
    [Designer(typeof(GetDataSetActivityDesigner), typeof(IDesigner))]
    #pragma warning disable 1591
    public class GetDataSetActivity : BaseActivity, IDynamicPropertyTypeProvider
    {
        #region Constants

        /// <summary>
        /// Default row limit; it matches the DefaultValue attribute on Count, so the designer
        /// treats a count of 5 as unchanged and does not serialize it.
        /// </summary>
        private const long           DEFAULT_COUNT = 5L;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Registered as read-only metadata: the collection is installed once in the constructor,
        /// and content serialization persists the bindings it holds rather than a replacement
        /// object.
        /// </summary>
        public static readonly DependencyProperty ParameterBindingsProperty = DependencyProperty.Register("ParameterBindings", typeof(WorkflowParameterBindingCollection), typeof(GetDataSetActivity), new PropertyMetadata(DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata, new Attribute[] { new BrowsableAttribute(false), new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content) }));

        #endregion

        #region Non-public properties

        private string                                     m_viewOrTableName;
        /// <summary>
        /// Source of the dynamic properties; if it is set to null, GetPropertyDescriptors returns
        /// early and no dynamic properties exist.
        /// </summary>
        private Collection<DynamicPropertyDeclaration>     m_dynamicQueryParameterDeclarations = new Collection<DynamicPropertyDeclaration>();
        private DataSet                                    m_dataSet;
        private long                                       m_count = DEFAULT_COUNT;
        private Collection<WhereParameter>                 m_whereParameters = new Collection<WhereParameter>();
        private Collection<OrderByParameter>               m_orderByParameters = new Collection<OrderByParameter>();
        private static readonly ILog                       s_log = LogProvider.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        public GetDataSetActivity()
            : base()
        {
            InitializeComponent();
            
            // The binding collection is created with this activity as its owner and installed
            // once; the ParameterBindings property only reads it back.
            this.SetReadOnlyPropertyValue(ParameterBindingsProperty, new WorkflowParameterBindingCollection(this));
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "GetDataSetActivity";
        }

        #endregion

        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public WorkflowParameterBindingCollection ParameterBindings
        {
            get { return this.GetValue(ParameterBindingsProperty) as WorkflowParameterBindingCollection; }
        }

	    [Category("Query")]
        [DescriptionAttribute("The collection of dynamically declared parameters that can be used to construct the query parameters.")]
        public Collection<DynamicPropertyDeclaration> DynamicQueryParameterDeclarations
        {
            get { return m_dynamicQueryParameterDeclarations; }
            set { m_dynamicQueryParameterDeclarations = value; }
        }
        [Category("Query")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DescriptionAttribute("The name of the table or view from which data needs to be retrieved")]
        public string ViewOrTableName
        {
            get { return m_viewOrTableName; }
            set { m_viewOrTableName = value; }
        } 
        
        [CLSCompliant(false)]
        [Category("Query")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DescriptionAttribute("A collection of parameters by which the data in the table or view will be matched")]
        public Collection<WhereParameter> WhereParameters
        {
            get { return m_whereParameters; }
            set { m_whereParameters = value; }
        }

        [CLSCompliant(false)]
        [Category("Query")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DescriptionAttribute("A collection of parameters by which the data in the table or view will be sorted")]
        public Collection<OrderByParameter> OrderByParameters
        {
            get { return m_orderByParameters; }
            set { m_orderByParameters = value; }
        }

        [DefaultValue(DEFAULT_COUNT)]
        [Category("Query")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DescriptionAttribute("The maximum number of rows to return")]
        public long Count
        {
            get { return m_count; }
            set { m_count = value; }
        }

        /// <summary>
        /// Hidden from serialization, so the result set is never written into workflow markup;
        /// Execute fills it from GetDataSet.
        /// </summary>
        [Category("Query Result")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DescriptionAttribute("The resulting data set.")]
        public DataSet Result
        {
            get { return m_dataSet; }
            set { m_dataSet = value; }
        }
        #endregion

        #region IDynamicPropertyTypeProvider Members

        public AccessTypes GetAccessType(IServiceProvider serviceProvider, string propertyName)
        {
            // Every dynamic property is read-only to the binding system, whatever its name.
            return AccessTypes.Read;
        }

        public Type GetPropertyType(IServiceProvider serviceProvider, string propertyName)
        {
            // Rebuilds the descriptors from the current declarations on every call, so an unknown
            // name, or a declaration whose type ConvertType does not map, returns null.
            var properties = new Dictionary<string, object>();
            GetPropertyDescriptors(properties);
            if(properties.ContainsKey(propertyName)) 
            {
               var descriptor = properties[propertyName] as DynamicWorkflowPropertyDescriptor; 
               if(descriptor != null)
               {
                   return descriptor.PropertyType;
               }
            }

            return null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each declaration with a type that ConvertType recognizes becomes a descriptor keyed by
        /// its name; any others are logged and skipped. For example, a declaration named CustomerId
        /// of type SystemInt32 adds a CustomerId descriptor of type Int32. Because Add is used, a
        /// second declaration with the same name fails whenever the target dictionary rejects
        /// duplicate keys.
        /// </summary>
        internal void GetPropertyDescriptors(IDictionary properties)
        {
            s_log.Debug("GetPropertyDescriptors -- Start");
            if (m_dynamicQueryParameterDeclarations == null)
            {
                s_log.Debug("GetPropertyDescriptors -- No dynamic query parameters declared -- Done");
                return;
            }

            foreach (DynamicPropertyDeclaration query_parameter_declaration in m_dynamicQueryParameterDeclarations)
            {
                var query_parameter_type = ConvertType(query_parameter_declaration.Type);
                if (query_parameter_type == null)
                {
                    s_log.DebugFormat("GetPropertyDescriptors -- Parameter '{0}' has an unrecognised type: '{1}' -- Skipping", query_parameter_declaration.Name, query_parameter_declaration.Type);
                    continue;
                }

                var descriptor = new DynamicWorkflowPropertyDescriptor(GetType(), query_parameter_declaration.Name, query_parameter_type);
                properties.Add(query_parameter_declaration.Name, descriptor);

                s_log.DebugFormat("GetPropertyDescriptors -- Added dynamic property '{0}' of type '{1}'", query_parameter_declaration.Name, query_parameter_type.FullName);
            }
            s_log.Debug("GetPropertyDescriptors -- Done");
        }

        /// <summary>
        /// Runs synchronously and closes the activity in one step.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            s_log.Debug("Execute -- Start");

            // Values must be copied into the where parameters before GetDataSet reads them,
            // otherwise the query would see stale or unset values.
            FillWhereParamterValues(m_whereParameters);
            m_dataSet = GetDataSet(executionContext, m_viewOrTableName, m_whereParameters, m_orderByParameters, m_count);
            Validate.IsNotNull(m_dataSet, "m_dataSet");
            
            s_log.Debug("Execute -- GetDataSet called -- Done");

            return ActivityExecutionStatus.Closed; 
        }

        /// <summary>
        /// Receives the current field values, with the where parameters already holding their bound
        /// values; this class returns null.
        /// </summary>
        protected virtual DataSet GetDataSet(ActivityExecutionContext context, string tableOrViewName, Collection<WhereParameter> whereParameters, Collection<OrderByParameter> orderByParameters, long count)
        {
            return null;
        }

        /// <summary>
        /// Walks the where parameters recursively. A WhereParameterCombination is handled through
        /// its own WhereParameters. A parameter without a PropertyName keeps its value, and one
        /// naming a missing binding is logged as a warning and left unchanged. Otherwise Value
        /// takes the binding's current value: if a binding CustomerId holds 42, a parameter whose
        /// PropertyName is CustomerId ends with Value 42.
        /// </summary>
        private void FillWhereParamterValues(Collection<WhereParameter> whereParameters)
        {
            s_log.Debug("FillWhereParamterValues -- Start");
            foreach(WhereParameter param in whereParameters)
            {
                var param_combination = param as WhereParameterCombination;
                if(null != param_combination)
                {
                    s_log.Debug("FillWhereParamterValues -- WhereParameter is a collection => about to process collection elements");
                    // The Collection constructor wraps the combination's list rather than copying
                    // it, and Value is set on the same parameter objects either way.
                    var where_parameters_collection = new Collection<WhereParameter>(param_combination.WhereParameters);
                    FillWhereParamterValues(where_parameters_collection);
                    s_log.Debug("FillWhereParamterValues -- Collection elements processed");
                    continue;
                }

                if(string.IsNullOrEmpty(param.PropertyName))
                {
                    s_log.Debug("FillWhereParamterValues -- PropertyName not set => skipping");
                    continue;
                }

                var binding_collection = ParameterBindings;
                if (!binding_collection.Contains(param.PropertyName))
                {
                    s_log.WarnFormat("FillWhereParamterValues -- Could not find referenced property '{0}'", param.PropertyName);
                    continue;
                }

                var binding = binding_collection[param.PropertyName];
                s_log.DebugFormat("FillWhereParamterValues -- About to set parameter value to referenced property value '{0}'", param.PropertyName);
                param.Value = binding.Value;
            }
            s_log.Debug("FillWhereParamterValues -- Done");
        }
       
		/// <summary>
		/// Only Int32 and String are mapped; any other DynamicPropertyType yields null, which
		/// GetPropertyDescriptors treats as a reason to skip the declaration.
		/// </summary>
		private static Type ConvertType(DynamicPropertyType type)
        {
            switch (type)
            {
                case DynamicPropertyType.SystemInt32:
                    return typeof(System.Int32);
                case DynamicPropertyType.SystemString:
                    return typeof(System.String);
                default:
                    return null;
            }
        }
        #endregion
    }
}
