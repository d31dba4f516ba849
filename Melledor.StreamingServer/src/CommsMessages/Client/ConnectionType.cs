/*
 * Byte connection kinds numbered implicitly from 0: None is 0 and the default, and WebQuery is 13.
 */
namespace Melledor.StreamingServer.CommsMessages.Client
{
    public enum ConnectionType : byte
	{ 
		None, Player, Manager, PTZPassthrough, AndroidView , RTSPProxy, SocketPassthrough, MonitorClient, RTSP, Onvifcontrol, WebControl, WebAdvancedControl, WebVideo, WebQuery
	}                                  
}
