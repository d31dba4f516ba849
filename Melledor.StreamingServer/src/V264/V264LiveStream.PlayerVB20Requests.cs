/*
 * Converts VB20 requests from player connections into the version 1 messages that are forwarded
 * on, one method per request kind; each returns null when nothing should be forwarded. Version 1
 * messages usually pass through unchanged, and version 2 messages are rebuilt as V1 with the same
 * fields. Requests whose replies must find their way back are stored in per-stream dictionaries,
 * each locked on itself through Globals.MyLock, under a local UInt16 key; the outgoing message
 * carries that key instead of the client's ID. Config-file, file-count and full-listing requests
 * are grouped, so identical queries within 10 seconds share one forwarded request. A cancel only
 * goes out if ProcessDataFileRequest has already registered the matching download for that
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.V264
{
	internal partial class V264LiveStream : Stream
	{
		/// <summary>
		/// Encapsulate data file request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessDataFileRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Stores the download under a new local ID and returns a V1 request carrying that ID
			// in place of the client's. Returns null on null input, when the dictionary is null,
			// or when no ID is free.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				DataFileType dataFileType = DataFileType.Video;
				string dataFileName = null;
				// Versions 1 and 2 differ only in class. Any other version keeps the Video and
				// null defaults set above and is still registered.
				if (vb20Msg.Version == (byte)1)
				{
					dataFileType = ((Comms_DataFileReqVB20MsgV1)vb20Msg).DataFileType;
					dataFileName = ((Comms_DataFileReqVB20MsgV1)vb20Msg).DataFileName;
				}
				else if (vb20Msg.Version == (byte)2)
				{
					dataFileType = ((Comms_DataFileReqVB20MsgV2)vb20Msg).DataFileType;
					dataFileName = ((Comms_DataFileReqVB20MsgV2)vb20Msg).DataFileName;
				}

				if (this._dataFileRequests != null)
				{
					// The counter is advanced before the lock, then moved past any ID still in
					// use. Example: the counter is 7 and keys 8 and 9 are taken, so 8 and 9 are
					// tried and 10 is chosen; the counter becomes 10 and the request is stored
					// under 10.
					UInt16 messageId = ++_datafileRequestID;

					if (Globals.MyLockToReturn(this._dataFileRequests, "_dataFileRequests",
						() => {
							if (this._dataFileRequests.Count > 0) {
								while (this._dataFileRequests.Keys.Contains(messageId))
								{
									// UInt16 arithmetic wraps 65535 to 0, so the search can cover
									// every value. Getting back to the counter's value means all
									// 65536 keys are taken; the lambda then yields true and the
									// method returns null.
									messageId++;
									if (messageId == this._datafileRequestID)
									{
										return true;
									}
								}
							}
							// Saving the chosen ID as the counter makes the next request start
							// searching after it.
							this._datafileRequestID = messageId;
							// The stored entry keeps the client's own message and ID;
							// ProcessCancelDownload looks entries up by connection and that ID.
							this._dataFileRequests.Add(messageId, new ClientVB20Request(playerConnection, vb20Msg));
							Program.Trace(TraceLevel.Verbose, "C#({0}) File request: {1} from encoder: {2} by: {3}", playerConnection.ShortId, dataFileName, this.Name, playerConnection.User.Name);
							return false;
						}))
					{
						return retval;
					}

					// Whatever version the client used, the outgoing message is V1 with the local
					// ID.
					retval = new Comms_DataFileReqVB20MsgV1(dataFileType, dataFileName, messageId);
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate SetConfigAsDefault in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessSetConfigAsDefaultRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 1 is returned as is. Version 2 is rebuilt as V1 with the same ID. Other
			// versions, or a version 2 message of another class (the as-cast gives null), return
			// null. No state is kept.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_SetConfigAsDefaultVB20MsgV2 v2SetConfigAsDefaultRequest = vb20Msg as Comms_SetConfigAsDefaultVB20MsgV2;
						if (v2SetConfigAsDefaultRequest != null)
						{
							retval = new Comms_SetConfigAsDefaultVB20MsgV1(v2SetConfigAsDefaultRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Uses the same version mapping as ProcessSetConfigAsDefaultRequest: version 1 unchanged,
		/// version 2 rebuilt from its ID, anything else null.
		/// </summary>
		private Comms_CommsMsg ProcessRemoteResetRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_RemoteResetVB20MsgV2 v2RemoteResetRequest = vb20Msg as Comms_RemoteResetVB20MsgV2;
						if (v2RemoteResetRequest != null)
						{
							retval = new Comms_RemoteResetVB20MsgV1(v2RemoteResetRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Uses the same version mapping as the reset request: only the ID is carried from version
		/// 2 into the V1 message.
		/// </summary>
		private Comms_CommsMsg ProcessRestoreDefaultConfigRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_RestoreDefaultConfigVB20MsgV2 v2RestoreDefaultConfig = vb20Msg as Comms_RestoreDefaultConfigVB20MsgV2;
						if (v2RestoreDefaultConfig != null)
						{
							retval = new Comms_RestoreDefaultConfigVB20MsgV1(v2RestoreDefaultConfig.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate get config file request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessGetConfigFileRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Groups requests for the same config file type. The first request is forwarded; later
			// ones within 10 seconds are only queued on the same entry so they can share the
			// reply. Returns null for null input, an unknown version, or a queued request.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				ConfigFileType configFileType = ConfigFileType.None;
				if (vb20Msg.Version == (byte)1)
				{
					configFileType = ((Comms_GetConfigFileReqVB20MsgV1)vb20Msg).ConfigFileType;
				}
				else if (vb20Msg.Version == (byte)2)
				{
					configFileType = ((Comms_GetConfigFileReqVB20MsgV2)vb20Msg).ConfigFileType;
				}

				// None here means the version was neither 1 nor 2, so nothing is registered.
				if (configFileType != ConfigFileType.None)
				{
					Globals.MyLock(this._getConfigFileRequests, "_getConfigFileRequests", () => {
						ClientVB20Requests clientVB20Requests;
						if (!this._getConfigFileRequests.TryGetValue(configFileType, out clientVB20Requests))
						{
							clientVB20Requests = new ClientVB20Requests();
							this._getConfigFileRequests.Add(configFileType, clientVB20Requests);
						}

						// Example: a request was forwarded at tick 50,000 and another arrives at
						// 55,000. The difference of 5,000 is under 10,000 ms, so it is only
						// queued. One at 61,000 is forwarded again.
						if (clientVB20Requests.Requests.Count > 0 && System.Environment.TickCount - clientVB20Requests.LastTickCount < 10 * 1000)
						{
							if (!clientVB20Requests.Requests.ContainsKey(playerConnection))
							{
								clientVB20Requests.Requests.Add(playerConnection, vb20Msg);
							}
							// This return leaves only the lambda. retval stays null, so the caller
							// gets nothing to forward.
							return;
						}
						
						// Requests is keyed by connection, so a repeat from the same player is
						// recorded once.
						if (!clientVB20Requests.Requests.ContainsKey(playerConnection))
						{
							clientVB20Requests.Requests.Add(playerConnection, vb20Msg);
						}
						// The timestamp is refreshed only when a request is forwarded, so the 10
						// second window counts from the last forwarded one.
						clientVB20Requests.LastTickCount = Environment.TickCount;

						// A version 2 request is rebuilt as V1 carrying only the file type.
						if (vb20Msg.Version != (byte)1)
						{
							retval = new Comms_GetConfigFileReqVB20MsgV1(configFileType);
						}
						else
						{
							retval = vb20Msg;
						}
					});
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate set config file request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessSetConfigFileRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 1 passes through. Version 2 is rebuilt as V1 with its type, checksum, config
			// bytes and ID. Anything else gives null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_SetConfigFileReqVB20MsgV2 v2SetConfigFileMsg = vb20Msg as Comms_SetConfigFileReqVB20MsgV2;
						if (v2SetConfigFileMsg != null)
						{
							retval = new Comms_SetConfigFileReqVB20MsgV1(v2SetConfigFileMsg.ConfigFileType, v2SetConfigFileMsg.ChecksumBytes, v2SetConfigFileMsg.ConfigBytes, v2SetConfigFileMsg.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate data file count request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessDataFileCountRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Groups requests by DataFileType and uses the same 10 second forwarding window as
			// ProcessGetConfigFileRequest.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				bool bContinue = true;
				DataFileType dataFileType = DataFileType.Video;
				if (vb20Msg.Version == (byte)1)
				{
					dataFileType = ((Comms_DataFileCountReqVB20MsgV1)vb20Msg).DataFileType;
				}
				else if (vb20Msg.Version == (byte)2)
				{
					dataFileType = ((Comms_DataFileCountReqVB20MsgV2)vb20Msg).DataFileType;
				}
				else
				{
					// Unknown versions stop here, so nothing is registered and null is returned.
					bContinue = false;
				}

				if (bContinue)
				{
					Globals.MyLock(this._dataFileCountRequests, "_dataFileCountRequests", () => {
						ClientVB20Requests clientVB20Requests;
						if (!this._dataFileCountRequests.TryGetValue(dataFileType, out clientVB20Requests))
						{
							this._dataFileCountRequests.Add(dataFileType, clientVB20Requests = new ClientVB20Requests());
						}

						// A pending group that was forwarded less than 10,000 ms ago only gains
						// this connection, and the method returns null.
						if (clientVB20Requests.Requests.Count > 0 && System.Environment.TickCount - clientVB20Requests.LastTickCount < 10 * 1000)
						{
							if (!this._dataFileCountRequests[dataFileType].Requests.ContainsKey(playerConnection))
							{
								this._dataFileCountRequests[dataFileType].Requests.Add(playerConnection, vb20Msg);
							}
							return;
						}
						
						if (!this._dataFileCountRequests[dataFileType].Requests.ContainsKey(playerConnection))
						{
							this._dataFileCountRequests[dataFileType].Requests.Add(playerConnection, vb20Msg);
						}
						clientVB20Requests.LastTickCount = Environment.TickCount;

						// Version 2 is rebuilt as V1 with only the file type. Version 1 is
						// forwarded as received.
						if (vb20Msg.Version != (byte)1)
						{
							retval = new Comms_DataFileCountReqVB20MsgV1(dataFileType);
						}
						else
						{
							retval = vb20Msg;
						}
					});
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate StartAudioOutPlayback in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessStartAudioOutPlaybackRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 2 is rebuilt as V1 with its file name, loop flag and ID. Version 1 passes
			// through, and other versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_StartAudioOutPlaybackVB20MsgV2 v2AudioRequest = vb20Msg as Comms_StartAudioOutPlaybackVB20MsgV2;
						if (v2AudioRequest != null)
						{
							retval = new Comms_StartAudioOutPlaybackVB20MsgV1(v2AudioRequest.AudioFileName, v2AudioRequest.Loop, v2AudioRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Uses the same version mapping as the start request, carrying only the ID.
		/// </summary>
		private Comms_CommsMsg ProcessStopAudioOutPlaybackRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_StopAudioOutPlaybackVB20MsgV2 v2StopAudioOutRequest = vb20Msg as Comms_StopAudioOutPlaybackVB20MsgV2;
						if (v2StopAudioOutRequest != null)
						{
							retval = new Comms_StopAudioOutPlaybackVB20MsgV1(v2StopAudioOutRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate data file delete request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessDataFileDeleteRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 2 is rebuilt as V1 with its file type, file name and ID. Version 1 passes
			// through, and other versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_DataFileDeleteReqVB20MsgV2 v2DataFileDeleteRequest = vb20Msg as Comms_DataFileDeleteReqVB20MsgV2;
						if (v2DataFileDeleteRequest != null)
						{
							retval = new Comms_DataFileDeleteReqVB20MsgV1(v2DataFileDeleteRequest.DataFileType, v2DataFileDeleteRequest.DataFileName, v2DataFileDeleteRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate data file full listing request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessDataFileFullListingRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Groups identical listing queries, matched by file type, start and end time, under
			// one local key. Camera is not part of the match, so the camera sent is that of
			// whichever request triggers forwarding.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				bool bContinue = true;

				//initialise local variables to keep compiler happy
				DataFileType dataFileType = DataFileType.Video;
				DateTime startDateTime = DateTime.MinValue;
				DateTime endDateTime = DateTime.MinValue;
				byte? camera = null;

				if (vb20Msg.Version == (byte)1)
				{
					var request = (Comms_DataFileFullListingReqVB20MsgV1)vb20Msg;
					dataFileType = request.DataFileType;
					startDateTime = request.StartDateTime;
					endDateTime = request.EndDateTime;
					camera = request.Camera;
				}
				else if (vb20Msg.Version == (byte)2)
				{
					var request = (Comms_DataFileFullListingReqVB20MsgV2)vb20Msg;
					dataFileType = request.DataFileType;
					startDateTime = request.StartDateTime;
					endDateTime = request.EndDateTime;
					camera = request.Camera;
				}
				else
				{
					bContinue = false;
				}

				if (bContinue)
				{
					Globals.MyLock(this._dataFileFullListingRequests, "_dataFileFullListingRequests", () => {
						// The lowest free key is found before matching but is only used if a new
						// group is created. Example: with keys 0, 1 and 3 in use, 2 is chosen.
						UInt16 messageId = 0;
						for (UInt16 i = 0; i < UInt16.MaxValue; i++)
						{
							if (!this._dataFileFullListingRequests.ContainsKey(i))
							{
								messageId = i;
								break;
							}
						}

						bool bAddRequest = true;
						foreach (KeyValuePair<UInt16, FullFileListingRequests> keyValuePair in this._dataFileFullListingRequests)
						{
							if (keyValuePair.Value.DataFileType == dataFileType && keyValuePair.Value.StartDateTime == startDateTime && keyValuePair.Value.EndDateTime == endDateTime)
							{
								// The connection joins a matching group before the time check, so
								// it is queued even when nothing is sent.
								if (!keyValuePair.Value.Requests.ContainsKey(playerConnection))
								{
									keyValuePair.Value.Requests.Add(playerConnection, vb20Msg);
								}
								// If the group was forwarded less than 10 seconds ago, null is
								// returned. Otherwise the request is sent again under the group's
								// existing key and the timestamp is refreshed.
								if (keyValuePair.Value.Requests.Count > 0 && System.Environment.TickCount - keyValuePair.Value.LastTickCount < 10 * 1000)
								{
									bAddRequest = false;
									break;
								}
								keyValuePair.Value.LastTickCount = Environment.TickCount;
								retval = new Comms_DataFileFullListingReqVB20MsgV1(dataFileType, startDateTime, endDateTime, keyValuePair.Key, camera);
								break;
							}
						}

						// Both conditions hold only when no group matched the type and range.
						if (bAddRequest && retval == null)
						{
							var newRequest = new FullFileListingRequests(dataFileType, startDateTime, endDateTime);
							newRequest.Requests.Add(playerConnection, vb20Msg);

							this._dataFileFullListingRequests.Add(messageId, newRequest);

							retval = new Comms_DataFileFullListingReqVB20MsgV1(dataFileType, startDateTime, endDateTime, messageId, camera);
						}
					});
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate set playback request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessSetPlaybackRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 2 is rebuilt as V1 with the mode, date and time fields, channel, speed ratio
			// and ID. Version 1 passes through, and other versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_SetPlaybackReqVB20MsgV2 v2PlaybackRequest = vb20Msg as Comms_SetPlaybackReqVB20MsgV2;
						if (v2PlaybackRequest != null)
						{
							retval = new Comms_SetPlaybackReqVB20MsgV1(v2PlaybackRequest.PlaybackMode, v2PlaybackRequest.Year, v2PlaybackRequest.Month, v2PlaybackRequest.Day, v2PlaybackRequest.Hour, v2PlaybackRequest.Minute, v2PlaybackRequest.Second, v2PlaybackRequest.ChannelId, v2PlaybackRequest.SpeedNumerator, v2PlaybackRequest.SpeedDenominator, v2PlaybackRequest.ID);
						}
						break;
				}
			}


			return retval;
		}

		/// <summary>
		/// Every message is returned unchanged, whatever its version, null included.
		/// </summary>
		private Comms_CommsMsg ProcessAdvancedPlayback(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			return vb20Msg;
		}

		private Comms_CommsMsg ProcessCancelDownload(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Returns null when this connection has no stored download with the message's ID, or
			// when anything throws.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				// Any exception is caught and ignored. retval is still null at that point, so
				// nothing is forwarded.
				try
				{
					//check if can find in dict, sub in current ID
					bool found = false;
					Globals.MyLock(this._dataFileRequests, "_dataFileRequests", () => {
						foreach (UInt16 i in this._dataFileRequests.Keys)
						{
							// The cancel carries the client's ID, but the encoder knows the
							// download by the local ID given out in ProcessDataFileRequest. The
							// message's ID is overwritten in place with the local key of this
							// client's own request, as another client may use the same ID.
							if (this._dataFileRequests[i].PlayerConnection == playerConnection && this._dataFileRequests[i].RequestMsg.ID == vb20Msg.ID)
							{
								vb20Msg.ID = i;
								found = true;
								break;
							}
						}
					});

					if (!found)
						return null;      //to avoid sending a message to the 264 that doesn't exist in this._dataFileRequests

					// vb20Msg.ID now holds the local key. Version 1 forwards it directly, and
					// version 2 copies it into a new V1 message.
					switch (vb20Msg.Version)
					{
						case 1:
							retval = vb20Msg;
							break;
						case 2:
							Comms_CancelDownloadVB20MsgV2 v2FreezeBufferMsg = vb20Msg as Comms_CancelDownloadVB20MsgV2;
							if (v2FreezeBufferMsg != null)
							{
								//rebuild, sub in disk ID
								retval = new Comms_CancelDownloadVB20MsgV1(v2FreezeBufferMsg.ID);
							}
							break;
					}
				}
				catch (Exception)
				{
				}

			}

			return retval;
		}

		/// <summary>
		/// Encapsulate freeze buffer request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessFreezeBufferRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Only value 0 registers the request under a local key. Any other value is forwarded
			// at once with ID UInt16.MaxValue and nothing is stored. Null inputs and unknown
			// versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				byte value = 0;
				bool bContinue = true;
				if (vb20Msg.Version == (byte)1)
				{
					value = ((Comms_FreezeBufferReqVB20MsgV1)vb20Msg).Value;
				}
				else if (vb20Msg.Version == (byte)2)
				{
					value = ((Comms_FreezeBufferReqVB20MsgV2)vb20Msg).Value;
				}
				else
				{
					bContinue = false;
				}

				if (bContinue)
				{
					if (value == 0)
					{
						if (this._freezeBufferRequests != null)
						{
							UInt16 messageId = 0;
							Globals.MyLock(this._freezeBufferRequests, "_freezeBufferRequests",
								() => {
									// An empty dictionary uses key 0. Otherwise the lowest free
									// key from 0 to 65534 is taken; if none is free, the captured
									// bContinue stays false and null is returned. Example: with
									// keys 0 and 1 in use, 2 is chosen.
									if (this._freezeBufferRequests.Count > 0)
									{
										bContinue = false;
										for (UInt16 i = 0; i < UInt16.MaxValue; i++)
										{
											if (!this._freezeBufferRequests.ContainsKey(i))
											{
												bContinue = true;
												messageId = i;
												break;
											}
										}
									}
									if (bContinue)
									{
										this._freezeBufferRequests.Add(messageId, new ClientVB20Request(playerConnection, vb20Msg));
										retval = new Comms_FreezeBufferReqVB20MsgV1(value, messageId);
									}
								});
						}
					}
					else
					{
						retval = new Comms_FreezeBufferReqVB20MsgV1(value, UInt16.MaxValue);
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate raw image request in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessRawImageRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Both versions are rebuilt as new V1 messages. The local key is set on the copy,
			// while the stored client message keeps its own ID.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				if (vb20Msg.Version == (byte)1)
				{
					Comms_RawImageReqVB20MsgV1 v1RawImageMsg = vb20Msg as Comms_RawImageReqVB20MsgV1;
					if (v1RawImageMsg != null)
					{
						retval = new Comms_RawImageReqVB20MsgV1(v1RawImageMsg.FrameID, v1RawImageMsg.X1, v1RawImageMsg.Y1, v1RawImageMsg.X2, v1RawImageMsg.Y2, v1RawImageMsg.Width, v1RawImageMsg.Height, v1RawImageMsg.ID);
					}
				}
				else if (vb20Msg.Version == (byte)2)
				{
					Comms_RawImageReqVB20MsgV2 v2RawImageMsg = vb20Msg as Comms_RawImageReqVB20MsgV2;
					if (v2RawImageMsg != null)
					{
						// The version 2 copy starts with ID UInt16.MaxValue, which is replaced
						// inside the lock when the dictionary exists.
						retval = new Comms_RawImageReqVB20MsgV1(v2RawImageMsg.FrameID, v2RawImageMsg.X1, v2RawImageMsg.Y1, v2RawImageMsg.X2, v2RawImageMsg.Y2, v2RawImageMsg.Width, v2RawImageMsg.Height, UInt16.MaxValue);
					}
				}

				if (retval != null)
				{
					// When the dictionary is null, the rebuilt message is returned without being
					// registered, still carrying the ID it was built with.
					if (this._rawImageRequests != null)
					{
						Globals.MyLock(this._rawImageRequests, "_rawImageRequests",
							() => {
								bool bContinue = false;
								// Key choice works as in ProcessFreezeBufferRequest: 0 when the
								// dictionary is empty, otherwise the lowest free key, and null if
								// none is free.
								if (this._rawImageRequests.Count > 0)
								{
									for (UInt16 i = 0; i < UInt16.MaxValue; i++)
									{
										if (!this._rawImageRequests.ContainsKey(i))
										{
											bContinue = true;
											((Comms_VB20Msg)retval).ID = i;
											break;
										}
									}
								}
								else
								{
									bContinue = true;
									((Comms_VB20Msg)retval).ID = 0;
								}
								if (bContinue)
								{
									this._rawImageRequests.Add(((Comms_VB20Msg)retval).ID, new ClientVB20Request(playerConnection, vb20Msg));
								}
								else
								{
									retval = null;  //not processed
								}
							});
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate SetVMDPlaybackRequest in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessSetVMDPlaybackRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Version 2 is rebuilt as V1 with the mode, date, time, channel and ID; unlike
			// ProcessSetPlaybackRequest, there are no speed fields. Version 1 passes through, and
			// other versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_SetVMDPlaybackReqVB20MsgV2 v2VMDPlaybackRequest = vb20Msg as Comms_SetVMDPlaybackReqVB20MsgV2;
						if (v2VMDPlaybackRequest != null)
						{
							retval = new Comms_SetVMDPlaybackReqVB20MsgV1(v2VMDPlaybackRequest.PlaybackMode, v2VMDPlaybackRequest.Year, v2VMDPlaybackRequest.Month, v2VMDPlaybackRequest.Day, v2VMDPlaybackRequest.Hour, v2VMDPlaybackRequest.Minute, v2VMDPlaybackRequest.Second, v2VMDPlaybackRequest.ChannelId, v2VMDPlaybackRequest.ID);
						}
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate SetVideoRecordingRequest in a Comms_CommsMsg object
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessSetVideoRecordingRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Versions 1 and 3 pass through unchanged. Version 2 is rebuilt as V1 with its on flag
			// and ID. Other versions give null.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case 1:
						retval = vb20Msg;
						break;
					case 2:
						Comms_SetVideoRecordingVB20MsgV2 v2VideoRecordingRequest = vb20Msg as Comms_SetVideoRecordingVB20MsgV2;
						if (v2VideoRecordingRequest != null)
						{
							retval = new Comms_SetVideoRecordingVB20MsgV1(v2VideoRecordingRequest.On, v2VideoRecordingRequest.ID);
						}
						break;
					case 3:
						retval = vb20Msg;
						break;
				}
			}

			return retval;
		}

		/// <summary>
		/// Encapsulate alarm event log request in Comms_VB20MsgV1
		/// </summary>
		/// <param name="playerConnection"></param>
		/// <param name="vb20Msg"></param>
		/// <returns></returns>
		private Comms_CommsMsg ProcessAlarmEventLogRequest(PlayerConnection playerConnection, Comms_VB20Msg vb20Msg)
		{
			// Uses as-casts, so a message whose class does not match its version gives null and
			// registers nothing.
			Comms_CommsMsg retval = null;

			if (vb20Msg != null && playerConnection != null)
			{
				DateTime startDateTime = DateTime.MinValue;
				DateTime endDateTime = DateTime.MinValue;

				bool bValidReq = false;

				switch (vb20Msg.Version)
				{
					case 1:
						Comms_AlarmEventLogReqVB20MsgV1 v1AlarmEventReq = vb20Msg as Comms_AlarmEventLogReqVB20MsgV1;
						if (v1AlarmEventReq != null)
						{
							startDateTime = v1AlarmEventReq.StartDateTime;
							endDateTime = v1AlarmEventReq.EndDateTime;
							bValidReq = true;
						}
						break;
					case 2:
						Comms_AlarmEventLogReqVB20MsgV2 v2AlarmEventReq = vb20Msg as Comms_AlarmEventLogReqVB20MsgV2;
						if (v2AlarmEventReq != null)
						{
							startDateTime = v2AlarmEventReq.StartDateTime;
							endDateTime = v2AlarmEventReq.EndDateTime;
							bValidReq = true;
						}
						break;
					default:
						break;
				}


				if (bValidReq)
				{
					UInt16 messageId = 0;
					Globals.MyLock(this._alarmEventLogRequests, "_alarmEventLogRequests",
						() => {
							// An empty dictionary uses key 0. Otherwise the lowest free key is
							// taken, and the V1 request is sent with that key and the requested
							// date range.
							if (this._alarmEventLogRequests.Count > 0)
							{
								for (UInt16 i = 0; i < UInt16.MaxValue; i++)
								{
									if (!this._alarmEventLogRequests.ContainsKey(i))
									{
										messageId = i;
										break;
									}
								}
							}
							this._alarmEventLogRequests.Add(messageId, new ClientVB20Request(playerConnection, vb20Msg));
							retval = new Comms_AlarmEventLogReqVB20MsgV1(startDateTime, endDateTime, messageId);
						});
				}
			}

			return retval;
		}
	}
}
