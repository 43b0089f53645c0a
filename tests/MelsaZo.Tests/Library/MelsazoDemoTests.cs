/*
 * Stores the Comfortable, Normal and Sport demo presets in a SQLite file and checks that a change
 * to one preset survives reopening.
 */
using System;
using System.IO;
using SQLiteLib;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// L5: the demo presets kept in SQLite.
    /// </summary>
    public class MelsazoDemoTests
    {
        [Fact]
        public void CreatesUpdatesAndReadsBackThePresets()
        {
            // A fresh file name per run makes the first open start from the built-in presets, not
            // from an earlier run.
            string path = Path.Combine(Path.GetTempPath(), "melsazo-demo-" + Guid.NewGuid() + ".db");
            MelsazoDemo demo = new MelsazoDemo(path);
            Assert.Equal((30, 55, 95), (demo.Comfortable.FrontExtend, demo.Normal.RearCompress, demo.Sport.RearExtend));

            demo.Normal.RearCompress = 70;
            demo.UpdateMelsazoDemo(demo.Normal);

            // A second instance on the same path shows the stored value. Only Normal.RearCompress
            // moved, from 55 to 70.
            MelsazoDemo again = new MelsazoDemo(path);
            Assert.Equal((30, 70, 95), (again.Comfortable.FrontExtend, again.Normal.RearCompress, again.Sport.RearExtend));
        }
    }
}
