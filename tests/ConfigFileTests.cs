/*
 * Tests the XML client configuration: saving and reloading OPCCLIENT_SETTINGS through Config_File,
 * the static lookups that search the settings held in OPCCLIENTSETTINGS_MEMBER.OpcClientSettings,
 * the interval getters, and the error a missing file gives. TwoServers adds two servers and three
 * data points to the default settings. The tests expect IDs to be given in the order of adding,
 * servers 1 and 2 and points 1 to 3, and expect Create_OpcClientSettings to supply the time events
 * with IDs 7 and 8.
 */
using ConfigFile;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ConfigFileTests
    {
        static OPCCLIENT_SETTINGS TwoServers()
        {
            OPCCLIENT_SETTINGS c = OPCCLIENT_SETTINGS.Create_OpcClientSettings();
            c.OpcServers.Add(new OPCSERVER("opcda:///A"));
            c.OpcServers.Add(new OPCSERVER("opcda:///B"));
            c.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 1, OpcItem = "P.T", Unit = "°C", TimeEvent_Id = 1, DS_Id = 3, GR_Id = 2 });
            c.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 2, OpcItem = "P.T", TimeEvent_Id = 3 });
            c.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 2, OpcItem = "P.U", TimeEvent_Id = 3 });
            return c;
        }

        [Fact]
        public void SaveThenLoad_KeepsServersPointsAndTimeEvents()
        {
            using (TestSystem sys = new TestSystem())
            {
                string file = Path.Combine(sys.Dir, "OPCCLIENT_CONFIG.XML");
                OPCCLIENT_SETTINGS c = TwoServers();
                c.Config_Version = 7;
                Assert.Null(Config_File.SaveToFile(file, c));
                object o;
                Assert.Null(Config_File.LoadFromFile(file, typeof(OPCCLIENT_SETTINGS), out o));
                OPCCLIENT_SETTINGS l = (OPCCLIENT_SETTINGS)o;
                Assert.Equal(7u, l.Config_Version);
                // A server turns into its URL when joined to text, so each entry reads URL:ID.
                Assert.Equal(new[] { "opcda:///A:1", "opcda:///B:2" }, l.OpcServers.Select(s => s + ":" + s.ID));
                Assert.Equal(new ushort[] { 1, 2, 3 }, l.DataPoints.Select(d => d.ID));
                DATAPOINT dp = l.DataPoints[0];
                // Joining the fields checks all of them in one assert: item, unit, time event 1,
                // DS 3, GR 2 and server 1.
                Assert.Equal("P.T|°C|1|3|2|1", string.Join("|", dp.OpcItem, dp.Unit, dp.TimeEvent_Id, dp.DS_Id, dp.GR_Id, dp.OpcServer_Id));
                TIMEEVENT_INTERVAL te = (TIMEEVENT_INTERVAL)l.TimeEvents.Single(t => t.ID == 8);
                Assert.Equal(3600u, te.Interval);
                Assert.Equal(1044576000u, te.Start);
                Assert.Equal(8, l.BasicSettings.CSV_Import_TimeEvent_ID);
            }
        }

        [Fact]
        public void Find_ByIdUrlAndItem_AndNullWhileNothingLoaded()
        {
            // The lookups read the shared static OpcClientSettings, so the test clears it both
            // first and at the end. With nothing loaded they must give null or an empty list and
            // must not throw.
            OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = null;
            Assert.Null(DATAPOINT.Find(1));
            Assert.Empty(DATAPOINT.FindAll("P.T", 1));
            Assert.Null(OPCSERVER.Find("opcda:///A"));
            OPCCLIENT_SETTINGS c = TwoServers();
            OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = c;
            Assert.Same(c.OpcServers[1], OPCSERVER.Find(2));
            Assert.Same(c.OpcServers[0], OPCSERVER.Find("opcda:///A"));
            Assert.Same(c.DataPoints[2], DATAPOINT.Find(3));
            // Two points share the item P.T; the second argument tells them apart, and FindAll
            // with 1 matches only the first point.
            Assert.Same(c.DataPoints[1], DATAPOINT.Find("P.T", 3));
            Assert.Single(DATAPOINT.FindAll("P.T", 1));
            Assert.Equal(1800u, ((TIMEEVENT_INTERVAL)TIMEEVENT.Find(7)).Interval);
            OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = null;
        }

        [Fact]
        public void IntervalGetters()
        {
            OPCCLIENT_SETTINGS c = TwoServers();
            // 300 comes from the time events that the points name in the default settings. Once
            // CSV_Import_TimeEvent_ID names a missing time event and the points are cleared, both
            // getters give 0 and do not throw.
            Assert.Equal(300, c.GetMaxUsedInterval());
            Assert.Equal(3600, c.GetIntervallCsvImport());
            c.BasicSettings.CSV_Import_TimeEvent_ID = 99;
            c.DataPoints.Clear();
            Assert.Equal(0, c.GetIntervallCsvImport());
            Assert.Equal(0, c.GetMaxUsedInterval());
        }

        [Fact]
        public void MissingFile_GivesFileNotFound()
        {
            object o;
            // LoadFromFile returns the exception rather than throwing it; the GUID in the name
            // keeps the file from existing.
            Assert.IsType<FileNotFoundException>(Config_File.LoadFromFile(Path.Combine(Path.GetTempPath(), "none_" + Guid.NewGuid() + ".XML"), typeof(OPCCLIENT_SETTINGS), out o));
        }
    }
}
