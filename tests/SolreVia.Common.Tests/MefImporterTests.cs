using System.ComponentModel.Composition;
using SolreVia.Common.Plugin;
using Xunit;

namespace SolreVia.Common.Tests
{
    public interface IPluginProbe
    {
        string Name { get; }
    }

    [Export(typeof(IPluginProbe))]
    public class PluginProbe : IPluginProbe
    {
        public string Name => "probe";
    }

    /// <summary>
    /// 016's plug-in import: an exported class loaded from its assembly file, on first use.
    /// </summary>
    public class MefImporterTests
    {
        [Fact]
        public void Imports_the_export_of_an_assembly_file_lazily()
        {
            var lazy = MefImporter.Import<IPluginProbe>(typeof(PluginProbe).Assembly.Location);

            Assert.False(lazy.IsValueCreated);
            Assert.Equal("probe", lazy.Value.Name);
        }
    }
}
