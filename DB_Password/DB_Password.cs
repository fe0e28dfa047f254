/*
 * Changes a Firebird user's password by running gsec.exe against the last security*.fdb found
 * under the Firebird directory. It also stores and reads a hex-encoded copy of the password in
 * FB_Database.ini. The INI path comes from the SYSTEMDIR registry value through GetSystempfad,
 * GetDatabaseConfigPath and GetDatabaseConfigFileName. Each of these returns an empty string when
 * the step before it did. Failures are returned as Exception values rather than thrown, and null
 * means success. When the file or the entry is missing, the read side falls back to the default
 * passwords for the two known users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using FRAKONET_Tools;
namespace DB_Password
{
    public class DB_password
    {
        /// <summary>
        /// Holds the stderr text of the last gsec run that produced output. It is static, so all
        /// callers share it and each run overwrites it.
        /// </summary>
        public static string Outputdata;

        /// <summary>
        /// User names are compared against the upper-cased input. The default passwords are
        /// returned when no stored entry exists.
        /// </summary>
        public const string UserGARNENO = "GARNENO";
        public const string UserGARNENO_DefaultPassword = "garneno";
        public const string UserADMIN = "SYSDBA";
        public const string UserADMIN_DefaultPassword = "masterkey";

        /// <summary>
        /// The same key is given to CodeDecode for encoding and for decoding.
        /// </summary>
        private string key;

        public DB_password(string key)
        {
            this.key = key;
        }

        /// <summary>
        /// Opens the registry key read-only and returns an empty string when either the key or the
        /// SYSTEMDIR value is missing. The result is later concatenated with a relative folder
        /// without adding a separator.
        /// </summary>
        static string GetSystempfad()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GARNENO\SYSTEM", false);

            if (key != null)
            {
                string sysPath = (string)key.GetValue("SYSTEMDIR");
                if (sysPath == null)
                    return String.Empty;
                else
                    return SWTOOLS.swtools.ibksl(sysPath);
            }
            else
                return String.Empty;
        }

        static string GetDatabaseConfigPath()
        {
            string sysPath = GetSystempfad();
            if (sysPath == String.Empty)
                return sysPath;
            else
                return sysPath + @"KONFIGPRGDATA\DATABASE\";
        }

        /// <summary>
        /// For example, a system directory of "D:\Sys\" gives
        /// "D:\Sys\KONFIGPRGDATA\DATABASE\FB_Database.ini".
        /// </summary>
        internal static string GetDatabaseConfigFileName()
        {
            string sysPath = GetDatabaseConfigPath();
            if (sysPath == String.Empty)
                return sysPath;
            else
                return sysPath + @"FB_Database.ini";
        }

        /// <summary>
        /// Quotes a value as one command-line argument. Backslashes before a quote are doubled and
        /// the quote is escaped, so a\"b becomes "a\\\"b". Trailing backslashes are doubled so they
        /// cannot escape the closing quote, so ab\ becomes "ab\\". Null gives "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                return "\"\"";
            string escaped = Regex.Replace(value, @"(\\*)""", "$1$1\\\"");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Passwort eines Benutzer ändern
        /// </summary>
        public static Exception ChangePassword(string User, string OldPW, string NewPW)
        {
            // The process is created outside the try so that the finally block disposes it on
            // every return path.
            Process ChangePW = new Process();

            try
            {
                string fbPath = FTools.GetFirbirdPath();
                string fbBinPath;

                // "bin\" is appended directly, so the Firebird path is expected to end with a
                // separator.
                if (fbPath != null && fbPath != String.Empty)
                    fbBinPath = fbPath + @"bin\";
                else
                    return new FirebirdPathNotFoundException("Firbird path not found!");

                string gsecPath = fbBinPath + @"gsec.exe";
                // Searches all subfolders, and an exception from the search is caught and
                // returned. With no match, a FileNotFoundException is returned.
                List<string> fdbPaths = Directory.EnumerateFiles(fbPath, "security*.fdb", SearchOption.AllDirectories).ToList();

                if (fdbPaths.Count == 0)
                    return new FileNotFoundException(DB_Password.Properties.Resources.Die_SecurityDatenbank_wurde_nicht_gefunden_Bitte_installieren_Sie_Firebird_neu);

                // After the default string sort, the last entry is used; for example,
                // security2.fdb and security3.fdb give security3.fdb.
                fdbPaths.Sort();
                string fdbPath = fdbPaths[fdbPaths.Count - 1];

                ChangePW.StartInfo.FileName = gsecPath;

          
                // Logs in as the same user with the old password, and -mo with -pw sets that
                // user's new password. The localhost: prefix makes gsec reach the database through
                // the server on this machine.
                ChangePW.StartInfo.Arguments =
                    "-user " + QuoteArgument(User) + " -pass " + QuoteArgument(OldPW) +
                    " -database \"localhost:" + fdbPath+"\"" +
                    " -mo " + QuoteArgument(User) + " -pw " + QuoteArgument(NewPW);

                ChangePW.StartInfo.Verb = "Open";
                ChangePW.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute must be false for stderr to be redirected.
                ChangePW.StartInfo.UseShellExecute = false;
                ChangePW.StartInfo.RedirectStandardError = true;

                if (ChangePW.Start())
                {
                    // Stderr is read asynchronously before waiting, so a full pipe cannot stall
                    // gsec while this thread waits.
                    Task<string> errorText = ChangePW.StandardError.ReadToEndAsync();
                    // Waits up to 10000 ms. On timeout the process is killed and a
                    // ProgramExcecutionException naming gsec.exe is returned.
                    if (!ChangePW.WaitForExit(10000))
                    {
                        ChangePW.Kill();
                        return new ProgramExcecutionException(string.Format(DB_Password.Properties.Resources._0_wurde_nicht_innerhalb_der_erwarteten_Zeit_beendet, ChangePW.StartInfo.FileName));
                    }
                    Outputdata = errorText.Result;
                    // Any stderr text is treated as a result. The help hint is removed, output
                    // starting with "Warning - " becomes a DatabaseSecurityWarning, and anything
                    // else becomes a DatabaseSecurityException.
                    if (Outputdata != String.Empty)
                    {
                        Outputdata = Outputdata.Replace("use gsec -? to get help\r\n", "");
                        if (Outputdata.StartsWith("Warning - "))
                            return new DatabaseSecurityWarning(Outputdata);
                        else
                            return new DatabaseSecurityException(Outputdata);
                    }
                }
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                ChangePW.Dispose();
            }

            return null;
        }

        /// <summary>
        /// Creates the config folder when needed and loads any existing lines. It then sets
        /// Password in section USER_&lt;UPPER&gt; via swtools.INI_Write_String, which receives the
        /// list by ref, and rewrites the whole file. An empty config path returns an
        /// ApplicationException.
        /// </summary>
        internal Exception Set_DB_PasswordInINI(string user, string Password)
        {
            string dbConfigPath = GetDatabaseConfigPath();

            List<string> inidata = new List<string>();

            if (dbConfigPath == String.Empty)
                return new ApplicationException(DB_Password.Properties.Resources.Der_Pfad_zur_FirebirdDatenbankIniDatei_konnte_nicht_aus_der_Registry_gelesen_werrden_);
            else
            {
                try
                {
                    if (!Directory.Exists(dbConfigPath))
                        Directory.CreateDirectory(dbConfigPath);

                    string FB_Database_FilePath = GetDatabaseConfigFileName();

                    if (File.Exists(FB_Database_FilePath))
                        inidata = File.ReadAllLines(FB_Database_FilePath).ToList();

                    SWTOOLS.swtools.INI_Write_String(ref inidata, string.Format("USER_{0}", user.ToUpper()), "Password", GetCodedPWString(Password));

                    File.WriteAllLines(FB_Database_FilePath, inidata);
                  
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
        }

        
        /// <summary>
        /// The window also uses this to show the exact value to enter by hand when the read-back
        /// check fails.
        /// </summary>
        internal string GetCodedPWString(string Password)
        {
            return new SWTOOLS.CodeDecode(key).CodeToHexStr(Password);
        }


        #region Databasepasswort lesen
        /// <summary>
        /// Assigns Password on every path. With no file, or with an empty entry, "garneno" yields
        /// "garneno", "sysdba" yields "masterkey" and other users get an empty string. On an
        /// exception, Password is empty and the exception is returned.
        /// </summary>
        private Exception Get_DB_PasswordFromINI(string user, out string Password)
        {
            string dbIniFilePath = GetDatabaseConfigFileName();

            if (!File.Exists(dbIniFilePath))
            {
                if (user.ToUpper() == UserGARNENO)
                    Password = UserGARNENO_DefaultPassword;
                else if (user.ToUpper() == UserADMIN)
                    Password = UserADMIN_DefaultPassword;
                else
                    Password = string.Empty;

                return null;
            }
            else
            {
                List<string> inidata = new List<string>();

                try
                {
                    inidata = File.ReadAllLines(dbIniFilePath).ToList();

                    string Password_Hex = SWTOOLS.swtools.INI_GetString(inidata, string.Format("USER_{0}", user.ToUpper()), "Password");


                    if (!String.IsNullOrEmpty(Password_Hex))
                        Password = GetPasswortFromCodedPW(Password_Hex);
                    else
                    {
                        if (user.ToUpper() == UserGARNENO)
                            Password = UserGARNENO_DefaultPassword;
                        else if (user.ToUpper() == UserADMIN)
                            Password = UserADMIN_DefaultPassword;
                        else
                            Password = string.Empty;
                    }


                    return null;
                }
                catch (Exception ex)
                {
                    Password = string.Empty;
                    return ex;
                }

            }
        }

        private string GetPasswortFromCodedPW(string sCodedPW)
        {
            return new SWTOOLS.CodeDecode(key).DecodeFromHexStr(sCodedPW);
        }

        /// <summary>
        /// Collapses a read error into an empty string, so callers cannot tell it apart from an
        /// empty stored password.
        /// </summary>
        public string Get_Firebird_PW_For_User_GARNENO()
        {
            string fb_PW;
            Exception err;
            err = Get_DB_PasswordFromINI(UserGARNENO, out fb_PW);
            if (err == null)
                return fb_PW;
            else
                return string.Empty;
        }

        public string Get_Firebird_PW_For_User_SYSDBA()
        {
            string fb_PW;
            Exception err;
            err = Get_DB_PasswordFromINI(UserADMIN, out fb_PW);
            if (err == null)
                return fb_PW;
            else
                return string.Empty;
        }



        #endregion
    }


    /// <summary>
    /// Returned for gsec stderr output that does not start with "Warning - ".
    /// </summary>
    public class DatabaseSecurityException : ApplicationException
    {
        public DatabaseSecurityException(string Message)
            : base(Message)
        { }
    }

    /// <summary>
    /// Returned when gsec does not exit within the timeout.
    /// </summary>
    public class ProgramExcecutionException : ApplicationException
    {
        public ProgramExcecutionException(string Message)
            : base(Message)
        { }
    }

    public class InifileRreadWriteExcecutionException : ApplicationException
    {
        public InifileRreadWriteExcecutionException(string Message)
            : base(Message)
        { }
    }

    /// <summary>
    /// Returned for gsec stderr output starting with "Warning - "; the window treats it as success.
    /// </summary>
    public class DatabaseSecurityWarning : ApplicationException
    {
        public DatabaseSecurityWarning(string Message)
            : base(Message)
        { }
    }

    /// <summary>
    /// Returned when the Firebird path is null or empty.
    /// </summary>
    public class FirebirdPathNotFoundException : ApplicationException
    {
        public FirebirdPathNotFoundException(string Message)
            : base(Message)
        { }
    }
}
