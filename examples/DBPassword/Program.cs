using DataPreparer_Config;
using DB_Password;
using Microsoft.Win32;
using System;
using System.IO;

namespace DBPasswordExample
{
    /// <summary>
    /// Example of 006 and 002: reads the database password of GARNENO, changes it on the Firebird
    /// server with gsec and back, then stores and loads the DataPreparer's configuration. The
    /// argument is the system folder that the registry is pointed at.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARNENO\SYSTEM"))
                key.SetValue("SYSTEMDIR", Path.GetFullPath(args[0]));

            string pw = new DB_password("<encryption-key>").Get_Firebird_PW_For_User_GARNENO();
            Console.WriteLine("Password of GARNENO: " + pw);
            Exception e = DB_password.ChangePassword("GARNENO", "wrong", "Example-1");
            Console.WriteLine("Change with a wrong old password: " + e.GetType().Name + ": " + e.Message.Trim());
            Console.WriteLine("Change to Example-1: " + (DB_password.ChangePassword("GARNENO", pw, "Example-1") ?? (object)"ok"));
            Console.WriteLine("Change back: " + (DB_password.ChangePassword("GARNENO", "Example-1", pw) ?? (object)"ok"));

            DatapreparerConfig dc;
            e = DatapreparerConfig.LoadConfig(out dc);
            Console.WriteLine("Load DATAPREPARER.XML: " + (e == null ? "ok" : e.GetType().Name + ", defaults"));
            Console.WriteLine(dc);
            dc.DaysToReadFromHDBperDeviceBeforeImport = 30;
            Console.WriteLine("Store: " + (DatapreparerConfig.StoreConfig(dc) ?? (object)"ok"));
            Console.WriteLine(File.ReadAllText(Path.Combine(args[0], "KONFIGPRGDATA", "DATAPREPARER", "DATAPREPARER.XML")));
            e = DatapreparerConfig.LoadConfig(out dc);
            Console.WriteLine("Load again: " + (e == null ? "ok" : e.Message) + ", password " + dc.DB_Password + ", days " + dc.DaysToReadFromHDBperDeviceBeforeImport);
            return 0;
        }
    }
}
