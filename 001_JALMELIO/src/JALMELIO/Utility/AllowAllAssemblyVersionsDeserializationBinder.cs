using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace JALMELIO.Utility
{
    /// <summary>
    /// Lets BinaryFormatter read data written by another build: a type is looked up by its name in
    /// the running assembly first, whatever assembly version the data names.
    /// </summary>
    public sealed class AllowAllAssemblyVersionsDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Assembly.GetExecutingAssembly().GetType(typeName, false);
            if (type != null)
            {
                return type;
            }
            // Types of other assemblies (e.g. the core library's collections) bind by name
            // without version; generic arguments inside the name resolve the same way.
            string shortAssemblyName = assemblyName;
            int comma = assemblyName.IndexOf(',');
            if (comma >= 0)
            {
                shortAssemblyName = assemblyName.Substring(0, comma);
            }
            type = Type.GetType(string.Format("{0}, {1}", typeName, shortAssemblyName), false);
            if (type == null)
            {
                type = Type.GetType(typeName, false);
            }
            return type;
        }
    }
}
