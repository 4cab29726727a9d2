/*
 * Checks the window presets and colour tables that ProfileManager returns when the working
 * directory is a fresh, empty folder, so nothing in the test's folder can supply them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DicomViewer.Infrastructure;
using Xunit;

namespace DicomViewer.Tests
{
    public class ProfileManagerTests
    {
        [Fact]
        public void ShippedPresetsAndColourTablesAreRead()
        {
            Environment.CurrentDirectory = TestFiles.NewFolder();

            List<WindowSetting> presets = ProfileManager.GetWindowProfiles().Settings;
            IList<ClutProfile> tables = ProfileManager.GetClutProfiles();

            foreach (string name in new[] { "CT Lungs", "CT head", "CT Mediastinum", "CT chest", "CT Bone", "CT Brain [80/40]" })
            {
                Assert.True(presets.Single(p => p.DisplayName == name).WindowWidth > 0, name);
            }
            WindowSetting lungs = presets.Single(p => p.DisplayName == "CT Lungs");
            Assert.Equal(1500, lungs.WindowWidth);
            Assert.Equal(-600, lungs.WindowCenter);
            Assert.True(tables.Count >= 4);
            // Each table has red, green and blue settings in that order, and each setting has 256
            // mapping entries.
            Assert.All(tables, t => Assert.Equal(new[] { Color.Red, Color.Green, Color.Blue }, t.Settings.Select(s => s.Color).ToArray()));
            Assert.All(tables.SelectMany(t => t.Settings), s => Assert.Equal(256, s.Mapping.Count));
            // Exactly these four tables are expected, in this order.
            Assert.Equal(new[] { "Gray", "InverseGray", "Rainbow", "Hot" }, tables.Select(t => t.DisplayName));
        }
    }
}
