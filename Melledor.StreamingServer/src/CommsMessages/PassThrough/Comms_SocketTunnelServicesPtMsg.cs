/*
 * Describes socket tunnel services and carries lists of them in passthrough messages.
 * SocketTunnelService and SocketTunnelService2 each hold an id, a type byte defaulting to SSH and
 * a description; the second uses a 32-bit id. SocketTunnelHelper turns a service type into a short
 * label. Both list messages write the three-byte passthrough header, a byte-prefixed ASCII stream
 * name and the service count, then for each service its id, type and byte-prefixed description;
 * ReadData walks the same layout and appends to the service list. Version 1 uses a byte count and
 * byte ids, while version 2 uses 32-bit ones in BinaryWriter's little-endian order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
	internal class SocketTunnelHelper
	{
		/// <summary>
		/// Any type other than the three listed, including undefined values, maps to "other".
		/// </summary>
		public static string GetServiceTypeDescription(SocketTunnelServiceType type)
		{
			switch (type)
			{
				case SocketTunnelServiceType.GenericSocket:
					return "generic";
				case SocketTunnelServiceType.Browser:
					return "http";
				case SocketTunnelServiceType.SSH:
					return "ssh";
				default:
					return "other";
			}
		}
	}

	public class SocketTunnelService
	{
		/// <summary>
		/// Defaults to SSH until set; the description defaults to empty rather than null.
		/// </summary>
		byte _serviceType = (byte)SocketTunnelServiceType.SSH;
		string _serviceDescription = "";
		byte _serviceID;

        /// <summary>
        /// Service unique ID. This is populated by the RTU
        /// </summary>
		public byte ServiceID
		{
			get { return _serviceID; }
			set { _serviceID = value; }
		}

		/// <summary>
		/// Service type id sent to the central server
		/// </summary>
		public byte ServiceType
		{
			get { return _serviceType; }
			set { _serviceType = value; }
		}
		
		/// <summary>
		/// Service description in to central server
		/// </summary>
		public string ServiceDescription
		{
			get { return _serviceDescription; }
			set { _serviceDescription = value; }
		}
	}

	#region socket tunnel service list PT message 
	
	internal class Comms_SocketTunnelServicesPtMsgV1 : Comms_PassthroughMsg
	{
		private const byte MESSAGE_VERSION = 1;

		/// <summary>
		/// Received messages fill this list in ReadData. The building constructor replaces it with
		/// the caller's list object, not a copy.
		/// </summary>
		List<SocketTunnelService> _services = new List<SocketTunnelService>();
		string _streamName = "";
		
		public Comms_SocketTunnelServicesPtMsgV1(byte[] data)
			: base(data)
		{
		}

		public Comms_SocketTunnelServicesPtMsgV1(List<SocketTunnelService> services, string streamName)
			: base(null)
		{
			_services = services;
			_streamName = streamName;

			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);

			w.Write((byte)CommsMsgType.PASS_THROUGH_V2_MSG);
			w.Write((byte)PassthroughType.SocketTunnelServices);
			w.Write(MESSAGE_VERSION);

			// A null or empty name is written as length 0 and reads back as String.Empty. Names
			// must stay under 256 characters because the length is a single byte.
			if (String.IsNullOrEmpty(streamName))
			{
				w.Write((byte)0); //stream name length
			}
			else
			{
				w.Write((byte)streamName.Length); //stream name length
				w.Write(Encoding.ASCII.GetBytes(streamName));
			}

			// The count is a single byte in version 1, so a list must hold at most 255 services
			// for the count to match.
			w.Write((byte)services.Count);
			for (int i = 0; i < services.Count; i++)
			{
				SocketTunnelService service = services[i];
				
				// ServiceID is a byte here, so each id takes one byte.
				w.Write(service.ServiceID);

				w.Write(service.ServiceType);
				
				// Example: stream "S" and one service with description "ab" give 3 + 2 + 1 + 5 =
				// 11 bytes.
				if (String.IsNullOrEmpty(service.ServiceDescription))
				{
					w.Write((byte)0); //len
				}
				else
				{
					w.Write((byte)service.ServiceDescription.Length);
					w.Write(Encoding.ASCII.GetBytes(service.ServiceDescription));
				}
			}

			RawData = ms.ToArray();
		}

        /// <summary>
        /// Name of stream that services apply to if send from RTU
        /// </summary>
		public string StreamName
		{
			get { return _streamName; }
		}

		/// <summary>
		/// Returns the held list itself, so callers see and share its contents.
		/// </summary>
		public List<SocketTunnelService> Services
		{
			get { return _services; }
		}

		protected override void ReadData()
		{
			var r = new BinaryReader(new MemoryStream(RawData, 3, RawData.Length - 3));

			byte streamNameLen = r.ReadByte();
			// The declared name length decides where the service count is read from, so every
			// later field depends on it.
			_streamName = (streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : String.Empty);

			int serviceCount = r.ReadByte();
			
			for (int i = 0; i < serviceCount; i++)
			{
				var service = new SocketTunnelService();

				service.ServiceID = r.ReadByte();

				service.ServiceType = r.ReadByte();
				
				byte descriptionLen = r.ReadByte();
				// Each description is read with its own length byte, mirroring the writer, and
				// services keep their wire order.
				service.ServiceDescription = (descriptionLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(descriptionLen)) : String.Empty);

				// Appends to the list already held, which is empty for a received message.
				_services.Add(service);
			}
		}
	}

	#endregion

	/// <summary>
	/// Same shape as SocketTunnelService but with a 32-bit id, used by the version 2 list message.
	/// </summary>
	public class SocketTunnelService2
	{
		byte _serviceType = (byte)SocketTunnelServiceType.SSH;
		string _serviceDescription = "";
		int _serviceID;

		/// <summary>
		/// Service unique ID. This is populated by the PC
		/// </summary>
		public int ServiceID
		{
			get { return _serviceID; }
			set { _serviceID = value; }
		}

		/// <summary>
		/// Service type id sent to the central server
		/// </summary>
		public byte ServiceType
		{
			get { return _serviceType; }
			set { _serviceType = value; }
		}

		/// <summary>
		/// Service description in to central server
		/// </summary>
		public string ServiceDescription
		{
			get { return _serviceDescription; }
			set { _serviceDescription = value; }
		}
	}

	#region socket tunnel service list PT message 

	internal class Comms_SocketTunnelServicesPtMsgV2 : Comms_PassthroughMsg
	{
		private const byte MESSAGE_VERSION = 2;

		/// <summary>
		/// Filled by ReadData for received messages, or replaced by the caller's list when
		/// building, as in version 1.
		/// </summary>
		List<SocketTunnelService2> _services = new List<SocketTunnelService2>();
		string _streamName = "";

		public Comms_SocketTunnelServicesPtMsgV2(byte[] data)
			: base(data)
		{
		}

		public Comms_SocketTunnelServicesPtMsgV2(List<SocketTunnelService2> services, string streamName)
			: base(null)
		{
			_services = services;
			_streamName = streamName;

			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);

			w.Write((byte)CommsMsgType.PASS_THROUGH_V2_MSG);
			w.Write((byte)PassthroughType.SocketTunnelServices);
			w.Write(MESSAGE_VERSION);

			if (String.IsNullOrEmpty(streamName))
			{
				w.Write((byte)0); //stream name length
			}
			else
			{
				w.Write((byte)streamName.Length); //stream name length
				w.Write(Encoding.ASCII.GetBytes(streamName));
			}

			// Unlike version 1, the count is a 32-bit int in BinaryWriter's little-endian order,
			// which ReadInt32 reads back in the same order.
			w.Write(services.Count);
			for (int i = 0; i < services.Count; i++)
			{
				SocketTunnelService2 service = services[i];

				// ServiceID is an int here, so each id takes four little-endian bytes. One service
				// with description "ab" under stream "S" gives 3 + 2 + 4 + 8 = 17 bytes.
				w.Write(service.ServiceID);

				w.Write(service.ServiceType);

				if (String.IsNullOrEmpty(service.ServiceDescription))
				{
					w.Write((byte)0); //len
				}
				else
				{
					// Descriptions are still prefixed by one length byte, so they must stay under
					// 256 characters.
					w.Write((byte)service.ServiceDescription.Length);
					w.Write(Encoding.ASCII.GetBytes(service.ServiceDescription));
				}
			}

			RawData = ms.ToArray();
		}

		/// <summary>
		/// Name of stream that services apply to if send from PC
		/// </summary>
		public string StreamName
		{
			get { return _streamName; }
		}

		public List<SocketTunnelService2> Services
		{
			get { return _services; }
		}

		protected override void ReadData()
		{
			var r = new BinaryReader(new MemoryStream(RawData, 3, RawData.Length - 3));

			byte streamNameLen = r.ReadByte();
			_streamName = (streamNameLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(streamNameLen)) : String.Empty);

			// Read in the same little-endian order the writer used, not swapped from network order
			// like the encoder messages' integers.
			int serviceCount = r.ReadInt32();

			for (int i = 0; i < serviceCount; i++)
			{
				var service = new SocketTunnelService2();

				service.ServiceID = r.ReadInt32();

				service.ServiceType = r.ReadByte();

				byte descriptionLen = r.ReadByte();
				service.ServiceDescription = (descriptionLen > 0 ? Encoding.ASCII.GetString(r.ReadBytes(descriptionLen)) : String.Empty);

				_services.Add(service);
			}
		}
	}

	#endregion
}
