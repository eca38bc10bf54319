/*
 * Holds one parameter's name, declared type and value in freely settable fields; the setters check
 * nothing, so Type and Value may disagree or be null, and the value must itself be serializable
 * for the message to serialize.
 */
using System;

namespace Fensanix.Foundation.Messages
{
    /// <summary>
    /// One named, typed value of a Message.
    /// </summary>
    [Serializable]
    public class Parameter
    {
        private string m_name;
        private Type m_type;
        private object m_value;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public Type Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
