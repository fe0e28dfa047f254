/*
 * Wraps one Softing OPC DA client session for one configured OPC server. Init_and_Connect
 * initialises the toolkit's shared Application, opens a session to the server URL and connects
 * asynchronously. It builds one Group per time event holding that server's data points, then polls
 * until the state-change callback reports CONNECTED or 10 s pass. Read completions are forwarded
 * through ReadCompleted and stop the read-timeout timer of the matching group. DeInit disconnects
 * and removes the session; a static counter under SyncStatic lets only the last session of the
 * process terminate the Application.
 */
using ConfigFile;
using MireTo;
using Softing.OPCToolbox;
using Softing.OPCToolbox.Client;
using SWTOOLS;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SyneTec
{
    class Softing_OPC_DaSession
    {
        public static int Activate_OPC_Licence()
        {
            // Activate returns the toolkit's result code; the manager's constructor treats 0 as
            // success.
            int sc = Application.Instance.Activate(Softing.OPCToolbox.EnumFeature.DA_CLIENT, "XXXX-XXXX-XXXX-XXXX-XXXX");
            return sc;
        }

        Application opcApplication;
        DaSession daSession;
        public EnumObjectState AktObjectState = EnumObjectState.UNCONNECTED;
        ExecutionOptions exOp;

        public event SessionReadEventHandler ReadCompleted;

        ushort opcServerId;
        OPCCLIENT_SETTINGS config;

        public List<Group> Groups;

        public static object SyncStatic = new object();
        /// <summary>
        /// Sessions of the process created and not yet de-initialised; they share the one toolkit
        /// application, which the last of them terminates.
        /// </summary>
        static int activeSessions = 0;

        public Softing_OPC_DaSession(ushort OpcServerId, OPCCLIENT_SETTINGS Config)
        {
            opcServerId = OpcServerId;
            config = Config;
        }
        public OPCErrors Init_and_Connect()
        {
            // Every session of the process uses the same Application.Instance.
            opcApplication = Application.Instance;
            Groups = new List<Group>();
            uint TraceLevel = 0xFFFF000F;
            opcApplication.EnableTracing((EnumTraceGroup)TraceLevel, (EnumTraceGroup)TraceLevel,
                                         EnumTraceGroup.OTB_TRACEGROUP_USERAPPLICATION, EnumTraceGroup.OTB_TRACEGROUP_USERAPPLICATION, swtools.GetCommonDocumentsDirForThisApplication() + "Trace.txt", 1000000, 0);

            int sc = opcApplication.Initialize();

            OPCSERVER opcs = OPCSERVER.Find(opcServerId);
            // Returning here leaves daSession null and the counter unchanged, which is the case
            // DeInit returns early for.
            if (opcs == null) return OPCErrors.errServerIdNotFound;

            daSession = new DaSession(opcs.URL);
            // Counted before the validity check, so an invalid session still counts and DeInit
            // must run to remove it and decrement.
            lock (SyncStatic) activeSessions++;
            if (!daSession.Valid) return OPCErrors.errDataSessionNotValid;

            exOp = new ExecutionOptions();
            exOp.ExecutionType = EnumExecutionType.ASYNCHRONOUS;

            daSession.ReadCompleted += new SessionReadEventHandler(daSession_ReadCompleted);
            daSession.StateChangeCompleted += new StateChangeEventHandler(daSession_StateChangeCompleted);

            // All connects and DeInit calls share this lock, so another session's connect or
            // teardown waits for up to the 10 s poll below; the state is set by the callback,
            // which does not take the lock.
            lock (SyncStatic)
            {
                sc = daSession.Connect(true, false, exOp);
                if (ResultCode.SUCCEEDED(sc))
                {
                    // Groups are built as soon as the connect call succeeds, before CONNECTED is
                    // reported.
                    Groups = Init_OPC_DP_Groups(daSession, exOp);
                    Stopwatch sw = Stopwatch.StartNew();
                    bool timeout = false;
                    // Polls every 100 ms: CONNECTED at 2.35 s ends the loop at the next check,
                    // near 2.4 s, with OK, while no state change gives errConnectFailed after just
                    // over 10 s.
                    do
                    {
                        Thread.Sleep(100);
                        timeout = (sw.ElapsedMilliseconds > 10000);
                    }
                    while (AktObjectState != EnumObjectState.CONNECTED && !timeout);
                    if (!timeout) return OPCErrors.OK;
                    else return OPCErrors.errConnectFailed;
                }
                else return OPCErrors.errConnectFailed;
            }
        }
        /// <summary>
        /// Decrements under SyncStatic, the same lock as the increment, and must run once for each
        /// created session.
        /// </summary>
        public OPCErrors DeInit()
        {
            lock (SyncStatic)
            {
                // No session was created when the server is not in the configuration.
                if (daSession == null) return OPCErrors.OK;
                if (daSession.CurrentState != EnumObjectState.UNCONNECTED)
                {
                    // Waits at most 10 s for the state UNCONNECTED, as the connect does; the
                    // session is removed either way.
                    daSession.Disconnect(new ExecutionOptions());
                    Stopwatch sw = Stopwatch.StartNew();
                    do
                    {
                        Thread.Sleep(200);
                    }
                    while (daSession.CurrentState != EnumObjectState.UNCONNECTED && sw.ElapsedMilliseconds <= 10000);
                }
                // The session is removed even if it did not reach UNCONNECTED within the wait.
                int sc = opcApplication.RemoveDaSession(daSession);
                daSession.ReadCompleted -= daSession_ReadCompleted;
                daSession.StateChangeCompleted -= daSession_StateChangeCompleted;
                // The last session of the process terminates the shared application, and only if
                // removing the session succeeded.
                if (--activeSessions == 0 && ResultCode.SUCCEEDED(sc)) sc = opcApplication.Terminate();

                if (ResultCode.SUCCEEDED(sc))
                {
                    return OPCErrors.OK;
                }
                else return OPCErrors.errTerminationFailed;
            }
        }
        private List<Group> Init_OPC_DP_Groups(DaSession daSession, ExecutionOptions ExOp)
        {
            this.exOp = ExOp;
            List<Group> Groups = new List<Group>();

            foreach (TIMEEVENT te_ in config.TimeEvents)
            {
                // Every time event must be a TIMEEVENT_INTERVAL, or this cast throws.
                TIMEEVENT_INTERVAL te = (TIMEEVENT_INTERVAL)te_;
                // Event 9 on server 1 gives group 109; the block loop below recovers 9 as ID %
                // 100.
                ushort GroupId = (ushort)(te.ID + opcServerId * 100);
                Group g = new Group(GroupId, te, daSession, exOp);
                Groups.Add(g);
            }

            foreach (Group g in Groups)
            {
                int blockId = g.ID % 100;
                foreach (DATAPOINT dp in config.DataPoints)
                {
                    if ((dp.TimeEvent_Id == blockId) && (dp.OpcServer_Id == opcServerId)) g.DPs.Add(dp);
                }
                // Only groups with at least one data point of this server and block are prepared;
                // the others are removed below.
                if (g.DPs.Count > 0) g.Prepare();
            }
            List<Group> removeList = new List<Group>();
            foreach (Group g in Groups)
            {
                if (g.DPs.Count == 0) removeList.Add(g);
            }
            foreach (var removeHelper in removeList)
            {
                Groups.Remove(removeHelper);
            }
            return Groups;
        }
        /// <summary>
        /// Subscribers are called first; then the group is looked up by the read's execution
        /// context and its read-timeout timer stopped, or a log line is written when none matches.
        /// </summary>
        void daSession_ReadCompleted(DaSession aDaSession, uint executionContext, string[] itemIDs, string[] itemPaths, ValueQT[] values, int[] results, int result)
        {
            if (ReadCompleted != null) ReadCompleted(aDaSession, executionContext, itemIDs, itemPaths, values, results, result);
            Group gruppe = Group.Find(executionContext, Groups);
            if (gruppe != null)
            {
                gruppe.StopReadTimeoutTimer();
                LogText.Write_Line(Loglevel.OpcClient, string.Format("ReadTimeout-Timer für Gruppe {0} gestoppt!", gruppe.ID));
            }
            else LogText.Write_Line(Loglevel.OpcClient, string.Format("FEHLER! Gruppe {0} nicht in Groups gefunden!", executionContext));

        }
        /// <summary>
        /// The only writer of AktObjectState, which Init_and_Connect polls while connecting.
        /// </summary>
        void daSession_StateChangeCompleted(ObjectSpaceElement obj, EnumObjectState state)
        {
            AktObjectState = state;
        }
    }
}
