/*
 * Loads a MEF export of type T from an assembly file on demand. Import returns a Lazy, and the
 * first access to its Value loads the assembly from the path, builds an AssemblyCatalog and a
 * CompositionContainer, and returns the export of T.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace SolreVia.Common.Mef
{
    public class MefImporter
    {
        public static Lazy<T> Import<T>(string assemblyFile)
        {
            return new Lazy<T>(() => CreateService<T>(assemblyFile));
        }

        private static T CreateService<T>(string assemblyFile)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            using (var catalog = new AssemblyCatalog(Assembly.LoadFrom(assemblyFile)))
            using (CompositionContainer container = new CompositionContainer(catalog))
            {
                AttributedModelServices.ComposeParts(container);
                watch.Stop();
                return container.GetExport<T>().Value;
            }
        }
    }
}
