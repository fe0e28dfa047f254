// Stand-in for the Softing OPC toolkit (namespace Softing.OPCToolbox.Client, the DA client part) and
// the OPC DA servers it talks to: only the members the suite calls. A session's URL names a server
// file on this machine (ServerFile.cs). No licence key is accepted: the toolkit runs in demo mode
// and serves for 90 minutes after the process first initializes it; then Connect and Read fail.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Softing.OPCToolbox.Client
{
    public enum EnumExecutionType
    {
        SYNCHRONOUS,
        ASYNCHRONOUS
    }

    public enum EnumObjectState
    {
        UNCONNECTED,
        CONNECTED
    }

    public enum EnumAddressSpaceElementType
    {
        BRANCH,
        LEAF
    }

    public enum EnumPropertyData
    {
        ALL
    }

    public delegate void SessionReadEventHandler(DaSession aDaSession, uint executionContext, string[] itemIDs, string[] itemPaths, ValueQT[] values, int[] results, int result);

    public delegate void StateChangeEventHandler(ObjectSpaceElement obj, EnumObjectState state);

    public class ExecutionOptions
    {
        public EnumExecutionType ExecutionType { get; set; }
        public uint ExecutionContext { get; set; }
    }

    public sealed class Application
    {
        static readonly Application instance = new Application();
        static readonly TimeSpan DemoTime = TimeSpan.FromMinutes(90);

        Stopwatch demoClock;
        string traceFile;
        uint traceMaxSize;
        readonly List<DaSession> sessions = new List<DaSession>();

        Application() { }

        public static Application Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// There is no licence key to accept: every key is refused, and the toolkit stays in demo mode.
        /// </summary>
        public int Activate(EnumFeature feature, string key)
        {
            Trace(string.Format("Activate {0}: no valid licence, demo mode", feature));
            return ResultCode.E_FAIL;
        }

        /// <summary>
        /// The first call of the process starts the demo time; later calls do not restart it.
        /// </summary>
        public int Initialize()
        {
            lock (sessions)
            {
                if (demoClock == null) demoClock = Stopwatch.StartNew();
            }
            return ResultCode.S_OK;
        }

        internal bool Serving
        {
            get
            {
                lock (sessions)
                {
                    if (demoClock != null && demoClock.Elapsed < DemoTime) return true;
                }
                Trace(demoClock == null ? "not initialized" : "demo time elapsed");
                return false;
            }
        }

        /// <summary>
        /// The stub ignores the four trace group masks and maxBackups. Trace writes every text, and
        /// it deletes a file that has grown past maxFileSize instead of keeping backups. The
        /// toolkit instead filters its tracing by these groups.
        /// </summary>
        public void EnableTracing(EnumTraceGroup errorGroups, EnumTraceGroup warningGroups, EnumTraceGroup infoGroups, EnumTraceGroup debugGroups, string fileName, uint maxFileSize, uint maxBackups)
        {
            traceFile = fileName;
            traceMaxSize = maxFileSize;
        }

        internal void Trace(string text)
        {
            string file = traceFile;
            if (file == null) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                if (File.Exists(file) && new FileInfo(file).Length > traceMaxSize) File.Delete(file);
                File.AppendAllText(file, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff") + " " + text + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        internal void AddDaSession(DaSession session)
        {
            lock (sessions) sessions.Add(session);
        }

        public int RemoveDaSession(DaSession session)
        {
            lock (sessions) return sessions.Remove(session) ? ResultCode.S_OK : ResultCode.E_FAIL;
        }

        /// <summary>
        /// Ends tracing. The demo time goes on.
        /// </summary>
        public int Terminate()
        {
            traceFile = null;
            return ResultCode.S_OK;
        }
    }

    /// <summary>
    /// Lists the servers on this machine, as URLs.
    /// </summary>
    public class ServerBrowser
    {
        public int Browse(out string[] serverUrls)
        {
            serverUrls = ServerFile.ServerUrls();
            return ResultCode.S_OK;
        }
    }

    public class ObjectSpaceElement
    {
        public event StateChangeEventHandler StateChangeCompleted;

        public bool Valid { get; protected set; }

        public EnumObjectState CurrentState { get; private set; }

        /// <summary>
        /// Changes the state and reports it, at once or, when asynchronous, on another thread.
        /// </summary>
        protected void ChangeState(EnumObjectState state, ExecutionOptions options)
        {
            WaitCallback change = delegate
            {
                CurrentState = state;
                StateChangeEventHandler handler = StateChangeCompleted;
                if (handler != null) handler(this, state);
            };
            if (options != null && options.ExecutionType == EnumExecutionType.ASYNCHRONOUS) ThreadPool.QueueUserWorkItem(change);
            else change(null);
        }
    }

    public class DaSession : ObjectSpaceElement
    {
        readonly string serverFile;

        public event SessionReadEventHandler ReadCompleted;

        public DaSession(string url)
        {
            Url = url;
            serverFile = ServerFile.FileOf(url);
            Valid = serverFile != null;
            Application.Instance.AddDaSession(this);
        }

        public string Url { get; private set; }

        /// <summary>
        /// Fails when the server has no file or the demo time is over.
        /// </summary>
        public int Connect(bool deep, bool active, ExecutionOptions executionOptions)
        {
            // The stub ignores deep and active, and the state only changes between UNCONNECTED and
            // CONNECTED. In the toolkit these arguments also connect the child objects and set the
            // target state.
            if (!Valid || !Application.Instance.Serving) return ResultCode.E_FAIL;
            if (!File.Exists(serverFile))
            {
                Application.Instance.Trace("Connect " + Url + ": no server " + serverFile);
                return ResultCode.E_FAIL;
            }
            ChangeState(EnumObjectState.CONNECTED, executionOptions);
            return ResultCode.S_OK;
        }

        public int Disconnect(ExecutionOptions executionOptions)
        {
            ChangeState(EnumObjectState.UNCONNECTED, executionOptions);
            return ResultCode.S_OK;
        }

        /// <summary>
        /// The server's items as they are now. Asynchronous: returns at once, and ReadCompleted brings
        /// the values with the ExecutionContext passed in.
        /// </summary>
        public int Read(uint maxAge, string[] itemIDs, string[] itemPaths, out ValueQT[] values, out int[] results, ExecutionOptions executionOptions)
        {
            values = null;
            results = null;
            if (CurrentState != EnumObjectState.CONNECTED || !Application.Instance.Serving) return ResultCode.E_FAIL;
            if (executionOptions == null || executionOptions.ExecutionType != EnumExecutionType.ASYNCHRONOUS)
                return ReadNow(itemIDs, out values, out results);
            uint context = executionOptions.ExecutionContext;
            ThreadPool.QueueUserWorkItem(delegate
            {
                ValueQT[] v;
                int[] r;
                int result = ReadNow(itemIDs, out v, out r);
                SessionReadEventHandler handler = ReadCompleted;
                if (handler != null) handler(this, context, itemIDs, itemPaths, v, r, result);
            });
            return ResultCode.S_OK;
        }

        int ReadNow(string[] itemIDs, out ValueQT[] values, out int[] results)
        {
            // The stub loads the server file anew on every read, so maxAge is ignored and each
            // value is as current as the file. In OPC DA, a maxAge above zero lets the server
            // answer from its cache.
            List<ServerItem> items = ServerFile.Load(serverFile);
            DateTime now = DateTime.UtcNow;
            values = new ValueQT[itemIDs.Length];
            results = new int[itemIDs.Length];
            int result = items == null ? ResultCode.E_FAIL : ResultCode.S_OK;
            for (int i = 0; i < itemIDs.Length; i++)
            {
                ServerItem item = items == null ? null : items.LastOrDefault(it => it.ItemId == itemIDs[i]);
                if (item == null)
                {
                    values[i] = new ValueQT(null, EnumQuality.BAD, now);
                    results[i] = ResultCode.E_FAIL;
                    if (result == ResultCode.S_OK) result = ResultCode.S_FALSE;
                }
                else values[i] = new ValueQT(item.Value, item.Quality, now);
            }
            return result;
        }

        /// <summary>
        /// The branches or the leaves right below rootID ("" for the top).
        /// </summary>
        public int Browse(string rootID, string rootPath, DaAddressSpaceElementBrowseOptions browseOptions, out DaAddressSpaceElement[] elements, ExecutionOptions executionOptions)
        {
            elements = null;
            List<ServerItem> items = Items();
            if (items == null) return ResultCode.E_FAIL;
            string prefix = string.IsNullOrEmpty(rootID) ? "" : rootID + ".";
            List<DaAddressSpaceElement> found = new List<DaAddressSpaceElement>();
            foreach (ServerItem item in items)
            {
                // The stub ignores rootPath and executionOptions. Browsing is always synchronous
                // here, whatever the options ask for.
                if (item.Owner != null || item.ItemId.Length <= prefix.Length || !item.ItemId.StartsWith(prefix, StringComparison.Ordinal)) continue;
                string rest = item.ItemId.Substring(prefix.Length);
                int dot = rest.IndexOf('.');
                EnumAddressSpaceElementType type = dot < 0 ? EnumAddressSpaceElementType.LEAF : EnumAddressSpaceElementType.BRANCH;
                string name = dot < 0 ? rest : rest.Substring(0, dot);
                if (type != browseOptions.ElementTypeFilter || found.Any(e => e.Name == name)) continue;
                found.Add(new DaAddressSpaceElement(type, name, prefix + name, "", IntPtr.Zero, this));
            }
            elements = found.ToArray();
            return ResultCode.S_OK;
        }

        /// <summary>
        /// The file's items, while connected and serving; else null.
        /// </summary>
        internal List<ServerItem> Items()
        {
            if (CurrentState != EnumObjectState.CONNECTED || !Application.Instance.Serving) return null;
            return ServerFile.Load(serverFile);
        }
    }

    public class DaAddressSpaceElementBrowseOptions
    {
        public EnumAddressSpaceElementType ElementTypeFilter { get; set; }
    }

    public class DaGetPropertiesOptions
    {
        public EnumPropertyData WhatPropertyData { get; set; }
    }

    public class DaProperty
    {
        public uint Id { get; internal set; }
        public string Name { get; internal set; }
        public string ItemId { get; internal set; }
    }

    public class DaAddressSpaceElement
    {
        readonly EnumAddressSpaceElementType type;

        public DaAddressSpaceElement(EnumAddressSpaceElementType type, string name, string itemId, string itemPath, IntPtr handle, DaSession session)
        {
            this.type = type;
            Name = name;
            ItemId = itemId;
            ItemPath = itemPath;
            Session = session;
        }

        public DaSession Session { get; set; }
        public string Name { get; private set; }
        public string ItemId { get; private set; }
        public string ItemPath { get; private set; }

        public bool IsLeaf
        {
            get { return type == EnumAddressSpaceElementType.LEAF; }
        }

        /// <summary>
        /// The properties that the server file gives this element.
        /// </summary>
        public int GetDaProperties(DaGetPropertiesOptions options, out DaProperty[] properties, ExecutionOptions executionOptions)
        {
            properties = null;
            List<ServerItem> items = Session == null ? null : Session.Items();
            if (items == null) return ResultCode.E_FAIL;
            properties = items.Where(it => it.Owner == (ItemId ?? ""))
                              .Select(it => new DaProperty { Id = it.PropertyId, Name = it.PropertyName, ItemId = it.ItemId }).ToArray();
            return ResultCode.S_OK;
        }
    }
}
