using System.Runtime.Serialization;
using System.ServiceModel;
using System.Net.Sockets;


namespace Melledor.StreamingServer.Sentinel
{
	#region Enums
	[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	[DataContract(Name = "CommsTypeEnum", Namespace = "http://www.monitorsoft.com/2010/schemas")]
	internal enum CommsTypeEnum
	{		
		[EnumMember]
		PSTN = 0,

		[EnumMember]
		PAKNET=1,		
	
		[EnumMember]
		GSM=2,			
	
		[EnumMember]
		ISDN=3,				
	
		[EnumMember]
		GPRS=4,				

		[EnumMember]
		ADSL=5,				

		[EnumMember]
		OTHER_WIRED=6,	

		[EnumMember]
		OTHER_RADIO=7
	}
	#endregion
}
