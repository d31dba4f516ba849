/*
 * Validate turns a licence key string into limits and feature flags. It decodes the key and splits
 * it at the first zero byte. It checks the signature over the bytes before that split, then sets
 * each named property from its text by reflection. A missing, malformed, unsigned or expired key
 * yields a fresh instance whose counts stay 0 and flags false. Such an instance differs only in
 * Status, and also in Expiry when the key has expired.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Melledor.StreamingServer.Licences
{
    /// <summary>
    /// The server licence: per-type encoder counts, user counts and feature flags. A licence key is
    /// Base64 of UTF8("Name=Value,Name=Value...") 0x00 RSA-SHA1 signature, verified with
    /// Properties.Resources.PublicKey. Without a valid key every limit is 0 and every feature off.
    /// </summary>
    internal class ServerLicence
    {
        /// <summary>
        /// Defaults to Missing, so the blank-key path returns a licence with this status without
        /// setting anything.
        /// </summary>
        public LicenceStatus Status { get; private set; } = LicenceStatus.Missing;
        public string Key { get; private set; }
        /// <summary>
        /// A signed key with no Expiry field keeps MinValue and is therefore reported as Expired.
        /// </summary>
        public DateTime Expiry { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// These counts and the flags below are set only by Validate's reflection loop. A field
        /// name in the key must match a property name exactly, because GetProperty is
        /// case-sensitive by default.
        /// </summary>
        public int MaxUnrestrictedEncoders { get; private set; }
        public int MaxVB3XEncoders { get; private set; }
        public int MaxVB2XEncoders { get; private set; }
        public int MaxVB1XEncoders { get; private set; }
        public int MaxVB1XBodycamEncoders { get; private set; }
        public int MaxVB1XPoolEncoders { get; private set; }
        public int MaxVB1XPoolConcurrency { get; private set; }

        public int MaxUsers { get; private set; }
        public int AdminLicenceCount { get; private set; }
        public int MaxVB10Users { get; private set; }
        public int MaxWebUsers { get; private set; }
        public int MaxWebAdvancedUsers { get; private set; }
        public int MaxDesktopSuperUserConnections { get; private set; }
        public int MaxVB10SuperUserConnections { get; private set; }
        public int MaxWebSuperUserConnections { get; private set; }
        public int MaxWebAdvancedSuperUserConnections { get; private set; }

        /// <summary>
        /// Flags are parsed by Convert.ChangeType, so the key must carry text such as True or
        /// False.
        /// </summary>
        public bool AllowSSL { get; private set; }
        public bool AllowPGPEncryption { get; private set; }
        public bool ServerRecording { get; private set; }

        /// <summary>
        /// Checks the key's signature and expiry; returns the licence it carries, or an unlicensed
        /// one (every limit 0) with the reason in Status.
        /// </summary>
        public static ServerLicence Validate(string key)
        {
            // Null, empty or whitespace-only keys are Missing, not Invalid.
            if (string.IsNullOrWhiteSpace(key))
            {
                return new ServerLicence();
            }
            try
            {
                // Bad Base64 throws FormatException, which the catch turns into an Invalid
                // licence.
                byte[] keyBytes = Convert.FromBase64String(key.Trim());
                // For decoded bytes "A=1", 0x00, then signature, endOfString is 3: message gets 3
                // bytes and the signature gets the rest. Index 0 (empty message) or -1 (no zero
                // byte) skips to Invalid.
                int endOfString = Array.IndexOf(keyBytes, (byte)0);
                if (endOfString > 0)
                {
                    byte[] message = new byte[endOfString];
                    Buffer.BlockCopy(keyBytes, 0, message, 0, endOfString);
                    byte[] signature = new byte[keyBytes.Length - endOfString - 1];
                    Buffer.BlockCopy(keyBytes, endOfString + 1, signature, 0, signature.Length);

                    RSACryptoServiceProvider verifier = new RSACryptoServiceProvider(2048);
                    verifier.FromXmlString(Properties.Resources.PublicKey);
                    // The signature is checked over the message bytes only, so any change to the
                    // Name=Value text fails here.
                    if (verifier.VerifyData(message, new SHA1CryptoServiceProvider(), signature))
                    {
                        ServerLicence licence = new ServerLicence { Key = key.Trim(), Status = LicenceStatus.Valid };
                        foreach (string field in Encoding.UTF8.GetString(message).Split(','))
                        {
                            // Splitting at the first '=' only lets a value itself contain '='.
                            string[] nameValue = field.Split(new[] { '=' }, 2);
                            PropertyInfo property = typeof(ServerLicence).GetProperty(nameValue[0].Trim());
                            // Fields without '=', unknown names, and the Status and Key properties
                            // are skipped, so a key cannot set its own status.
                            if (nameValue.Length == 2 && property != null && property.Name != "Status" && property.Name != "Key")
                            {
                                // A value that does not convert, such as "x" for an int count,
                                // throws and makes the whole licence Invalid.
                                property.SetValue(licence, Convert.ChangeType(nameValue[1].Trim(), property.PropertyType, CultureInfo.InvariantCulture));
                            }
                        }
                        // An expired licence keeps only its Expiry; all its counts and flags are
                        // dropped.
                        return licence.Expiry > DateTime.Now ? licence : new ServerLicence { Status = LicenceStatus.Expired, Expiry = licence.Expiry };
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced; the caller sees Invalid below.
                Program.Trace(System.Diagnostics.TraceLevel.Error, "Server licence: {0}", ex.Message);
            }
            // Reached when the separator is missing, the signature fails or any step threw.
            return new ServerLicence { Status = LicenceStatus.Invalid };
        }
    }
}
