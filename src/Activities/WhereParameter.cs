/*
 * Holds the parts of one condition as plain settable members with no checks: a value, a property
 * name, a column name, a compare operator and a combine operator. The operators are free strings,
 * so no set of allowed operators is enforced here. WhereParameterCombination is itself a condition
 * that also holds a list of nested conditions, so conditions can form a tree. Both classes are
 * marked Serializable.
 */
using System;
using System.Collections.ObjectModel;
using Fensanix.Foundation.Diagnostics;
using System.Drawing.Design;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Serializable]
    public class WhereParameter
    {
        /// <summary>
        /// Construtor
        /// </summary>
        public WhereParameter()
        {
        }
        /// <summary>
        /// Value
        /// </summary>
        public object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
            }
        }
        /// <summary>
        /// Name of Parameter
        /// </summary>
        public string PropertyName
        {
            get
            {
                return m_propertyName;
            }
            set
            {
                m_propertyName = value;
            }
        }
        /// <summary>
        /// Name of Column Name
        /// </summary>
        public string ColumnName
        {
            get
            {
                return m_columnName;
            }
            set
            {
                m_columnName = value;
            }
        }

        /// <summary>
        /// Name of Compare Operator
        /// </summary>
        public string CompareOperator
        {
            get
            {
                return m_compareOperator;
            }
            set
            {
                m_compareOperator = value;
            }
        }
        /// <summary>
        /// Name of Combine Operator
        /// </summary>
        public string CombineOperator
        {
            get
            {
                return m_combineOperator;
            }
            set
            {
                m_combineOperator = value;
            }
        }

        private object m_value;
        private string m_columnName;
        private string m_propertyName;
        private string m_compareOperator;
        private string m_combineOperator;
    }

    /// <summary>
    /// Because it derives from WhereParameter, a combination has its own value, names and operators
    /// in addition to its children, and any child may itself be a combination.
    /// </summary>
    [Serializable]
    public class WhereParameterCombination : WhereParameter
    {
        /// <summary>
        /// Where parameter collection
        /// </summary>
        private Collection<WhereParameter> m_whereParameters = new
            Collection<WhereParameter>();
        /// <summary>
        /// constructor
        /// </summary>
        public WhereParameterCombination()
        {

        }
        /// <summary>
        /// Collection of where parameters
        /// </summary>
        public Collection<WhereParameter> WhereParameters
        {
            get
            {
                return m_whereParameters;
            }
            set
            {
                m_whereParameters = value;
            }
        }
    }
}
