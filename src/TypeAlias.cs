using System;

namespace Moonlit
{
    /// <summary>
    /// Names a type with its assembly, so that a later process can load it back.
    /// </summary>
    public static class TypeAlias
    {
        public static string GetTypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        public static Type GetType(string name)
        {
            return Type.GetType(name, true);
        }
    }
}
