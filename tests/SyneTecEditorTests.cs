/*
 * Drives the OPC client from the OutProc wrapper against a server defined by a text file. The test
 * writes a folder of server files and points OPC_SERVER_DIR at it. It then connects to the server
 * named after the file, browses branches, leaves and the root's properties, and terminates. It
 * also checks that a server name with no file fails both to connect and to browse. The variable
 * and the folder are cleared afterwards.
 */
using DABrowse;
using Softing.OPCToolbox;
using Softing.OPCToolbox.Client;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class SyneTecEditorTests
    {
        /// <summary>
        /// The editor's way to a server (MainWindow.InitOPC, InitOPCTree): connect through OutProc's
        /// client, browse branches, leaves and the server's properties, then close.
        /// </summary>
        [Fact]
        public void OpcClient_ConnectsAndBrowsesServer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "opcservers_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Dotted names form a branch with leaves, a plain name is a top-level leaf, and the
            // line starting with #100 is expected back as a server property with an id of 100 or
            // more.
            File.WriteAllLines(Path.Combine(dir, "Anlage.txt"), new[] { "Kessel.Temp = 21,5", "Kessel.Pumpe = True ; BAD", "Zaehler = 7", "#100 Hersteller = ACME" });
            Environment.SetEnvironmentVariable("OPC_SERVER_DIR", dir);
            try
            {
                OutProc outProc = new OutProc();
                outProc.CreateOpcClient();
                OpcClient client = outProc.OpcClient;
                Assert.True(ResultCode.SUCCEEDED(client.Initialize()));
                // The URL path Anlage selects the file Anlage.txt written above.
                Assert.True(ResultCode.SUCCEEDED(client.InitializeDaObjects("opcda:///Anlage")));
                MyDaSession session = client.GetSession();
                Assert.True(session.isConnected());

                DaAddressSpaceElement[] elements;
                DaAddressSpaceElementBrowseOptions options = new DaAddressSpaceElementBrowseOptions() { ElementTypeFilter = EnumAddressSpaceElementType.BRANCH };
                Assert.True(ResultCode.SUCCEEDED(session.Browse("", "", options, out elements, client.GetExecutionOptions())));
                // The BRANCH filter drops the top-level leaf Zaehler, leaving only Kessel.
                Assert.Equal(new[] { "Kessel" }, elements.Select(e => e.Name));
                DaAddressSpaceElement kessel = elements[0];
                options.ElementTypeFilter = EnumAddressSpaceElementType.LEAF;
                Assert.True(ResultCode.SUCCEEDED(session.Browse(kessel.ItemId, kessel.ItemPath, options, out elements, client.GetExecutionOptions())));
                // Leaves come back with full item ids, in the order the file lists them.
                Assert.Equal(new[] { "Kessel.Temp", "Kessel.Pumpe" }, elements.Select(e => e.ItemId));
                Assert.True(elements.All(e => e.IsLeaf));

                // A root element with an empty id and path is bound to the session by hand, so
                // that its property query reaches the server.
                DaAddressSpaceElement root = new DaAddressSpaceElement(EnumAddressSpaceElementType.BRANCH, "", "", "", IntPtr.Zero, null) { Session = session };
                DaProperty[] properties;
                Assert.True(ResultCode.SUCCEEDED(root.GetDaProperties(new DaGetPropertiesOptions(), out properties, client.GetExecutionOptions())));
                Assert.Equal("Hersteller", properties.Single(p => p.Id >= 100).Name);

                client.Terminate();
                // Terminate also disconnects the session obtained earlier.
                Assert.False(session.isConnected());

                // A server without a file cannot be connected, and browsing it gives nothing.
                client.Initialize();
                // Fehlt has no file in the folder, so connecting fails and the session then has
                // nothing to browse.
                Assert.False(ResultCode.SUCCEEDED(client.InitializeDaObjects("opcda:///Fehlt")));
                Assert.False(ResultCode.SUCCEEDED(client.GetSession().Browse("", "", options, out elements, client.GetExecutionOptions())));
                client.Terminate();
            }
            finally
            {
                // Runs even when an assertion fails, so the variable does not leak into later
                // tests.
                Environment.SetEnvironmentVariable("OPC_SERVER_DIR", null);
                Directory.Delete(dir, true);
            }
        }
    }
}
