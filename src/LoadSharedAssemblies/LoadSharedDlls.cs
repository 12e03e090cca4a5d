using System;
using System.IO;
using System.Reflection;

namespace LoadSharedAssemblies
{
    internal static class LoadSharedDlls
    {
        // A DLL that lies beside the given assembly is loaded when the runtime can't find it by
        // itself.
        internal static void Patch(AppDomain domain, Assembly assembly)
        {
            string folder = Path.GetDirectoryName(assembly.Location);
            domain.AssemblyResolve += (sender, args) =>
            {
                string file = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }
    }
}
