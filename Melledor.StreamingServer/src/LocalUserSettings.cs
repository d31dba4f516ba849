/*
 * Holds server settings in memory with defaults and persists them as XML in LocalSettings.ls
 * beside the running assembly. The constructor fixes the file path, Save writes the public
 * properties through XmlSerializer, and Load reads the file into a second instance and copies
 * every property back onto this one. An instance must exist before either call, since the path is
 * only set during construction.
 */
using System;

namespace Melledor.StreamingServer
{
  /*
   * Local cache of settings that the system needs access to.
   */
  [Serializable]
  public class LocalUserSettings
  {
    /// <summary>
    /// Used until Load replaces it; a fixed Windows-style absolute path.
    /// </summary>
    private const String DEFAULT_VIDEO_STORAGE_PATH = "c:\\StreamingServerVideoStorage";
    private String _videoStoragePath = DEFAULT_VIDEO_STORAGE_PATH;
    private Int32 _videoDurationInMinutes = 10;
    private Boolean _showRecordingButtons = true;
    /// <summary>
    /// 2048 MB, i.e. 2 GB.
    /// </summary>
    private Int32 _minimumFreeDiskSpaceMB = 2048;
    private Boolean _overwriteOldestRecordings = false;
    private Int32 _recordingRetentionPeriod = 0;
    private Boolean _sendEncoderConfiguration = false;
    private Boolean _sendClientConfiguration = false;
    private String _externalHostName = "";
    private Boolean _autoAddEncoder = false;
    /// <summary>
    /// Starts at 1, the same value the setter falls back to when given an out-of-range number.
    /// </summary>
    private Int32 _udpCheckForOutofSequenceBufferedPacketSleepMS = 1;
    public Int32 UdpCheckForOutofSequenceBufferedPacketSleepMS
    {
      get { return _udpCheckForOutofSequenceBufferedPacketSleepMS; }
      // Accepts only 0 through 10; anything else becomes 1, so 25 or -3 store 1 while 0 and 10 are
      // kept. The check also runs when XmlSerializer fills the copy and when Load assigns it, so
      // an out-of-range number in the file is corrected too.
      set
      {
        _udpCheckForOutofSequenceBufferedPacketSleepMS = value;
        if (_udpCheckForOutofSequenceBufferedPacketSleepMS < 0 || _udpCheckForOutofSequenceBufferedPacketSleepMS > 10)
        {
          _udpCheckForOutofSequenceBufferedPacketSleepMS = 1;
        }
      }
    }

    private String _lastServerVersionUpdate = "";
    /// <summary>
    /// Not a public property, so XmlSerializer never writes it; each instance, including the copy
    /// Load deserializes, sets it in its own constructor.
    /// </summary>
    private string _pathToSettings = "";

    public LocalUserSettings()
    {
      // If the location can't be resolved the path stays empty, and Save and Load then fail inside
      // their own try blocks and return false.
      try
      {
        // Uses the executing assembly's directory, so the file sits with the program rather than
        // in the current working directory.
        string path = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Directory.ToString();
        _pathToSettings = System.IO.Path.Combine(path, "LocalSettings.ls");
      }
      catch (Exception)
      {
        // ignore
      }
    }

    public String LastServerVersionUpdate
    {
      get { return _lastServerVersionUpdate; }
      set { _lastServerVersionUpdate = value; }
    }

    public String VideoStoragePath
    {
      get { return _videoStoragePath; }
      set { _videoStoragePath = value; }
    }

    public Int32 VideoDurationInMinutes
    {
      get { return _videoDurationInMinutes; }
      set { _videoDurationInMinutes = value; }
    }

    public Boolean ShowRecordingButtons
    {
      get { return _showRecordingButtons; }
      set { _showRecordingButtons = value; }
    }

    public Int32 MinimumFreeDiskSpaceMB
    {
      get { return _minimumFreeDiskSpaceMB; }
      set { _minimumFreeDiskSpaceMB = value; }
    }

    public Boolean OverwriteOldestRecordings
    {
      get { return _overwriteOldestRecordings; }
      set { _overwriteOldestRecordings = value; }
    }

    public Int32 RecordingRetentionPeriod
    {
      get { return _recordingRetentionPeriod; }
      set { _recordingRetentionPeriod = value; }
    }

    public Boolean SendEncoderConfiguration
    {
      get { return _sendEncoderConfiguration; }
      set { _sendEncoderConfiguration = value; }
    }

    public Boolean SendClientConfiguration
    {
      get { return _sendClientConfiguration; }
      set { _sendClientConfiguration = value; }
    }

    public String ExternalHostName
    {
      get { return _externalHostName; }
      set { _externalHostName = value; }
    }

    public Boolean AutoAddEncoder
    {
      get { return _autoAddEncoder; }
      set { _autoAddEncoder = value; }
    }

    /// <summary>
    /// Serializes the public read/write properties to a string first and only then writes the file,
    /// replacing earlier contents; any failure, such as an empty path or a denied write, returns
    /// false instead of throwing.
    /// </summary>
    public bool Save()
    {
      try
      {
        using (System.IO.StringWriter writer = new System.IO.StringWriter())
        {
          System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(this.GetType());
          ser.Serialize(writer, this);
          string rawXml = writer.ToString();
          System.IO.File.WriteAllText(_pathToSettings, rawXml);
        }
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Reads into a separate instance because XmlSerializer can't fill an existing object; elements
    /// missing from the file keep that copy's field defaults. A missing or malformed file returns
    /// false before any assignment, leaving current values unchanged.
    /// </summary>
    public bool Load()
    {
      try
      {
        string rawXml = System.IO.File.ReadAllText(_pathToSettings);
        System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(this.GetType());
        System.IO.TextReader reader = new System.IO.StringReader(rawXml);
        LocalUserSettings copy = (LocalUserSettings) ser.Deserialize(reader);

        // Each setting is copied through its property, so a new setting needs a line here as well
        // as a public property, or it is saved but never loaded back.
        VideoStoragePath = copy.VideoStoragePath;
        VideoDurationInMinutes = copy.VideoDurationInMinutes;
        ShowRecordingButtons = copy.ShowRecordingButtons;
        MinimumFreeDiskSpaceMB = copy.MinimumFreeDiskSpaceMB;
        OverwriteOldestRecordings = copy.OverwriteOldestRecordings;
        RecordingRetentionPeriod = copy.RecordingRetentionPeriod;
        SendEncoderConfiguration = copy.SendEncoderConfiguration;
        SendClientConfiguration = copy.SendClientConfiguration;
        ExternalHostName = copy.ExternalHostName;
        AutoAddEncoder = copy.AutoAddEncoder;
        UdpCheckForOutofSequenceBufferedPacketSleepMS = copy.UdpCheckForOutofSequenceBufferedPacketSleepMS;
        LastServerVersionUpdate = copy.LastServerVersionUpdate;

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
