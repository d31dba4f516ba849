/*
 * Encodes and decodes a tunnel frame: service number, command byte, target id and own id, followed
 * by a payload. V1 stores the service number as one byte, giving a 10-byte header; V2 stores it as
 * a four-byte big-endian integer, giving a 13-byte header. The Load methods parse a frame into the
 * fields and the Generate methods write the same layout back, so loading a frame and then
 * generating it with the same version returns the same bytes when the V1 service number fits in a
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Melledor.StreamingServer.V264.SocketTunnel
{
    internal class SocketTunnelMessage
    {
        /// <summary>
        /// 1 byte service number + 1 command + 4 target id + 4 own id = 10 bytes.
        /// </summary>
        private const int MINIMUM_MESSAGE_LENGTH_V1 = 10;

        /// <summary>
        /// 4 bytes service number + 1 command + 4 target id + 4 own id = 13 bytes.
        /// </summary>
        private const int MINIMUM_MESSAGE_LENGTH_V2 = 13;

        /// <summary>
        /// Stays -1 until it is set or a frame is loaded.
        /// </summary>
        private int _targetID = -1;

        private int _serviceNumber;

        private byte _cmd;

        private int _myID;

        private byte[] _dataPayLoad;

        public bool LoadFromBytesV1(byte[] dataFromServer)
        {
            // A frame shorter than the header is rejected and the fields keep their earlier
            // values.
            if (dataFromServer == null || dataFromServer.Length < MINIMUM_MESSAGE_LENGTH_V1)
            {
                return false;
            }

            // Service Number
            this._serviceNumber = dataFromServer[0];

            // Command
            this._cmd = dataFromServer[1];

            // TargetID
            var targetID = BitConverter.ToInt32(dataFromServer, 2);
            // The id is stored big-endian: bytes 00 00 00 05 at offset 2 give 5.
            this._targetID = IPAddress.NetworkToHostOrder(targetID);

            // MyID
            targetID = BitConverter.ToInt32(dataFromServer, 6);
            this._myID = IPAddress.NetworkToHostOrder(targetID);

            // Payload
            var payLoadLength = dataFromServer.Length - MINIMUM_MESSAGE_LENGTH_V1;

            // A frame of exactly 10 bytes gives an empty payload array, not null.
            this._dataPayLoad = new byte[payLoadLength];
            Buffer.BlockCopy(dataFromServer, MINIMUM_MESSAGE_LENGTH_V1, this._dataPayLoad, 0, payLoadLength);
            return true;
        }

        public bool LoadFromBytesV2(byte[] dataFromServer)
        {
            if (dataFromServer == null || dataFromServer.Length < MINIMUM_MESSAGE_LENGTH_V2)
            {
                return false;
            }

            // Service Number
            var serviceNumber = BitConverter.ToInt32(dataFromServer, 0);
            this._serviceNumber = IPAddress.NetworkToHostOrder( serviceNumber);

            // Command
            this._cmd = dataFromServer[4];

            // TargetID
            var targetID = BitConverter.ToInt32(dataFromServer, 5);
            this._targetID = IPAddress.NetworkToHostOrder(targetID);

            // MyID
            targetID = BitConverter.ToInt32(dataFromServer, 9);
            this._myID = IPAddress.NetworkToHostOrder(targetID);

            // Payload
            var payLoadLength = dataFromServer.Length - MINIMUM_MESSAGE_LENGTH_V2;

            this._dataPayLoad = new byte[payLoadLength];
            Buffer.BlockCopy(dataFromServer, MINIMUM_MESSAGE_LENGTH_V2, this._dataPayLoad, 0, payLoadLength);
            return true;
        }

        public byte[] GenerateDataForServerV1()
        {
            var byteList = new List<byte>();

            // Only the low byte of ServiceNumber is written, so 300 (0x12C) goes out as 44 (0x2C).
            byteList.Add((byte)this._serviceNumber);

            byteList.Add(this._cmd);

            byte[] bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this._targetID));
            byteList.AddRange(bytes);

            byte[] value = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this._myID));
            byteList.AddRange(value);

            // A null payload writes only the header, so a frame is never shorter than 10 bytes.
            if (this._dataPayLoad != null)
            {
                byteList.AddRange(this._dataPayLoad);
            }

            return byteList.ToArray();
        }

        public byte[] GenerateDataForServerV2()
        {
            var byteList = new List<byte>();

            // Written big-endian, matching the four bytes LoadFromBytesV2 reads at offset 0.
            byte[] serviceNumber = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this._serviceNumber));
            byteList.AddRange(serviceNumber);

            byteList.Add(this._cmd);

            byte[] bytes = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this._targetID));
            byteList.AddRange(bytes);

            byte[] value = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(this._myID));
            byteList.AddRange(value);

            // With a null payload the result is just the 13-byte header.
            if (this._dataPayLoad != null)
            {
                byteList.AddRange(this._dataPayLoad);
            }

            return byteList.ToArray();
        }
        public int ServiceNumber
        {
            get
            {
                return this._serviceNumber;
            }
            set
            {
                this._serviceNumber = value;
            }
        }
        public byte Command
        {
            get
            {
                return this._cmd;
            }
            set
            {
                this._cmd = value;
            }
        }
        public int TargetID
        {
            get
            {
                return this._targetID;
            }
            set
            {
                this._targetID = value;
            }
        }
        public int MyID
        {
            get
            {
                return this._myID;
            }
            set
            {
                this._myID = value;
            }
        }

        public byte[] DataPayLoad
        {
            get
            {
                return this._dataPayLoad;
            }
            set
            {
                this._dataPayLoad = value;
            }
        }
    }
}
