/*
 * Stores a DataPreparer configuration and loads it back from the XML file under the test system's
 * folder. It checks that the password reaches the file only in encrypted form and that loading
 * decrypts it again. It also checks that a missing or unreadable file still yields a configuration
 * filled with defaults, returned alongside the error.
 */
using DataPreparer_Config;
using DataPreparerToolsAndDef;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class DataPreparerConfigTests
    {
        [Fact]
        public void StoreAndLoad_KeepsThePasswordEncryptedInTheFile()
        {
            using (TestSystem sys = new TestSystem())
            {
                DatapreparerConfig dc = new DatapreparerConfig();
                dc.DB_Password = "Klartext-9";
                dc.DB_Hostname = "server1";
                dc.Delete_Mode = DPValues_Delete_Mode.No;
                dc.DaysToReadFromHDBperDeviceBeforeImport = 7;
                // StoreConfig and LoadConfig report failure by returning the exception rather than
                // throwing it, so null means success.
                Assert.Null(DatapreparerConfig.StoreConfig(dc));
                // Storing encrypts only what goes into the file; the object in memory keeps the
                // plain password.
                Assert.Equal("Klartext-9", dc.DB_Password);
                string xml = File.ReadAllText(Path.Combine(sys.Dir, "KONFIGPRGDATA", "DATAPREPARER", "DATAPREPARER.XML"));
                Assert.DoesNotContain("Klartext-9", xml);

                DatapreparerConfig loaded;
                Assert.Null(DatapreparerConfig.LoadConfig(out loaded));
                Assert.Equal("Klartext-9", loaded.DB_Password);
                Assert.Equal("server1", loaded.DB_Hostname);
                Assert.Equal(7, loaded.DaysToReadFromHDBperDeviceBeforeImport);
                Assert.Equal(dc.DB_DatabaseName_PREP, loaded.DB_DatabaseName_PREP);
                Assert.EndsWith("GARNENO_RAW_EMIS.FDB", loaded.DB_DatabaseName_RAW);
            }
        }

        [Fact]
        public void Load_BrokenOrMissingFile_GivesDefaultsAndTheError()
        {
            using (TestSystem sys = new TestSystem())
            {
                DatapreparerConfig dc;
                // In a fresh test system there is no file yet, so loading returns an error.
                Assert.NotNull(DatapreparerConfig.LoadConfig(out dc));
                Directory.CreateDirectory(Path.Combine(sys.Dir, "KONFIGPRGDATA", "DATAPREPARER"));
                File.WriteAllText(Path.Combine(sys.Dir, "KONFIGPRGDATA", "DATAPREPARER", "DATAPREPARER.XML"), "<DatapreparerConfig DB_Hostname=");
                // The cut-off attribute makes the XML unreadable; the deserializer's
                // InvalidOperationException is returned, while dc still receives a default
                // configuration, as the lines below check.
                Assert.IsType<InvalidOperationException>(DatapreparerConfig.LoadConfig(out dc));
                Assert.Equal("localhost", dc.DB_Hostname);
                Assert.Equal("garneno", dc.DB_Password);
                Assert.Equal(90, dc.DaysToReadFromHDBperDeviceBeforeImport);
            }
        }
    }
}
