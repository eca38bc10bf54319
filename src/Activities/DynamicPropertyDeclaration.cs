/*
 * Serializable pair of a name and a DynamicPropertyType, each held in a plain field behind an
 * unvalidated get/set property.
 */
using System;

namespace Fensanix.Foundation.Wwf.Activities
{
  [Serializable]
  public class DynamicPropertyDeclaration
  {
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }
    public DynamicPropertyType Type
    {
      get { return m_type; }
      set { m_type = value; }
    }
    // ===
    private DynamicPropertyType m_type;
    private string m_name;
  }
}
