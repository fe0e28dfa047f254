using Softing.OPCToolbox;
using Softing.OPCToolbox.Client;
using System.Windows.Forms;

namespace OPC_Server_Browser
{
    /// <summary>
    /// Dialog that lists the OPC servers the toolkit finds and lets the user choose one.
    /// </summary>
    public class OpcForm : Form
    {
        ListBox lbServers = new ListBox();

        public OpcForm(string[] Urls)
        {
            Text = "OPC-Server auswählen";
            Width = 420;
            Height = 320;
            StartPosition = FormStartPosition.CenterScreen;
            Button bOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button bCancel = new Button() { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            lbServers.Dock = DockStyle.Fill;
            lbServers.Items.AddRange(Urls);
            lbServers.DoubleClick += delegate { if (lbServers.SelectedItem != null) DialogResult = DialogResult.OK; };
            Controls.Add(lbServers);
            Controls.Add(bOK);
            Controls.Add(bCancel);
            AcceptButton = bOK;
            CancelButton = bCancel;
        }

        /// <summary>
        /// Shows the servers and returns the URL of the chosen one; "" on cancel.
        /// </summary>
        public static string Select_OPC_Server()
        {
            string[] Urls;
            if (!ResultCode.SUCCEEDED(new ServerBrowser().Browse(out Urls))) Urls = new string[0];
            using (OpcForm f = new OpcForm(Urls))
            {
                if (f.ShowDialog() != DialogResult.OK || f.lbServers.SelectedItem == null) return string.Empty;
                return (string)f.lbServers.SelectedItem;
            }
        }
    }
}
