/*
 * Each test gets a fresh temp copy of sample.map and a new plug-in, because xUnit builds a new
 * instance of this class per test. Every test calls OpenMap, then LoadTag(0), before touching any
 * control, and finds those controls by name in the plug-in's nested control tree. The save theory
 * predicts the file's bytes by patching a copy, then compares it with the whole file after
 * CloseMap.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HEPlugin.Tests
{
    // Drives the plug-in as the host does, on a copy of stubs/sample.map, through its own controls.
    public class HEPluginTests
    {
        /// <summary>
        /// Reference offsets are relative to this point, so entry "12:" writes its class at
        /// MetaStart + 8 and its ident at MetaStart + 12.
        /// </summary>
        private const int MetaStart = 2168; // tag 0's meta in sample.map

        private readonly string mapFile = Path.GetTempFileName();
        private readonly HEPlugin plugin = new HEPlugin();

        public HEPluginTests()
        {
            // Overwrite must be true, since GetTempFileName has already created the empty file.
            File.Copy("sample.map", mapFile, true);
        }

        private T Find<T>(string name) where T : Control
        {
            // Single throws if the name matches no control or more than one, so a renamed control
            // fails the test loudly.
            return (T)plugin.Controls.Find(name, true).Single();
        }

        private static string[] Items(IList items)
        {
            return items.Cast<string>().ToArray();
        }

        [Fact]
        public void OpenAndLoadTagListReferencesAndClasses()
        {
            Assert.False(plugin.GetOpened());
            plugin.OpenMap(mapFile);
            Assert.True(plugin.GetOpened());
            plugin.LoadTag(0);

            // Each entry reads "offset:path.class  -type", with two spaces before the dash.
            Assert.Equal(new[] { "12:weapons\\rifle.weap  -Dependency", "20:characters\\grunt.bipd  -Ident" },
                Items(Find<ListBox>("depListBox").Items));
            Assert.Equal(new[] { "bipd", "weap" }, Items(Find<ComboBox>("tagClassCombo").Items));
            plugin.CloseMap();
            Assert.False(plugin.GetOpened());
        }

        [Fact]
        public void SelectingReferenceFillsClassAndPath()
        {
            plugin.OpenMap(mapFile);
            plugin.LoadTag(0);
            ComboBox classCombo = Find<ComboBox>("tagClassCombo");
            ComboBox pathCombo = Find<ComboBox>("tagPathCombo");

            Find<ListBox>("depListBox").SelectedIndex = 0;
            Assert.Equal("weap", classCombo.Text);
            Assert.Equal("weapons\\rifle", pathCombo.Text);
            Assert.Equal(new[] { "weapons\\rifle", "weapons\\pistol" }, Items(pathCombo.Items));

            classCombo.SelectedIndex = 0;
            Assert.Equal(new[] { "characters\\hero", "characters\\grunt" }, Items(pathCombo.Items));
            plugin.CloseMap();
        }

        /// <summary>
        /// For the last case, at 0 and no bytes leave expected equal to the unchanged file.
        /// </summary>
        [Theory]
        // A Dependency gets the class, reversed, and the ident; an Ident only the ident.
        [InlineData(0, "bipd", "characters\\grunt", 8, new byte[] { 0x64, 0x70, 0x69, 0x62, 0x01, 0x00, 0x75, 0xE1 },
            "12:characters\\grunt.bipd  -Dependency")]
        [InlineData(1, "weap", "weapons\\pistol", 20, new byte[] { 0x03, 0x00, 0x77, 0xE1 },
            "20:weapons\\pistol.weap  -Ident")]
        // A path that no tag of the class has writes nothing.
        [InlineData(0, "bipd", "weapons\\rifle", 0, new byte[0], "12:weapons\\rifle.weap  -Dependency")]
        public void SaveWritesChosenTag(int entry, string tagClass, string path, int at, byte[] written, string newEntry)
        {
            // The expected bytes are taken before OpenMap, so they hold the original content.
            byte[] expected = File.ReadAllBytes(mapFile);
            written.CopyTo(expected, MetaStart + at);
            plugin.OpenMap(mapFile);
            plugin.LoadTag(0);
            ListBox depList = Find<ListBox>("depListBox");

            depList.SelectedIndex = entry;
            Find<ComboBox>("tagClassCombo").Text = tagClass;
            Find<ComboBox>("tagPathCombo").Text = path;
            Find<Button>("saveBtn").PerformClick();
            Assert.Equal(newEntry, depList.Items[entry]);
            plugin.CloseMap();

            Assert.Equal(expected, File.ReadAllBytes(mapFile));
        }
    }
}
