// Stand-in for DatenLoader.exe, the outside program that imports CSV files into the archive of a
// project. It takes the arguments the OPC client passes,
//   /PROJEKT: name="<project>" /CSVIMPORT: dsid=<DS>, filename="<CSV file>"
// appends the [DATA] rows of that data collector (device number / 256 = DS) to the plain archive
// file ARCHIV_<project>_DS<nn>.CSV beside this exe, and writes the result file
// DatenLoader_<user>_<project>.ERG there: "Status=<rows imported>" (-1030 when there are none,
// -1 on an error), then one message a line. It checks no licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DatenLoader
{
    static class Program
    {
        static int Main(string[] args)
        {
            string project = Argument(args, "name=");
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            List<string> messages = new List<string>();
            int status;
            try
            {
                int ds = int.Parse(Argument(args, "dsid=").TrimEnd(','));
                string csv = Argument(args, "filename=");
                List<string> rows = new List<string>();
                bool data = false;
                foreach (string row in File.ReadAllLines(csv, Encoding.GetEncoding(1252)))
                {
                    if (row.StartsWith("[")) data = row.Trim() == "[DATA]";
                    else if (data && !row.StartsWith("//") && row.Split(';').Length > 6 && int.Parse(row.Split(';')[1]) / 256 == ds) rows.Add(row);
                }
                File.AppendAllLines(Path.Combine(dir, string.Format("ARCHIV_{0}_DS{1:00}.CSV", project, ds)), rows);
                status = rows.Count > 0 ? rows.Count : -1030;
                messages.Add(string.Format("INFO: DS_ID={0}; {1}", ds, rows.Count > 0 ? rows.Count + " Datensätze eingelesen" : "keine Datensätze für Einlesen vorhanden"));
            }
            catch (Exception ex)
            {
                status = -1;
                messages.Add("ERROR: " + ex.Message);
            }
            string stamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + ": ";
            File.WriteAllLines(Path.Combine(dir, string.Format("DatenLoader_{0}_{1}.ERG", Environment.UserName, project)),
                new[] { "Status=" + status }.Concat(messages.Select(m => stamp + m)));
            return status < 0 ? 1 : 0;
        }

        static string Argument(string[] args, string name)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(name));
            return arg == null ? "" : arg.Substring(name.Length);
        }
    }
}
