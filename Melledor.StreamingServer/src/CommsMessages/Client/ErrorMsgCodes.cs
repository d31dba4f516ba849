/*
 * Client error codes from 0 to 4, with SourceDoesNotExist as 0, the default.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    public enum ErrorMsgCodes
    {
        SourceDoesNotExist = 0,
        SourceConnectRefused = 1,
        AuthFailed = 2,
        InvalidLicence = 3,
        NoFreeLicences = 4
    };
}
