/*
 * Tests the password helpers. DB_password reads the Firebird passwords of two users, falling back
 * to defaults while no entry exists, stores a new one in encoded form and changes a password on
 * the running server; CodeDecode turns text into hex and back under a key; GetEintrag cuts a value
 * out of a string between markers.
 */
using DataPreparer_Config;
using DB_Password;
using SWTOOLS;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 006: the database passwords in FB_Database.ini and their change on the Firebird server that
    /// .ci/firebird runs on this machine (user GARNENO with the password "garneno").
    /// </summary>
    public class DBPasswordTests
    {
        /// <summary>
        /// The same key is used for writing and for reading back the stored password.
        /// </summary>
        const string DialogKey = "<encryption-key>";

        [Fact]
        public void ReadsDefault_ThenThePasswordStoredOnTheDialogsPath()
        {
            using (TestSystem sys = new TestSystem())
            {
                DB_password pw = new DB_password(DialogKey);
                Assert.Equal("garneno", pw.Get_Firebird_PW_For_User_GARNENO());
                Assert.Equal("masterkey", pw.Get_Firebird_PW_For_User_SYSDBA());

                // A null result means the password was stored. The file must then hold a
                // USER_GARNENO section but not the plain text, while SYSDBA keeps its default.
                Assert.Null(pw.Set_DB_PasswordInINI("garneno", "Geheim-1"));
                string ini = File.ReadAllText(DB_password.GetDatabaseConfigFileName());
                Assert.Contains("[USER_GARNENO]", ini);
                Assert.DoesNotContain("Geheim-1", ini);
                Assert.Equal("Geheim-1", pw.Get_Firebird_PW_For_User_GARNENO());
                Assert.Equal("masterkey", pw.Get_Firebird_PW_For_User_SYSDBA());
                // The DataPreparer's configuration takes its default from the same entry.
                Assert.Equal("Geheim-1", new DatapreparerConfig().DB_Password);
            }
        }

        [Fact]
        public void ChangePassword_OnTheFirebirdServer()
        {
            Assert.IsType<DatabaseSecurityException>(DB_password.ChangePassword("GARNENO", "falsch", "neu"));
            // ChangePassword returns the exception instead of throwing it, and a wrong current
            // password gives DatabaseSecurityException. The last call restores the first password;
            // if an assert fails before it, the server keeps the changed password for later runs.
            Assert.Null(DB_password.ChangePassword("GARNENO", "garneno", "Neu-2"));
            // Only the new password opens the account now.
            Assert.IsType<DatabaseSecurityException>(DB_password.ChangePassword("GARNENO", "garneno", "x"));
            Assert.Null(DB_password.ChangePassword("GARNENO", "Neu-2", "garneno"));
        }

        [Fact]
        public void CodeDecode_OnlyTheSameKeyGivesTheTextBack()
        {
            string hex = new CodeDecode("A").CodeToHexStr("Passwort äö");
            // The hex uses upper-case digits only. Three digits cannot form whole bytes, so
            // decoding them throws FormatException.
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.Equal("Passwort äö", new CodeDecode("A").DecodeFromHexStr(hex));
            Assert.NotEqual("Passwort äö", new CodeDecode("B").DecodeFromHexStr(hex));
            Assert.Throws<FormatException>(() => new CodeDecode("A").DecodeFromHexStr("ABC"));
        }

        [Fact]
        public void GetEintrag_TakesTheTextBetweenTheMarkers()
        {
            // GetEintrag gives the text after the start marker up to the first of the end markers
            // split at '|', or up to the end of the string. An empty start marker starts at the
            // beginning, while a missing start marker or a null string gives "".
            Assert.Equal("de", "de-DE".GetEintrag(0, "", "-", false));
            Assert.Equal("12", swtools.GetEintrag("x DS=12/GR=3", 0, "DS=", "/|,| ", false));
            Assert.Equal("3", swtools.GetEintrag("x DS=12/GR=3", 0, "GR=", "/|,| ", false));
            Assert.Equal("", swtools.GetEintrag("x DS=12", 0, "GR=", "/", false));
            Assert.Equal("", swtools.GetEintrag(null, 0, "", "-", false));
        }
    }
}
