/*
 * Serializable pair of a column name and a sort direction that describes one ordering key. The
 * parameterless constructor leaves ColumnName null and Descending false (ascending), so both
 * values must then be set through the properties.
 */
using System;
using System.Security.Permissions;

using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;

using Fensanix.Foundation.Messages;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Wwf;

namespace Fensanix.Foundation.Wwf.Activities
{
    [Serializable]
    public class OrderByParameter
    {
        private string m_columnName;
        private bool m_descending;

        public OrderByParameter()
        {

        }

        /// <summary>
        /// Values are stored as given; a null or empty column name is not rejected.
        /// </summary>
        public OrderByParameter(string columnName, bool descending)
        {
            m_descending = descending;
            m_columnName = columnName;
        }

        public bool Descending {
            get { return m_descending; }
            set { m_descending = value; }
        }

        public string ColumnName {
            get { return m_columnName; }
            set { m_columnName = value; }
        }
    }
}
