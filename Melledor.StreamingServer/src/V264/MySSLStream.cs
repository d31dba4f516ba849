/*
 * Wraps SslStream so that each stream carries one caller-supplied object, readable later through
 * Tag. Each constructor passes its arguments unchanged to the SslStream constructor with the same
 * shape, then stores the tag.
 */
using System.IO;
using System.Net.Security;

namespace Melledor.StreamingServer.V264
{
    public class MySSLStream : SslStream
    {
        /// <summary>
        /// The tag is stored after the base constructor has run; no check is made, so a null tag is
        /// kept as null.
        /// </summary>
        public MySSLStream(System.IO.Stream innerStream, object tag) : base(innerStream)
        {
            this.Tag = tag;
        }

        /// <summary>
        /// When leaveInnerStreamOpen is true, disposing this stream leaves innerStream open for the
        /// caller to close.
        /// </summary>
        public MySSLStream(System.IO.Stream innerStream, bool leaveInnerStreamOpen, object tag) : base(innerStream, leaveInnerStreamOpen)
        {
            this.Tag = tag;
        }

        public MySSLStream(System.IO.Stream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, object tag) : base(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback)
        {
            this.Tag = tag;
        }

        public MySSLStream(System.IO.Stream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback, object tag) : base(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback)
        {
            this.Tag = tag;
        }

        public MySSLStream(System.IO.Stream innerStream, bool leaveInnerStreamOpen, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback, EncryptionPolicy encryptionPolicy, object tag) : base(innerStream, leaveInnerStreamOpen, userCertificateValidationCallback, userCertificateSelectionCallback, encryptionPolicy)
        {
            this.Tag = tag;
        }
    
        /// <summary>
        /// The private setter means only these constructors assign Tag, so it stays fixed for the
        /// stream's whole life.
        /// </summary>
        public object Tag { get; private set; }        
    }
}
