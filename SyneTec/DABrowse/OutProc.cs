using Softing.OPCToolbox;
using Softing.OPCToolbox.Client;


namespace DABrowse
{
     public class MyDaSession : DaSession
    {
        bool m_connected = false;

        public MyDaSession(string url):base(url)
        {
            this.StateChangeCompleted += new StateChangeEventHandler(this.HandleStateChanged);

        }

        /// <summary>
        /// Reflects only the last completed state change; false until one is reported.
        /// </summary>
        public bool isConnected()
        {
            return m_connected;
        }
        public void HandleStateChanged(
            ObjectSpaceElement sender, EnumObjectState state)
        {
            // Any state other than CONNECTED clears the flag.
            if (state == EnumObjectState.CONNECTED)
            {
                m_connected = true;
            }
            else
            {
                m_connected = false;
            }
        } // HandleStateChanged()
    }
    public class OutProc
        {
            /// <summary>
            /// Static, so every OutProc instance shares one client; it stays null until
            /// CreateOpcClient runs.
            /// </summary>
            private static OpcClient m_opcClient = null; /// <summary>
            /// The one and only instance of the OpcClient object. All
            /// objects in the client have to be created within this object.
            /// </summary>
            public OpcClient OpcClient
            {
                get { return m_opcClient; }
            } // property OpcClient

            /// <summary>
            /// create the OpcClient object
            /// </summary>
            public void CreateOpcClient()
            {
                // Repeated calls keep the first client rather than replacing it.
                if (m_opcClient == null)
                {
                    m_opcClient = new OpcClient();
                }
               
               
            } // CreateOpcClient()








        }








}
