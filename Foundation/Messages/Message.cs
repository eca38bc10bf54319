using System;
using System.Collections.ObjectModel;

namespace Fensanix.Foundation.Messages
{
    /// <summary>
    /// A named message with its parameters, passed between the host and workflows.
    /// </summary>
    [Serializable]
    public class Message
    {
        private string m_name;
        private Collection<Parameter> m_parameters = new Collection<Parameter>();

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public Collection<Parameter> Parameters
        {
            get { return m_parameters; }
        }
    }
}
