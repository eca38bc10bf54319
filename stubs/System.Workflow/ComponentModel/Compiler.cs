// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Compiler and the
// serialization namespaces, of which src/ names only the namespaces).
namespace System.Workflow.ComponentModel.Compiler
{
    [Flags]
    public enum AccessTypes
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }

    public interface IDynamicPropertyTypeProvider
    {
        Type GetPropertyType(IServiceProvider serviceProvider, string propertyName);
        AccessTypes GetAccessType(IServiceProvider serviceProvider, string propertyName);
    }
}

namespace System.Workflow.ComponentModel.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace System.Workflow.ComponentModel.Design.Serialization
{
    internal static class NamespacePlaceholder
    {
    }
}
