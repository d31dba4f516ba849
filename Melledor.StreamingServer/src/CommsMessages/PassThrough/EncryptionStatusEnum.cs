/*
 * Byte encryption state: Off is 0 and the default, On is 1 and Unknown is 255.
 */
namespace Melledor.StreamingServer.CommsMessages.PassThrough
{
    public enum EncryptionStatusEnum : byte { Off = 0, On = 1, Unknown = 255 };    
}
