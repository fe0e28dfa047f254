using Softing.OPCToolbox.Client;

namespace DABrowse
{
    /// <summary>
    /// The editor's connection to one OPC server: the toolkit's application and one session for
    /// browsing its address space.
    /// </summary>
    public class OpcClient
    {
        private Application m_instance = null;
        private MyDaSession m_daSession = null;
        private ExecutionOptions m_executionOptions = null;

        public int Initialize()
        {
            m_instance = Application.Instance;
            return m_instance.Initialize();
        }

        /// <summary>
        /// Creates the session of the URL and connects it synchronously.
        /// </summary>
        public int InitializeDaObjects(string url)
        {
            m_executionOptions = new ExecutionOptions();
            m_daSession = new MyDaSession(url);
            return m_daSession.Connect(true, false, m_executionOptions);
        }

        public MyDaSession GetSession()
        {
            return m_daSession;
        }

        public ExecutionOptions GetExecutionOptions()
        {
            return m_executionOptions;
        }

        public void Terminate()
        {
            if (m_daSession != null)
            {
                if (m_daSession.CurrentState != EnumObjectState.UNCONNECTED) m_daSession.Disconnect(new ExecutionOptions());
                m_instance.RemoveDaSession(m_daSession);
                m_daSession = null;
            }
            m_instance.Terminate();
        }
    }
}
