/*
 * Takes status messages and request replies from the encoder in the VB20 protocol, brings them
 * into the message version each receiver can read, and passes them on. The status handlers turn V1
 * messages into V2 messages that carry this stream's name, keep the newest one in a _last field,
 * and send it to the stream's players through PlayerConnectionManager. The reply handlers look up
 * pending player requests under Globals.MyLock in tables that are keyed either by the encoder's
 * request ID (data file, raw image, freeze buffer) or by file type (listings, counts, config
 * files). They build a reply for each requester's version, send it, and then remove or clear the
 * answered entries. A request has to be in its table before the encoder's reply arrives, or the
 * reply is dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

using Melledor.StreamingServer.CommsMessages;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace Melledor.StreamingServer.V264
{
    internal partial class V264LiveStream : Stream
    {
        /// <summary>
        /// Keeps the newest alarm output state in two places: V1 and V2 input go into one V2
        /// message, and V3 and V4 input go into a per-output list of V4 messages. Only the V1 and
        /// V2 paths set msgToSend, so V3 and V4 updates change the list but are not sent to players
        /// from here.
        /// </summary>
        private void ProcessAlarmOutputStatus(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				//Set _lastAlarmOutputStatusMsgV2 to null as we need to re-create it from the current vb20 msg

				_lastAlarmOutputStatusMsgV2 = null;

				Comms_CommsMsg msgToSend = null;
				// The V2 cache was cleared just above, so a V3, V4 or unknown version leaves
				// _lastAlarmOutputStatusMsgV2 null.
				switch (vb20Msg.Version)
				{
					//  V1
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_AlarmOutputStatusVB20MsgV1 msgV1 = vb20Msg as Comms_AlarmOutputStatusVB20MsgV1;
						if (msgV1 != null)
						{
							// A V1 message becomes V2 by adding this stream's name, with the
							// encoder's ID kept; the same new object is both cached and sent.
							msgToSend = _lastAlarmOutputStatusMsgV2 = new Comms_AlarmOutputStatusVB20MsgV2(this.Name, msgV1.AlarmOutputStatus, msgV1.ID);
						}
						break;

					//  V2
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						// If the cast fails, both the cache and msgToSend stay null and nothing is
						// sent.
						msgToSend = _lastAlarmOutputStatusMsgV2 = vb20Msg as Comms_AlarmOutputStatusVB20MsgV2;
						break;

					//  V3
					case Comms_VB20MsgV3.MESSAGE_VERSION:
						var msgV3 = vb20Msg as Comms_AlarmOutputStatusVB20MsgV3;
						if (msgV3 != null)
						{
							Globals.MyLock(_lastAlarmOutputStatusMsgList, "_lastAlarmOutputStatusMsgList", () =>
							{
								// The alarm output value, cast to int, is the slot index, so each
								// output keeps only its latest state, and the list must already
								// have a slot at that index. The V3 status fields are copied
								// unchanged into a V4 message that also carries the stream name.
								_lastAlarmOutputStatusMsgList[(int)msgV3.AlarmOutputStatus.AlarmOutput] = new Comms_AlarmOutputStatusVB20MsgV4(this.Name, msgV3.AlarmOutputStatus.AlarmOutput,
									msgV3.AlarmOutputStatus.RecordFileKey, msgV3.AlarmOutputStatus.ActivateJpgRecording, msgV3.AlarmOutputStatus.ActivateVideoRecording,
									msgV3.AlarmOutputStatus.DeactivateJpgRecording, msgV3.AlarmOutputStatus.DeactivateVideoRecording, 
									msgV3.AlarmOutputStatus.ActivateRds, msgV3.AlarmOutputStatus.ActivateRdsMessage, msgV3.AlarmOutputStatus.DeactivateRds, msgV3.AlarmOutputStatus.DeactivateRdsMessage,
                                    msgV3.AlarmOutputStatus.PreAlarmTimestamp, msgV3.AlarmOutputStatus.PreAlarmGeoFenceId, msgV3.ID);
							});
						}
						break;

					//  V4
					case Comms_VB20MsgV4.MESSAGE_VERSION:
						var msgV4 = vb20Msg as Comms_AlarmOutputStatusVB20MsgV4;
						if (msgV4 != null)
						{
							Globals.MyLock(_lastAlarmOutputStatusMsgList, "_lastAlarmOutputStatusMsgList", () =>
							{
								// A V4 message already has the stored shape, so the encoder's
								// object goes into its slot as it is.
								_lastAlarmOutputStatusMsgList[(int)msgV4.AlarmOutput] = msgV4;
							});
						}
						break;
				}
                
				//  Send to Players
				if (msgToSend != null)
				{
					PlayerConnectionManager.Instance.SendMessageFromStream(this, msgToSend);
				}
			}
		}

		/// <summary>
		/// Clears the cache, turns V1 into V2 by adding the stream name, keeps V2 as received, and
		/// sends whatever was cached. Any other version, or a failed cast, leaves the cache null,
		/// and nothing is sent.
		/// </summary>
		private void ProcessEncoderAlarmEventStatus(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				_lastAlarmEventStatusMsg = null;
				switch (vb20Msg.Version)
				{
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_AlarmEventStatusVB20MsgV1 msgV1 = vb20Msg as Comms_AlarmEventStatusVB20MsgV1;
						if (msgV1 != null)
						{
							_lastAlarmEventStatusMsg = new Comms_AlarmEventStatusVB20MsgV2(this.Name, msgV1.AlarmEventStatus, msgV1.ID);
						}
						break;
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						_lastAlarmEventStatusMsg = vb20Msg as Comms_AlarmEventStatusVB20MsgV2;
						break;
				}

				if (_lastAlarmEventStatusMsg != null)
				{
					PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastAlarmEventStatusMsg);
				}
			}
		}

		/// <summary>
		/// Uses the same flow as the alarm event handler: afterwards the cache is null unless the
		/// message was a V1 or V2 audio recording status, and only a non-null cache is sent.
		/// </summary>
		private void ProcessAudioRecordingStatus(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				_lastAudioRecordingStatusMsg = null;
				switch (vb20Msg.Version)
				{
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_AudioRecordingStatusVB20MsgV1 msgV1 = vb20Msg as Comms_AudioRecordingStatusVB20MsgV1;
						if (msgV1 != null)
						{
							_lastAudioRecordingStatusMsg = new Comms_AudioRecordingStatusVB20MsgV2(this.Name, msgV1.AudioRecordingStatus, msgV1.ID);
						}
						break;
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						_lastAudioRecordingStatusMsg = vb20Msg as Comms_AudioRecordingStatusVB20MsgV2;
						break;
				}

				if (_lastAudioRecordingStatusMsg != null)
				{
					PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastAudioRecordingStatusMsg);
				}
			}
		}

		/// <summary>
		/// Uses the same flow for jpg recording status: V1 becomes V2 with the stream name, V2 is
		/// kept as it is, and anything else clears the cache and sends nothing.
		/// </summary>
		private void ProcessJpgRecordingStatus(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				_lastJpgRecordingStatusMsg = null;
				switch (vb20Msg.Version)
				{
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_JpgRecordingStatusVB20MsgV1 msgV1 = vb20Msg as Comms_JpgRecordingStatusVB20MsgV1;
						if (msgV1 != null)
						{
							_lastJpgRecordingStatusMsg = new Comms_JpgRecordingStatusVB20MsgV2(this.Name, msgV1.JpgRecordingStatus, msgV1.ID);
						}
						break;
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						_lastJpgRecordingStatusMsg = vb20Msg as Comms_JpgRecordingStatusVB20MsgV2;
						break;
				}

				if (_lastJpgRecordingStatusMsg != null)
				{
					PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastJpgRecordingStatusMsg);
				}
			}
		}

		/// <summary>
		/// Uses the same flow for card status; the V1-to-V2 conversion copies the card status and
		/// the four data-present flags, and adds the stream name and the encoder's ID.
		/// </summary>
		private void ProcessCardStatus(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				_lastCardStatusMsg = null;
				switch (vb20Msg.Version)
				{
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_CardStatusVB20MsgV1 msgV1 = vb20Msg as Comms_CardStatusVB20MsgV1;
						if (msgV1 != null)
						{
							_lastCardStatusMsg = new Comms_CardStatusVB20MsgV2(this.Name, msgV1.CardStatus, msgV1.JpgDataPresent, msgV1.AudioDataPresent, msgV1.LogDataPresent,
                                msgV1.VideoDataPresent, msgV1.ID);
						}
						break;
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						_lastCardStatusMsg = vb20Msg as Comms_CardStatusVB20MsgV2;
						break;
				}

				if (_lastCardStatusMsg != null)
				{
					PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastCardStatusMsg);
				}
			}
		}

		/// <summary>
		/// Answers every pending listing request for the file type named in the reply. It first
		/// reads that type from whichever version arrived. If the version is unknown or the cast
		/// fails, the flag stays false and the pending requests are not touched. Otherwise each
		/// requester gets a form that fits its request version, and the request list for that type
		/// is cleared afterwards.
		/// </summary>
		private void ProcessDataFileListingResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				//  Read Data File type from version specific message
				DataFileType dataFileType = DataFileType.Video;
				Comms_DataFileListingResVB20MsgV1 msgV1 = null;
				// Each converted message is built at most once per call and reused for every
				// requester that needs it; only its ID is rewritten.
				Comms_DataFileListingResVB20MsgV2 msgV2 = null;
				Comms_DataFileListingResVB20MsgV3 msgV3 = null;
				Comms_DataFileListingResVB20MsgV4 msgV4 = null;
				bool mesageDataFileTypePresent = false;
				switch (vb20Msg.Version)
				{
					//  V1
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						msgV1 = vb20Msg as Comms_DataFileListingResVB20MsgV1;
						if (msgV1 != null)
						{
							dataFileType = msgV1.DataFileType;
							mesageDataFileTypePresent = true;
						}
						break;

					//  V2
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						msgV2 = vb20Msg as Comms_DataFileListingResVB20MsgV2;
						if (msgV2 != null)
						{
							dataFileType = msgV2.DataFileType;
							mesageDataFileTypePresent = true;
						}
						break;

					//  V3
					case Comms_VB20MsgV3.MESSAGE_VERSION:
						msgV3 = vb20Msg as Comms_DataFileListingResVB20MsgV3;
						if (msgV3 != null)
						{
							dataFileType = msgV3.DataFileType;
							mesageDataFileTypePresent = true;
						}
						break;

					//  V4
					case Comms_VB20MsgV4.MESSAGE_VERSION:
						msgV4 = vb20Msg as Comms_DataFileListingResVB20MsgV4;
						if (msgV4 != null)
						{
							dataFileType = msgV4.DataFileType;
							mesageDataFileTypePresent = true;
						}
						break;

				}

				if (mesageDataFileTypePresent)
				{
					Globals.MyLock(_dataFileListingRequests, "_dataFileListingRequests",
						() =>
						{
							ClientVB20Requests dataFileRequests;
							// Without an entry for this file type no request is pending, so the
							// reply is dropped.
							if (_dataFileListingRequests.TryGetValue(dataFileType, out dataFileRequests))
							{
								foreach (var kvp in dataFileRequests.Requests)
								{
									Comms_CommsMsg msgToSend = null;
									// V1 requesters get the encoder's message in whatever version
									// it came. V2 requesters get V1 turned into V2 and V3 turned
									// into V4, with V2 and V4 passed through. Requesters of other
									// versions get nothing but are still cleared below.
									switch (kvp.Value.Version)
									{
										case Comms_VB20MsgV1.MESSAGE_VERSION:
											// One message object is shared by the requesters it is
											// sent to, and its ID is set just before each send;
											// with two V1 requesters with IDs 5 and 9, it goes out
											// with 5, is rewritten to 9, and goes out again.
											vb20Msg.ID = kvp.Value.ID;
											msgToSend = vb20Msg;
											break;
										case Comms_VB20MsgV2.MESSAGE_VERSION:
											switch (vb20Msg.Version)
											{
												case Comms_VB20MsgV1.MESSAGE_VERSION:
													if (msgV2 == null)
													{
														var msgSrc = (Comms_DataFileListingResVB20MsgV1)vb20Msg;
														msgV2 = new Comms_DataFileListingResVB20MsgV2(this.Name, msgSrc.DataFileType, msgSrc.ChecksumBytes, msgSrc.ZippedBytes, msgSrc.ID);

													}
													msgV2.ID = kvp.Value.ID;
													msgToSend = msgV2;
													break;
												case Comms_VB20MsgV2.MESSAGE_VERSION:
													vb20Msg.ID = kvp.Value.ID;
													msgToSend = vb20Msg;
													break;
												case Comms_VB20MsgV3.MESSAGE_VERSION:
													if (msgV4 == null)
													{
														var msgSrc = (Comms_DataFileListingResVB20MsgV3)vb20Msg;
														msgV4 = new Comms_DataFileListingResVB20MsgV4(this.Name, msgSrc.DataFileType, msgSrc.ListingBytes, msgSrc.ID);
													}
													msgV4.ID = kvp.Value.ID;
													msgToSend = msgV4;
													break;
												case Comms_VB20MsgV4.MESSAGE_VERSION:
													vb20Msg.ID = kvp.Value.ID;
													msgToSend = vb20Msg;
													break;
											}
											break;
									}

									if (msgToSend != null)
									{
										try
										{
											// Errors are ignored for each requester, so one broken
											// connection does not stop delivery to the rest of the
											// list.
											kvp.Key.SendToClient(msgToSend);
										}
										catch
										{
										}
									}
								}
								// Because the list is cleared after the loop, one encoder reply
								// settles every request for this type, including requests that got
								// nothing because of their version.
								dataFileRequests.Requests.Clear();
							}
						});
				}
			}
		}

		/// <summary>
		/// Passes one reply, or one packet of a reply split into packets, to the single player
		/// whose request is stored under the encoder's request ID. The entry is removed when the
		/// transfer is complete, when the encoder's version is not handled, when the stored request
		/// is null, or when sending fails; in the last case the encoder is also asked to cancel.
		/// </summary>
		private void ProcessDataFileResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Globals.MyLock(_dataFileRequests, "_dataFileRequests", () =>
				{
					ClientVB20Request dataFileRequest;
					// The encoder's ID is the request's key. A reply passed on to a V1 player gets
					// the player's ID written over it, so the key is kept here first.
					ushort encoderRequestId = vb20Msg.ID;
					// No entry for this ID means no request is pending, and the reply is dropped.
					if (_dataFileRequests.TryGetValue(encoderRequestId, out dataFileRequest))
					{
						if (dataFileRequest != null)
						{
							Comms_CommsMsg msgToSend = null;

							switch (vb20Msg.Version)
							{
								//  Encoder sent V1
								case Comms_VB20MsgV1.MESSAGE_VERSION:
									var msgFromEncoderV1 = vb20Msg as Comms_DataFileResVB20MsgV1;
									// A V1 encoder reply carries the whole file in one message, so
									// the entry is removed as soon as it is routed. V1 players get
									// the encoder's object with their own ID; V2 players get a new
									// V3 reply that adds the stream name.
									switch (dataFileRequest.RequestMsg.Version)
									{
										//  Player requested V1
										case Comms_VB20MsgV1.MESSAGE_VERSION:
											msgFromEncoderV1.ID = dataFileRequest.RequestMsg.ID;
											msgToSend = msgFromEncoderV1;
											break;

											//  Player requested V2
										case Comms_VB20MsgV2.MESSAGE_VERSION:
											var msgV2 = dataFileRequest.RequestMsg as Comms_DataFileReqVB20MsgV2;
											msgToSend = new Comms_DataFileResVB20MsgV3(this.Name, msgFromEncoderV1.FilenameValid, msgFromEncoderV1.ChecksumBytes, msgFromEncoderV1.ZippedBytes, msgV2.ID);
											break;
									}

									_dataFileRequests.Remove(encoderRequestId);
									break;

								//  Encoder sent V2
								case Comms_VB20MsgV2.MESSAGE_VERSION:
									var msgFromEncoderV2 = vb20Msg as Comms_DataFileResVB20MsgV2;
									// Packet numbers start at 0, so a one-packet file should
									// arrive as packet 0 of 1; this catches packet 1 of 1. When
									// the setting is on, the message is rebuilt with packet number
									// 0 and all other fields kept; otherwise the problem is only
									// logged and the packet is passed on as received.
									if (msgFromEncoderV2.PacketCount == 1 && msgFromEncoderV2.PacketNumber > 0)
									{
										//  Encoder is not sending us the right packet number (it starts from 0 and goes up). When we have only 1 packet, it is broken and 
										//  is sending us packet number as 1, not 0
										Program.Trace(TraceLevel.Warning, "E#({0}) INCORRECT FILE DOWNLOAD PACKET NUMBER({1}), EXPECTED=0", this.Name, msgFromEncoderV2.PacketNumber);

										if (Melledor.StreamingServer.Properties.Settings.Default.UseVb20HackFixSinglePacketDownload) 
										{
											msgFromEncoderV2 = new Comms_DataFileResVB20MsgV2(msgFromEncoderV2.FilenameValid, msgFromEncoderV2.BytesPerPacket, msgFromEncoderV2.PacketCount, 0, msgFromEncoderV2.DataBytes, msgFromEncoderV2.ID);
										}
									}

									switch (dataFileRequest.RequestMsg.Version)
									{
										//  Player requested V1 
										case Comms_VB20MsgV1.MESSAGE_VERSION:
											msgFromEncoderV2.ID = dataFileRequest.RequestMsg.ID;
											msgToSend = msgFromEncoderV2;
											break;

										//  Player requested V2
										case Comms_VB20MsgV2.MESSAGE_VERSION:
											var msgV2 = dataFileRequest.RequestMsg as Comms_DataFileReqVB20MsgV2;
											// V2 players get a V4 reply that adds the stream name
											// and keeps the packet size, count, number and data.
											msgToSend = new Comms_DataFileResVB20MsgV4(this.Name, msgFromEncoderV2.FilenameValid, msgFromEncoderV2.BytesPerPacket, msgFromEncoderV2.PacketCount, msgFromEncoderV2.PacketNumber, msgFromEncoderV2.DataBytes, msgV2.ID);
											break;
									}

									//  Send the last packet to the player - in this case remove dataFileRequest
									if (msgFromEncoderV2.PacketNumber >= (msgFromEncoderV2.PacketCount - 1))
									{
										// With PacketCount 3 the entry stays for packets 0 and 1
										// and is removed at packet 2. The removal comes before the
										// send below, but the local dataFileRequest still holds
										// the request, so the last packet is still delivered.
										_dataFileRequests.Remove(encoderRequestId);
									}

									break;

								default:
									// Encoder versions other than V1 and V2 end the request
									// without sending anything.
									_dataFileRequests.Remove(encoderRequestId);
									break;
							}

							//  Check - It is possible that a player requests a download, then disconnects - the player could also be deleted from the player
							//  connection list due to an occasion that the STMS cannot communicate with the player. We need to make sure that
							//  the dataFileRequest.PlayerConnection is still a valid object else an exception would be thrown within the Globals.MyLock function
							if (msgToSend != null && dataFileRequest.PlayerConnection != null)
							{
								try
								{
									dataFileRequest.PlayerConnection.SendToClient(msgToSend);
								}
								catch
								{
									//  If there is a problem sending the Comms_DataFileResVB20MsgV[x] to the player, report it and try to inform the encoder 
									//  to cancel the file transfer
									dataFileRequest.PlayerConnection = null;
									// The connection is cleared on the stored request. The cancel
									// message carries the encoder's request ID so the encoder can
									// match it to the running transfer. Each step has its own try,
									// so a failure to reach the encoder still lets the entry be
									// removed.
									Program.Trace(TraceLevel.Warning, "E#({0}) Client requesting downloaded file no longer exists", Name);
									try
									{
										var msgCancel = new Comms_CancelDownloadVB20MsgV1(encoderRequestId);
										mEncoder.SendMessage((Comms_VB20Msg)msgCancel);
									}
									catch (Exception)
									{
									}
									try
									{
										_dataFileRequests.Remove(encoderRequestId);
									}
									catch
									{
									}
								}
							}
						}
						else
						{
							// A request stored as null cannot be answered, so its key is removed.
							_dataFileRequests.Remove(encoderRequestId);
						}
					}
				});
			}
		}

		/// <summary>
		/// Raw image replies are single-use: the request stored under the encoder's ID is removed
		/// after the first reply for it, whether or not anything was sent. Only V1 encoder replies
		/// are passed on. V1 players get the encoder's object with their own ID, and V2 players get
		/// a new V2 reply.
		/// </summary>
		private void ProcessRawImageResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Globals.MyLock(_rawImageRequests, "_rawImageRequests", () =>
				{
					ClientVB20Request rawImageRequest;
					// The encoder's ID is the key; a reply passed on to a V1 player gets the player's ID.
					ushort encoderRequestId = vb20Msg.ID;
					if (_rawImageRequests.TryGetValue(encoderRequestId, out rawImageRequest))
					{
						if (rawImageRequest != null)
						{
							Comms_CommsMsg msgToSend = null;
							if (vb20Msg.Version == Comms_VB20MsgV1.MESSAGE_VERSION)
							{
								var msgFromEncoder = vb20Msg as Comms_RawImageResVB20MsgV1;
								switch (rawImageRequest.RequestMsg.Version)
								{
									case Comms_VB20MsgV1.MESSAGE_VERSION:
										msgFromEncoder.ID = rawImageRequest.RequestMsg.ID;
										msgToSend = msgFromEncoder;
										break;
									case Comms_VB20MsgV2.MESSAGE_VERSION:
										var msgV2 = rawImageRequest.RequestMsg as Comms_RawImageReqVB20MsgV2;
										// The V2 reply copies the frame ID, region corners, size,
										// pixel format, success flag and data from the encoder;
										// the stream name and ID come from the player's V2
										// request.
										msgToSend = new Comms_RawImageResVB20MsgV2(msgV2.StreamName, msgFromEncoder.FrameID, msgFromEncoder.X1, msgFromEncoder.Y1,
											msgFromEncoder.X2, msgFromEncoder.Y2, msgFromEncoder.Width, msgFromEncoder.Height, msgFromEncoder.PixelFormat, 
                                            msgFromEncoder.Success, msgFromEncoder.Data, msgV2.ID);
										break;
								}
							}

							if (msgToSend != null)
							{
								try
								{
									rawImageRequest.PlayerConnection.SendToClient(msgToSend);
								}
								catch
								{
								}
							}
						}
						// The removal sits outside the null check, so it also runs when the stored
						// request was null or no reply was built.
						_rawImageRequests.Remove(encoderRequestId);
					}
				});
			}
		}

		/// <summary>
		/// Uses the same single-use flow as the raw image handler; a V2 player gets a reply that
		/// holds only the encoder's value plus the stream name and ID from its own request.
		/// </summary>
		private void ProcessFreezeBufferResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Globals.MyLock(_freezeBufferRequests, "_freezeBufferRequests", () =>
				{
					ClientVB20Request freezeBufferRequest;
					// The encoder's ID is the key; a reply passed on to a V1 player gets the player's ID.
					ushort encoderRequestId = vb20Msg.ID;
					if (_freezeBufferRequests.TryGetValue(encoderRequestId, out freezeBufferRequest))
					{
						if (freezeBufferRequest != null)
						{
							Comms_CommsMsg msgToSend = null;
							if (vb20Msg.Version == Comms_VB20MsgV1.MESSAGE_VERSION)
							{
								var msgFromEncoder = vb20Msg as Comms_FreezeBufferResVB20MsgV1;
								switch (freezeBufferRequest.RequestMsg.Version)
								{
									case Comms_VB20MsgV1.MESSAGE_VERSION:
										msgFromEncoder.ID = freezeBufferRequest.RequestMsg.ID;
										msgToSend = msgFromEncoder;
										break;
									case Comms_VB20MsgV2.MESSAGE_VERSION:
										var msgV2 = freezeBufferRequest.RequestMsg as Comms_FreezeBufferReqVB20MsgV2;
										msgToSend = new Comms_FreezeBufferResVB20MsgV2(msgV2.StreamName, msgFromEncoder.Value, msgV2.ID);
										break;
								}
							}

							if (msgToSend != null)
							{
								try
								{
									freezeBufferRequest.PlayerConnection.SendToClient(msgToSend);
								}
								catch
								{
								}
							}
						}
						_freezeBufferRequests.Remove(encoderRequestId);
					}
				});
			}
		}

		/// <summary>
		/// Keeps the newest GPS status as V2 and passes it on. The field is not cleared first: a
		/// message of a version other than V1 or V2 leaves the previous value in place, and that
		/// value is sent again, while a V2 message that fails the cast sets it to null and nothing
		/// is sent.
		/// </summary>
		private void ProcessGPS(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				switch (vb20Msg.Version)
				{
					case Comms_VB20MsgV1.MESSAGE_VERSION:
						Comms_GPSStatusVB20MsgV1 msgV1 = vb20Msg as Comms_GPSStatusVB20MsgV1;
						if (msgV1 != null)
						{
							_lastGPSStatusMsg = new Comms_GPSStatusVB20MsgV2(this.Name, msgV1.Status, msgV1.ID);
						}
						break;
					case Comms_VB20MsgV2.MESSAGE_VERSION:
						_lastGPSStatusMsg = vb20Msg as Comms_GPSStatusVB20MsgV2;
						break;
				}

				if (_lastGPSStatusMsg != null)
				{
					// Each output outside the player path (GPS forwarding, Sentinel, GPS-to-TCP)
					// needs EnableOutputs and its own setting; players get the message whatever
					// these are.
					if (this.EnableOutputs)
					{
						if (Melledor.StreamingServer.Properties.Settings.Default.GPSForwardEnable)
						{
							GPSManager.Instance.AddMessage(_lastGPSStatusMsg);
						}

						if (Melledor.StreamingServer.Properties.Settings.Default.SentinelEnable)
						{
							SentinelManager.Instance.AddMessage(_lastGPSStatusMsg);
						}

						// GPS-to-TCP also needs a non-zero port and an existing manager.
						if (Melledor.StreamingServer.Properties.Settings.Default.GPS2TCPEnable && this.GPS2TCPPort != 0 && _gps2tcpManager != null)
						{
							try
							{
                                // The status text is sent as ASCII, with a CRLF ending added only
                                // when it is missing: "abc" goes out as "abc\r\n", and "abc\r\n"
                                // goes out unchanged. Send errors are ignored.
                                _gps2tcpManager.Send(Encoding.ASCII.GetBytes(_lastGPSStatusMsg.Status.EndsWith("\r\n") ? _lastGPSStatusMsg.Status : string.Format("{0}\r\n", _lastGPSStatusMsg.Status)));
							}
							catch
							{
							}
						}
					}

					PlayerConnectionManager.Instance.SendMessageFromStream(this, _lastGPSStatusMsg, true);
				}
			}
		}

		/// <summary>
		/// Config file replies are keyed by config file type, so one encoder reply answers every
		/// player waiting for that type, and the list is then cleared. Only V1 encoder messages are
		/// handled; other messages are ignored, and the pending requests stay.
		/// </summary>
		private void ProcessGetConfigFileResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Globals.MyLock(_getConfigFileRequests, "_getConfigFileRequests", () =>
				{
					var msgV1 = vb20Msg as Comms_GetConfigFileResVB20MsgV1;
					if (msgV1 != null)
					{
						ClientVB20Requests configFileRequest;
						if (_getConfigFileRequests.TryGetValue(msgV1.ConfigFileType, out configFileRequest))
						{
							foreach (var kvp in configFileRequest.Requests)
							{
								Comms_CommsMsg msgToSend = null;
								if (kvp.Value.Version == Comms_VB20MsgV1.MESSAGE_VERSION)
								{
									// Each V1 requester gets its own new message, so every copy
									// carries that player's request ID.
									msgToSend = new Comms_GetConfigFileResVB20MsgV1(msgV1.ConfigFileType, msgV1.ChecksumBytes, msgV1.ConfigBytes, kvp.Value.ID);
								}
								else if (kvp.Value.Version == Comms_VB20MsgV2.MESSAGE_VERSION)
								{
									msgToSend = new Comms_GetConfigFileResVB20MsgV2(this.Name, msgV1.ConfigFileType, msgV1.ChecksumBytes, msgV1.ConfigBytes, msgV1.ID);
								}

								if (msgToSend != null)
								{
									try
									{
										kvp.Key.SendToClient(msgToSend);
									}
									catch
									{
									}
								}
							}
							configFileRequest.Requests.Clear();
						}
					}
				});
			}
		}

		private void ProcessSetConfigFileResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
		}

		/// <summary>
		/// Data file counts are keyed by data file type and use the same flow as config files: one
		/// V1 encoder reply answers all waiting players, and then their list is cleared.
		/// </summary>
		private void ProcessDataFileCountResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Globals.MyLock(_dataFileCountRequests, "_dataFileCountRequests", () =>
				{
					var msgV1 = vb20Msg as Comms_DataFileCountResVB20MsgV1;
					if (msgV1 != null)
					{
						ClientVB20Requests dataFileCountRequest;
						if (_dataFileCountRequests.TryGetValue(msgV1.DataFileType, out dataFileCountRequest))
						{
							foreach (var kvp in dataFileCountRequest.Requests)
							{
								Comms_CommsMsg msgToSend = null;
								if (kvp.Value.Version == Comms_VB20MsgV1.MESSAGE_VERSION)
								{
									msgToSend = new Comms_DataFileCountResVB20MsgV1(msgV1.DataFileType, msgV1.Count, kvp.Value.ID);
								}
								else if (kvp.Value.Version == Comms_VB20MsgV2.MESSAGE_VERSION)
								{
									msgToSend = new Comms_DataFileCountResVB20MsgV2(this.Name, msgV1.DataFileType, msgV1.Count, msgV1.ID);
								}

								if (msgToSend != null)
								{
									try
									{
										kvp.Key.SendToClient(msgToSend);
									}
									catch
									{
									}
								}
							}
							dataFileCountRequest.Requests.Clear();
						}
					}
				});
			}
		}

		/// <summary>
		/// Routes the reply the same way as the data file listing handler, but the table key is
		/// always AudioOut and the reply's own type is not read. msgV2 and msgV4 sit outside the
		/// lock callback, so each is built at most once per call and shared by the requesters that
		/// need it.
		/// </summary>
		private void ProcessAudioOutFileListingResponse(Melledor.StreamingServer.CommsMessages.VB20.Comms_VB20Msg vb20Msg)
		{
			if (vb20Msg != null)
			{
				Comms_AudioOutFileListingResVB20MsgV2 msgV2 = null;
				Comms_AudioOutFileListingResVB20MsgV4 msgV4 = null;
				Globals.MyLock(_dataFileListingRequests, "_dataFileListingRequests",
					() =>
					{
                        // Audio-out listing requests are stored in the data file listing table
                        // under the AudioOut file type key, so they share that table and its lock.
                        const DataFileType dataFileType = DataFileType.AudioOut;
						ClientVB20Requests dataFileRequests;

						if (_dataFileListingRequests.TryGetValue(dataFileType, out dataFileRequests))
						{
							foreach (var kvp in dataFileRequests.Requests)
							{
								Comms_CommsMsg msgToSend = null;
								switch (kvp.Value.Version)
								{
									case Comms_VB20MsgV1.MESSAGE_VERSION:
										vb20Msg.ID = kvp.Value.ID;
										msgToSend = vb20Msg;
										break;
									case Comms_VB20MsgV2.MESSAGE_VERSION:
										switch (vb20Msg.Version)
										{
											case Comms_VB20MsgV1.MESSAGE_VERSION:
												if (msgV2 == null)
												{
													var msgSrc = (Comms_AudioOutFileListingResVB20MsgV1)vb20Msg;
													msgV2 = new Comms_AudioOutFileListingResVB20MsgV2(this.Name, msgSrc.ChecksumBytes, msgSrc.ZippedBytes, msgSrc.ID);

												}
												msgV2.ID = kvp.Value.ID;
												msgToSend = msgV2;
												break;
											case Comms_VB20MsgV2.MESSAGE_VERSION:
												vb20Msg.ID = kvp.Value.ID;
												msgToSend = vb20Msg;
												break;
											case Comms_VB20MsgV3.MESSAGE_VERSION:
												if (msgV4 == null)
												{
													var msgSrc = (Comms_AudioOutFileListingResVB20MsgV3)vb20Msg;
													msgV4 = new Comms_AudioOutFileListingResVB20MsgV4(this.Name, msgSrc.ListingBytes, msgSrc.ID);
												}
												msgV4.ID = kvp.Value.ID;
												msgToSend = msgV4;
												break;
											case Comms_VB20MsgV4.MESSAGE_VERSION:
												vb20Msg.ID = kvp.Value.ID;
												msgToSend = vb20Msg;
												break;
										}
										break;
								}

								if (msgToSend != null)
								{
									try
									{
										kvp.Key.SendToClient(msgToSend);
									}
									catch
									{
									}
								}
							}
							// The list is cleared after the loop, so a single reply settles each
							// pending audio-out listing request.
							dataFileRequests.Requests.Clear();
						}
					});
			}
		}
	}
}
