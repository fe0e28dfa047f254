/*
 * Groups OPC data points that are read together on a schedule. Prepare builds the item arrays from
 * DPs and sets the first read time. The caller polls IsTimeToStartRead and then calls Start_Read,
 * which moves the schedule forward, issues the session read and, if the read is accepted, arms a
 * one-shot 2-second timer. If StopReadTimeoutTimer is not called before that timer fires, the
 * Read_Timeout event is raised with this group.
 */
namespace SyneTec {
	public delegate void ReadTimeoutHandler(Group G);

	public class Group {
		/// <summary>
		/// Created disabled in the constructor and armed only by StartReadTimeoutTimer.
		/// </summary>
		private System.Threading.Timer ReadTimeoutTimer = null;
		/// <summary>
		/// Set to true by StopReadTimeoutTimer so that a timer callback already under way does not
		/// raise Read_Timeout.
		/// </summary>
		internal bool ReadCompleted = false;

		public System.Collections.Generic.List<ConfigFile.DATAPOINT> DPs;
		public ushort ID { get; set; }
		public System.DateTime NextTimeStampRead { get; set; }
		private Softing.OPCToolbox.Client.DaSession daSession = null; 
		private Softing.OPCToolbox.Client.ExecutionOptions exOp = null;
		private ConfigFile.TIMEEVENT_INTERVAL timeEvent = null;

		public event ReadTimeoutHandler Read_Timeout;

		private string[] itemIds;
		private string[] itemPaths;

		public Group(ushort ID, ConfigFile.TIMEEVENT_INTERVAL timeEvent, Softing.OPCToolbox.Client.DaSession daSession,
			Softing.OPCToolbox.Client.ExecutionOptions exOp) {
			// MinValue makes IsTimeToStartRead return true until Prepare sets a real time.
			this.NextTimeStampRead = System.DateTime.MinValue;
			this.ID = ID;
			this.timeEvent = timeEvent;
			this.daSession = daSession;
			this.exOp = exOp;
			this.DPs = new System.Collections.Generic.List<ConfigFile.DATAPOINT>();
			// A due time and period of -1 keep the timer stopped. The exOp value passed as state
			// is not used by ReadTimeout.
			this.ReadTimeoutTimer = new System.Threading.Timer(this.ReadTimeout, exOp, -1, -1);
		}

		private void ReadTimeout(object StateInfo) {
			if (this.ReadCompleted == true) return;
			if (this.Read_Timeout != null) this.Read_Timeout(this);
		}

		/// <summary>
		/// Must run after DPs is filled and before Start_Read, because the arrays are sized from
		/// DPs.Count at this point.
		/// </summary>
		public void Prepare() {
			this.itemIds = new string[this.DPs.Count];
			this.itemPaths = new string[this.DPs.Count];
			int c = 0;
			foreach (ConfigFile.DATAPOINT d in this.DPs) {
				this.itemIds[c] = d.OpcItem;
				this.itemPaths[c] = d.OpcItem;
				c++;
			}
			// Interval is in seconds and is converted to ticks; for example, 60 becomes
			// 600,000,000 ticks.
			this.NextTimeStampRead = TELTATEC_Tools.FTools.GetTimeStampNextIntervall(SWTOOLS.swtools.Time1980ToTime(this.timeEvent.Start), new System.TimeSpan(timeEvent.Interval * System.TimeSpan.TicksPerSecond));
		}

		/// <summary>
		/// Gives the first group whose ID matches, or null. Because ID is a ushort, no uint
		/// argument above 65535 can match.
		/// </summary>
		public static Group Find(uint ID, System.Collections.Generic.List<Group> Gs) {
			foreach (Group d in Gs) {
				if (d.ID == ID) return d;
			}
			return null;
		}

		private void SetNextIntervallStart() {
			this.NextTimeStampRead = TELTATEC_Tools.FTools.GetTimeStampNextIntervall(SWTOOLS.swtools.Time1980ToTime(this.timeEvent.Start), new System.TimeSpan(timeEvent.Interval * System.TimeSpan.TicksPerSecond));
		}

		public bool IsTimeToStartRead() {
			return (System.DateTime.UtcNow > this.NextTimeStampRead);
		}

		public OPCErrors Start_Read() {
			this.SetNextIntervallStart();
			// Tags the request with this group's ID, the same key that Find uses.
			this.exOp.ExecutionContext = this.ID;
			Softing.OPCToolbox.ValueQT[] valueQTs;
			int[] errors;
			// Reads on sessions are serialized through one shared static lock.
			lock (Softing_OPC_DaSession.SyncStatic) {
				int result = this.daSession.Read(0, this.itemIds, this.itemPaths, out valueQTs, out errors, this.exOp);
				if (Softing.OPCToolbox.ResultCode.SUCCEEDED(result)) {
					this.StartReadTimeoutTimer();
					return OPCErrors.OK;
				} else {
					return OPCErrors.errReadFailed;
				}
			}
		}

		public void StopReadTimeoutTimer() {
			this.ReadTimeoutTimer.Change(-1, -1);
			this.ReadCompleted = true;
		}

		public void StartReadTimeoutTimer() {
			this.ReadTimeoutTimer.Change(2000, -1);
			this.ReadCompleted = false;
		}
	}
}
