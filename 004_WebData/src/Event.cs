/*
 * Declares four void callback types; each hands its subscriber just one status object, so any
 * other context must come from that status or from the subscriber's own captured state.
 */
namespace WebData
{
	#region delegate station
	public delegate void WebRawDataFindStationEventHandler (WebRawDataFindStationStatus status);
	#endregion

	#region delegate query file download
	public delegate void WebRawDataQueryFileEventHandler (WebRawDataQueryFileStatus status);
	#endregion

	#region delegate renderer
	public delegate void WebRawDataRenderFileEventHandler (WebRawDataRenderFileStatus status);
	#endregion

	#region delegate file download
	public delegate void WebFileDownloadEventHandler (WebFileDownloadStatus status);
	#endregion
}
