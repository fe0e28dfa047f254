/*
 * Result codes for the OPC client. OK is zero and the error codes are negative numbers.
 */
namespace SyneTec {
	public enum OPCErrors {
		OK = 0,
		/// <summary>
		/// The unchecked cast turns the HRESULT 0x80004005 (E_FAIL) into a negative int. It is not
		/// one of the small negative custom codes.
		/// </summary>
		errDataSessionNotValid = unchecked ((int)0x80004005),
		errServerIdNotFound = -100,
		errConnectFailed = -110,
		errTerminationFailed = -120,
		/// <summary>
		/// This code is -130, but the codes that follow count up from -129 to -111.
		/// errTerminationFailed and errReadFromServerHistoryFilePartialyFailed share -120, so they
		/// compare equal.
		/// </summary>
		errReadFailed = -130,
		errTimeoutWhenStoppingThread = -129,
		errConfigLoadFailed = -128,
		errOpcServerThreadStartFailed = -127,
		errDatapointNotFound = -126,
		errWritingDataEntryToFile = -125,
		errRenameDataFileFailed = -124,
		errCreateCSVFileFailed = -123,
		errCsvNoDevicesFound = -122,
		errReadFromServerHistoryFileFailed = -121,
		errReadFromServerHistoryFilePartialyFailed = -120,
		errCreateCSVDatapointNotFound = -119,
		errDeleteDataFileFailed = -118,
		errLoadDatenloaderResultFileFailed = -117,
		errDatasetWithThisTimeStampExists = -116,
		errDatenloaderTimeout = -115,
		errNoLicense = -114,
		errDatenloaderExportFailed = -113,
		errNoValidDataFound = -112,
		errNoDataToExportForOneOrMoreDSFound = -111,
	}
}
