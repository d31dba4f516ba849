/*
 * Enumerations for VB20 messages: the sub-type code, file kinds, card, alarm, recording and output
 * statuses, triggered event categories with display text, and playback and freeze modes. All are
 * byte-backed except PlaybackMode, TriggeredEventTypes and AdvancedPlaybackMode, which are int.
 * The Off/On/Disabled status enums share one layout but are distinct types, so moving a value
 * between them needs a cast.
 */
using System.Text;
using System.ComponentModel;


namespace Melledor.StreamingServer.CommsMessages.VB20
{
	#region Enums
	/// <summary>
	/// Members take implicit values from 0 in declaration order, for example AlarmInputStatus is 0,
	/// GPS 11 and DataFileCount 19, so adding a member anywhere but the end renumbers every later
	/// one.
	/// </summary>
	public enum VB20Type : byte
	{
		AlarmInputStatus,
		AlarmOutputStatus,
		SetAlarmOutput,
		SetAudioRecording,
		AudioRecordingStatus,
		SetJpgRecording,
		JpgRecordingStatus,
		EjectCard,
		CardStatus,
		DataFileListing,
		DataFile,
		GPS, // V1.1
		SetConfigAsDefault,
		RemoteReset,
		RestoreDefaultConfig,
		GetConfigFile,
		SetConfigFile,
		SetDateTime,
		GetDateTime,
		DataFileCount,
		// Added for Playback
		AudioOutFileListing,
		StartAudioOutPlayback,
		AudioOutputStatus,
		StopAudioOutPlayback,
		DataFileDelete,
		DataFileFullListing,
		SetPlayback,

		// Added for v1.2
		SetVideoRecording,
		VideoRecordingStatus,
		AlarmEventStatus,
		AlarmEvent,
		AlarmEventLog,

		// Added for v1.3
		SetVMDPlayback,

		// Added for v1.5
		NetworkStatus,

		FreezeBuffer,
		RawImage,

		// Added For Releases after v1.5
		SoftwareVersion,
		IPAddress,

		// Added for V2.0 - only labeled as FileData
		ChannelStatus,
		PlaybackFile,
		TriggeredEvent,
		GetHistoricEvents,
		HistoricEvents,
		AddBookmark,
		DeleteTriggedEvents,
		AdvancedPlayback,
		CancelDownload,

		// added for mobile vb20
		MobileApplicationConfigMsg,
	}
	#endregion

	/// <summary>
	/// AudioOut jumps to 99 instead of following GPS at 5, so 6 to 98 have no names.
	/// </summary>
	public enum DataFileType : byte
    {
        Jpg = 0,
        Audio = 1,
        Log = 2,
        Video = 3,
        Event = 4,
        GPS = 5,
        AudioOut = 99
    }
    /// <summary>
    /// None is 0xff (255), set apart from the 0 to 6 run of file types.
    /// </summary>
    public enum ConfigFileType : byte
	{
		Server = 0,
		Operator = 1,
		Profiles = 2,
		Interface = 3,
		Record = 4,
		Motion = 5,
		IP_Camera = 6,
		None = 0xff
	}
    
    public enum CardStatus : byte
    {
        Unmounted,
        Mounted,
        Disabled = 0xff
    }

    /// <summary>
    /// Declared as On, Off, Pause but valued 1, 0, 2, so Off is the default.
    /// </summary>
    public enum PlaybackMode : int
	{
		On = 1, Off = 0, Pause = 2
	}   
    
    public enum AlarmInputStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum AlarmOutputStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum ChannelRecordingStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum AudioRecordingStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum JpgRecordingStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum VideoRecordingStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum AudioOutputStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

    public enum AlarmEventStatus : byte
    {
        Off = 0,
        On,
        Disabled = 0xff
    }

	/// <summary>
	/// Explicit values run from -4 to 17 with none at 0, so default(TriggeredEventTypes) and an
	/// unset field hold an unnamed value. ToString gives the member name, so the Description text
	/// has to be read through reflection or TypeDescriptor.
	/// </summary>
	public enum TriggeredEventTypes
	{
		[Description("Encoder Connect / Disconnect")]
		EncoderConnectDisconnect = -4,
		[Description("Encoder connect")]
		EncoderConnect = -3,
		[Description("Encoder disconnect")]
		EncoderDisconnect = -2,
		[Description("Unknown")]
		Unknown = -1,
		[Description("IO")]
		IO = 1,
		[Description("Bookmark")]
		Bookmark = 2,
		[Description("VMD")]
		VMD = 3,
		[Description("GPS")]
		GPS = 4,
		[Description("ONVIF")]
		ONVIF = 5,
		[Description("Tamper")]
		Tamper = 6,
		[Description("Hardware")]
		Hardware = 7,
		[Description("Vibration")]
		Vibration = 8,
		[Description("Seismic")]
		Seismic = 9,
		[Description("Pressure")]
		Pressure = 10,
		[Description("Audio")]
		Audio = 11,
		[Description("Device")]
		Device = 12,
		[Description("Configuration Change")]
		ConfigurationChange = 13,
		[Description("System Monitoring")]
		SystemMonitoring = 14,
		[Description("Security")]
		Security = 15,
		[Description("Disk Error")]
		DiskError = 16,
		[Description("Recording")]
		Recording = 17

	}

	public enum FreezeAction : byte
	{
		Start = 0,
		Continue,
		Stop
	}

	/// <summary>
	/// JumpForward and JumpBackward follow Pause implicitly, making them 3 and 4, and here Off, not
	/// On, is 0.
	/// </summary>
	public enum AdvancedPlaybackMode
	{
		On = 0x01,
		Off = 0x00,
		Pause = 0x02,
		JumpForward,
		JumpBackward
	}
}
