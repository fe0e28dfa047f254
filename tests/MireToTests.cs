/*
 * Exercises the ini file that an OPC client controller and its partner share. Update reads and
 * resets the control flags and records info. SetRequestClose writes the close flag, and the
 * watchdog pair round-trips timestamps. ReadIni's waiting behaviour is also covered. Each test
 * runs inside a fresh TestSystem. Because every controller works only through that one file, the
 * tests write the file directly to stage input and read it back to check output.
 */
using MireTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class MireToTests
    {
        /// <summary>
        /// Reads the shared ini file back with each line trimmed, so the assertions match key=value
        /// entries regardless of surrounding whitespace.
        /// </summary>
        static List<string> IniLines()
        {
            return File.ReadAllLines(FOpcTools.GetOpcClientIniFileName()).Select(l => l.Trim()).ToList();
        }

        [Fact]
        public void Update_ConsumesControlFlags_AndWritesInfo()
        {
            using (new TestSystem())
            {
                // Stages both control flags as set, plus an unrelated section, to show that Update
                // resets the flags to 0 in place and leaves other sections' keys untouched.
                File.WriteAllLines(FOpcTools.GetOpcClientIniFileName(), new[] { "[CONTROL]", "BuildCsvFileForSetup=3", "CloseRequested=1", "[OTHER]", "Keep=yes" });
                OpcClientController oCC = new OpcClientController();
                // Update returns null on success, and the string it is given becomes the info that
                // ReadInfo later returns.
                Assert.Null(oCC.Update("DS1:2DPs;"));
                Assert.Equal(3, oCC.BuildCsvFileForSetup);
                Assert.True(oCC.CloseRequested);
                List<string> lines = IniLines();
                Assert.Contains("BuildCsvFileForSetup=0", lines);
                Assert.Contains("CloseRequested=0", lines);
                Assert.Contains("Keep=yes", lines);
                string info;
                Assert.Null(FOpcTools.ReadInfo(out info));
                Assert.Equal("DS1:2DPs;", info);

                // A pending setup request is kept until it is done; the next call sees no close request.
                File.WriteAllLines(FOpcTools.GetOpcClientIniFileName(), new[] { "[CONTROL]", "BuildCsvFileForSetup=5" });
                Assert.Null(oCC.Update(""));
                Assert.Equal(3, oCC.BuildCsvFileForSetup);
                Assert.False(oCC.CloseRequested);
            }
        }

        [Fact]
        public void Update_CreatesMissingFile()
        {
            using (new TestSystem())
            {
                File.Delete(FOpcTools.GetOpcClientIniFileName());
                OpcClientController oCC = new OpcClientController();
                Assert.Null(oCC.Update("X"));
                Assert.Equal(0, oCC.BuildCsvFileForSetup);
                // With no file present, Update creates one in exactly this order: the CONTROL
                // section with both flags at 0, then INFO holding the string passed in.
                Assert.Equal(new[] { "[CONTROL]", "BuildCsvFileForSetup=0", "CloseRequested=0", "[INFO]", "DPsFromDS=X" }, IniLines());
            }
        }

        [Fact]
        public void SetRequestClose_ReachesTheOtherSide()
        {
            using (new TestSystem())
            {
                // The controllers share no memory here: one writes the flag, and a fresh one
                // learns of it only by reading the file in Update.
                Assert.True(new OpcClientController().SetRequestClose(true));
                Assert.Contains("CloseRequested=1", IniLines());
                OpcClientController client = new OpcClientController();
                client.Update("");
                Assert.True(client.CloseRequested);
                Assert.True(new OpcClientController().SetRequestClose(false));
                Assert.Contains("CloseRequested=0", IniLines());
            }
        }

        [Fact]
        public void Watchdog_RoundTrip_AndMissingKey()
        {
            using (new TestSystem())
            {
                OpcClientController oCC = new OpcClientController();
                DateTime oldest = new DateTime(2026, 12, 14, 8, 30, 15), export = new DateTime(2026, 12, 14, 8, 0, 0);
                Assert.True(oCC.WriteOldestValueReadTimeStamp(oldest, export, 60, 3600));
                DateTime fileTime, o, e;
                int maxInterval, csvInterval;
                Assert.True(oCC.ReadOldestValueReadTimeStamp(out fileTime, out o, out e, out maxInterval, out csvInterval));
                Assert.Equal(oldest, o);
                Assert.Equal(export, e);
                Assert.Equal(60, maxInterval);
                Assert.Equal(3600, csvInterval);
                // The file time is compared with UtcNow, so it is expected in UTC and only a few
                // seconds old.
                Assert.True(Math.Abs((DateTime.UtcNow - fileTime).TotalSeconds) < 15);

                // A file holding only the oldest-value stamp still reads successfully, and the
                // missing export stamp comes back as DateTime.MinValue.
                File.WriteAllLines(FOpcTools.GetOpcClientIniFileName(), new[] { "[WATCHDOG]", "TimeStampOldestValue=1044576000", "MaxIntervalValueRead=60" });
                Assert.True(oCC.ReadOldestValueReadTimeStamp(out fileTime, out o, out e, out maxInterval, out csvInterval));
                Assert.Equal(new DateTime(2013, 2, 6), o);
                Assert.Equal(DateTime.MinValue, e);
                Assert.Equal(0, maxInterval);
            }
        }

        [Fact]
        public void ReadIni_FileBeingWritten_IsReadOnceComplete()
        {
            using (new TestSystem())
            {
                string ini = FOpcTools.GetOpcClientIniFileName();
                File.WriteAllText(ini, "");
                // The file exists but stays empty until a delayed task fills it 300 ms later, so
                // ReadIni must wait and return the full content rather than the empty file.
                System.Threading.Tasks.Task writer = System.Threading.Tasks.Task.Delay(300).ContinueWith(t => File.WriteAllLines(ini, new[] { "[CONTROL]", "CloseRequested=1" }));
                List<string> lines;
                Assert.Null(FOpcTools.ReadIni(ini, out lines));
                Assert.Equal(new[] { "[CONTROL]", "CloseRequested=1" }, lines);
                // Waiting on the writer keeps it from outliving the test and the folder that
                // Dispose deletes.
                writer.Wait();
            }
        }

        [Fact]
        public void ReadIni_MissingFile_GivesFileNotFoundAtOnce()
        {
            using (TestSystem sys = new TestSystem())
            {
                List<string> lines;
                DateTime start = DateTime.UtcNow;
                Exception ex = FOpcTools.ReadIni(Path.Combine(sys.Dir, "NONE.INI"), out lines);
                Assert.IsType<FileNotFoundException>(ex);
                Assert.Empty(lines);
                // A missing file is not waited for: ReadIni returns FileNotFoundException and an
                // empty list in well under 150 ms, unlike the empty-file case.
                Assert.True((DateTime.UtcNow - start).TotalMilliseconds < 150);
            }
        }
    }
}
