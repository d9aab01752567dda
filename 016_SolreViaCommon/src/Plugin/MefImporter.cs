/*
 * Loads a MEF export of type T from an assembly file on demand: Import wraps CreateService in a
 * Lazy, so the assembly is loaded and composed only when Value is first read.
 */
namespace SolreVia.Common.Plugin
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Diagnostics;
    using System.Reflection;

    public class MefImporter
    {
        public static Lazy<T> Import<T>(string assemblyFile)
        {
            return new Lazy<T>(() => CreateService<T>(assemblyFile));
        }

        private static T CreateService<T>(string assemblyFile)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            using (var catalog = new AssemblyCatalog(Assembly.LoadFrom(assemblyFile)))
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeParts();
                sw.Stop();

                Debug.WriteLine(string.Format("dll load time:{0} time:{1}ms", assemblyFile, sw.ElapsedMilliseconds));
                // GetExport throws unless exactly one export of T exists; Value is read here,
                // before the container is disposed.
                return container.GetExport<T>().Value;
            }
        }
    }
}
