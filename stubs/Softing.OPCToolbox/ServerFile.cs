// Stand-in for the OPC DA servers that the Softing OPC toolkit talks to: each server on this machine
// is a plain text file, read anew on every call, so that a user can edit it while it is served.
//   <item ID> = <value> [; <quality>]                       an item; its dotted ID gives the browse tree
//   <item ID> #<property ID> <name> = <value> [; <quality>] a property of the item (no item ID: of the
//                                                           server); it is read as "<item ID>#<property ID>"
// The quality is a name of EnumQuality or a number, GOOD when left out. Lines without "=" are ignored.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Softing.OPCToolbox.Client
{
    internal class ServerItem
    {
        public string ItemId;
        public string Owner;        // null for an item, the owner's item ID for a property
        public uint PropertyId;
        public string PropertyName;
        public object Value;
        public EnumQuality Quality;
    }

    internal static class ServerFile
    {
        /// <summary>
        /// The folder of the server files: the environment variable OPC_SERVER_DIR, else
        /// OPCServers in the common application data folder.
        /// </summary>
        public static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("OPC_SERVER_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OPCServers");
                return dir;
            }
        }

        /// <summary>
        /// The file of the server that an URL "opcda://[host]/&lt;name&gt;[/...]" names, where the host is this
        /// machine; null for any other URL.
        /// </summary>
        public static string FileOf(string url)
        {
            const string scheme = "opcda://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
            string[] parts = url.Substring(scheme.Length).Split('/');
            string host = parts[0];
            if (host != "" && !host.Equals("localhost", StringComparison.OrdinalIgnoreCase) && host != "127.0.0.1"
                && !host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return null;
            if (parts.Length < 2 || parts[1].Trim() == "" || parts[1].IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            return Path.Combine(Dir, parts[1].Trim() + ".txt");
        }

        public static string[] ServerUrls()
        {
            if (!Directory.Exists(Dir)) return new string[0];
            string[] files = Directory.GetFiles(Dir, "*.txt");
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < files.Length; i++) files[i] = "opcda:///" + Path.GetFileNameWithoutExtension(files[i]);
            return files;
        }

        /// <summary>
        /// The items and properties of the file as it is now; null when it cannot be read.
        /// </summary>
        public static List<ServerItem> Load(string file)
        {
            string[] lines;
            try { lines = File.ReadAllLines(file); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException) { return null; }
            List<ServerItem> items = new List<ServerItem>();
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                ServerItem item = new ServerItem();
                string id = line.Substring(0, eq).Trim();
                int hash = id.IndexOf('#');
                if (hash >= 0)
                {
                    string[] prop = id.Substring(hash + 1).Trim().Split(new[] { ' ' }, 2);
                    if (!uint.TryParse(prop[0], out item.PropertyId)) continue;
                    item.Owner = id.Substring(0, hash).Trim();
                    item.PropertyName = prop.Length > 1 ? prop[1].Trim() : prop[0];
                    id = item.Owner + "#" + item.PropertyId;
                }
                item.ItemId = id;
                string value = line.Substring(eq + 1);
                int semi = value.LastIndexOf(';');
                if (semi >= 0 && Enum.TryParse(value.Substring(semi + 1).Trim(), true, out item.Quality)) value = value.Substring(0, semi);
                else item.Quality = EnumQuality.GOOD;
                item.Value = ParseValue(value.Trim());
                items.Add(item);
            }
            return items;
        }

        static object ParseValue(string s)
        {
            bool b;
            double d;
            if (bool.TryParse(s, out b)) return b;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out d)) return d;
            return s;
        }
    }
}
