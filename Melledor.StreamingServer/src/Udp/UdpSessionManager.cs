/*
 * Maps 16-bit session ids to V264EncoderConnection objects in a static dictionary and routes
 * incoming UDP datagrams to the matching connection's UdpSession. Add allocates a free id and
 * attaches a new UdpSession to the connection; Release removes the id, disposes the session and
 * detaches it. DataReceived parses the header with UdpSessionPacket, looks up the id under
 * Globals.MyLock on _sessions, and hands the packet and sender endpoint to the session.
 * UdpSessionPacket decodes the header fields from fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using Melledor.Common;
using Melledor.StreamingServer.V264;
using System.Runtime.CompilerServices;
using Melledor.StreamingServer.Properties;

namespace Melledor.StreamingServer.Udp
{
	//#################################################

	internal class UdpSessionManager
	{
		//#################################################
		// SESSION

		static Dictionary<ushort, V264EncoderConnection> _sessions = new Dictionary<ushort, V264EncoderConnection>();
		/// <summary>
		/// Starts at MaxValue so that the first id allocated, (ushort)(65535 + 1), is 0.
		/// </summary>
		static ushort _lastSession = ushort.MaxValue;

		public static UdpSession Add(V264EncoderConnection v264EncoderConnection)
		{
			if (v264EncoderConnection == null)
				return null;

			return (UdpSession)Globals.MyLockToReturnObject(_sessions, "_sessions", () =>
			{
				// When all 65536 ids are in use, the method returns null. This check also
				// guarantees that the probe loop below finds a free id.
				if (_sessions.Count == 65536)
					return null;

				// Allocation continues after the last id and wraps through the ushort cast, as
				// does ++id. For example, if the last id was 5 and ids 6 and 7 are taken, the new
				// id is 8.
				ushort id = (ushort)(_lastSession + 1);
				while (_sessions.TryGetValue(id, out _))
					++id;

				_sessions.Add(id, v264EncoderConnection);

				Program.Trace(TraceLevel.Verbose, String.Format("E#(0x{0} {1})UDP ** Session {2} created ({3})",
					v264EncoderConnection.ShortId, v264EncoderConnection.StreamName, id, _sessions.Count));

				_lastSession = id;
				return v264EncoderConnection.UdpSession = new UdpSession(v264EncoderConnection, id);
			});
		}
		//============================================

		public static void Release(V264EncoderConnection v264EncoderConnection)
		{
			UdpSession session;
			if (v264EncoderConnection == null || (session = v264EncoderConnection.UdpSession) == null)
				return;

			Globals.MyLock(_sessions, "_sessions", () =>
			{
				if (_sessions.Remove(session.Id))
					Program.Trace(TraceLevel.Verbose, String.Format("E#(0x{0} {1})UDP ** Session {2} removed ({3})",
						v264EncoderConnection.ShortId, v264EncoderConnection.StreamName, session.Id, _sessions.Count));
			});

			// The session is disposed after the lock is released.
			session.Dispose();
			v264EncoderConnection.UdpSession = null;
		}

		//#################################################
		// DATA RECEIVED

		public static void DataReceived(object sender, DataEventArgs e)
		{
			// Datagrams shorter than the header are dropped. They are logged as hex only when
			// tracing is verbose and LogEncoderTraffic is on.
			if (e.Data?.Length < UdpSessionPacket.HeaderSize)
			{
				if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
					Program.Trace(TraceLevel.Verbose, String.Format("UDP ** {0} - Insufficient data {1}", e.IPEndPoint, BitConverter.ToString(e.Data)));
				return;
			}

			UdpSessionPacket sessionPacket = new UdpSessionPacket(e.Data);
			UdpSession session = null;

			Globals.MyLock(_sessions, "_sessions", () =>
			{
				V264EncoderConnection connection;
				if (!_sessions.TryGetValue(sessionPacket.SessionId, out connection))
					if (DailyTraceSwitch.Instance.Level >= TraceLevel.Verbose && Settings.Default.LogEncoderTraffic)
						Program.Trace(TraceLevel.Verbose, String.Format("UDP ** {0}: Unknown id {1}", e.IPEndPoint, sessionPacket.SessionId));
				session = connection?.UdpSession;
			});

			// The id comparison ensures the connection still carries the session this packet
			// names. Add is called outside the lock.
			if (session?.Id == sessionPacket.SessionId)
				session.Add(sessionPacket, e.IPEndPoint);
		}
	}

	//#################################################

	internal class UdpSessionPacket
	{
		public static int HeaderSize => 6;

		public byte NalByte { get; private set; }
		public ushort SessionId { get; private set; }
		public byte ChannelId { get; private set; }
		public byte SequenceNo { get; private set; }
		public ushort Timestamp { get; private set; }

		public bool StartMark { get; private set; }
		public bool EndMark { get; private set; }

		public byte[] Data { get; private set; }

		//============================================

		public uint ElapsedTime { get; set; }
		public long ReceivedTime { get; set; }

		//============================================

		public UdpSessionPacket(byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException();
			if (data.Length < HeaderSize)
				throw new ArgumentException();

			Init(data);
		}
		//============================================

		public UdpSessionPacket(byte sequenceNo, ushort timestamp, byte[] data)
		{
			if (data == null)
				throw new ArgumentNullException();
			if (data.Length < HeaderSize)
				throw new ArgumentException();

			// Copies the buffer, so the caller's array is left unchanged. Byte 3 is overwritten
			// with sequenceNo and bytes 4–5 with timestamp in BitConverter order before parsing.
			byte[] removeEncrypt = new byte[data.Length];
			Buffer.BlockCopy(data, 0, removeEncrypt, 0, removeEncrypt.Length);
			removeEncrypt[3] = sequenceNo;
			Buffer.BlockCopy(BitConverter.GetBytes(timestamp), 0, removeEncrypt, 4, 2);

			Init(removeEncrypt);
		}
		//============================================

		private void Init(byte[] data)
		{
			Data = data;

			// Bytes 0–1 (session id) and 4–5 (timestamp) are read in BitConverter machine byte
			// order. Byte 2 packs the channel in its low three bits (0–7), the start mark in bit 6
			// and the end mark in bit 7; for example, 0xC5 gives channel 5 with both marks set.
			SessionId = (ushort)BitConverter.ToInt16(data, 0);
			ChannelId = (byte)(data[2] & 7);
			EndMark = (data[2] & 0x80) != 0;// 1000 0000
			StartMark = (data[2] & 0x40) != 0;// 0100 0000
			SequenceNo = data[3];
			Timestamp = (ushort)BitConverter.ToInt16(data, 4);

			// Byte 10 is read only when the buffer is long enough; otherwise NalByte is 0.
			NalByte = data.Length > 10 ? data[10] : (byte)0;
		}
	}
}
