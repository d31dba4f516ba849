/*
 * Edits the server's settings file through a ServerSettings object: FormMain_Load reads the file,
 * LoadSettings copies its values into controls spread over several pages, and buttonOK_Click
 * copies them back through SaveSettings and saves. The pages are group boxes stacked on one
 * placeholder, and the list view selection decides which one is visible. Change handlers check
 * ports, protocols and hosts, and record messages in _errors and the ErrorProvider; OK will not
 * save while a message is set and shows the page that holds it instead. Certificates can be
 * created, imported or picked from the LocalMachine My store, with a separate Unix path for Mono.
 * The chosen thumbprint feeds back into port checking, and the _updating flag stops certificate
 * code from reopening the chooser. The form can also stop and delete the installed Windows
 * service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Windows.Forms;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Comms.Common.VB20;
using Melledor.StreamingServer.CommsMessages.VB20;

namespace StreamingServerConfig
{
    /// <summary>
    /// Shows the Streaming Server settings of StreamingServerService.exe.config one page at a time and saves them on OK.
    /// </summary>
    public partial class FormMain : Form
    {
        #region Data Member Declarations

        /// <summary>
        /// Name used to detect the installed service at load, to open a ServiceController for it,
        /// and as the argument to "sc.exe delete".
        /// </summary>
        private const string ServiceName = "StreamingServerService";

        /// <summary>
        /// The server's settings file, beside the tool.
        /// </summary>
        internal string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "StreamingServerService.exe.config");

        /// <summary>
        /// Null until the settings file is read in FormMain_Load; ValidatePorts and
        /// checkBoxSecureSockets_CheckedChanged return early while it is null, so control events
        /// raised before loading do not touch it.
        /// </summary>
        private ServerSettings _settings;
        /// <summary>
        /// The stream event rules shown in the grid; the add, edit and delete buttons change this
        /// list, and SaveSettings encodes it back into the settings string.
        /// </summary>
        private BindingList<StreamEvent> _streamEvents;
        /// <summary>
        /// The position of a page in this array must match the index of its item in listView1,
        /// because the selected item index picks the visible page and buttonOK_Click turns a page
        /// index back into an item to select.
        /// </summary>
        private GroupBox[] _pages;
        /// <summary>
        /// True while code, not the user, changes checkBoxSecureSockets, so its CheckedChanged
        /// handler does not open the certificate chooser.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Latest message per validated control; an empty string means the control is currently
        /// valid. Entries are overwritten rather than removed, so OK looks for the first non-empty
        /// value instead of testing the count.
        /// </summary>
        private readonly Dictionary<Control, string> _errors = new Dictionary<Control, string>();

        #endregion Data Member Declarations

        #region Constructors

        public FormMain()
        {
            InitializeComponent();
            // This order is the index mapping shared with listView1's items; adding a page means
            // adding its group box here at the same position as its list item.
            _pages = new GroupBox[] { groupBoxGeneral, groupBoxEmail, groupBoxCertificate, groupBoxPorts, groupBoxEncoder, groupBoxPlayer, groupBoxMode,
                groupBoxAlertServer, groupBoxIcomply, groupBoxGPS2TCP, groupBoxPanoptech, groupBoxSentinel, groupBoxTelnet, groupBoxTitan, groupBoxVProxy,
                groupBoxStreamEventSwitching };
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created components such as the tool tip and error
            // provider, and is null when the designer adds none.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructors

        #region Load and Save

        /// <summary>
        /// Arranges the pages, sets machine-dependent buttons, then reads the settings; if reading
        /// fails the form closes before any page is filled.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // the pages are laid out side by side in the designer: each one takes the place holder's place
            foreach (GroupBox page in _pages)
            {
                // Every page takes the placeholder's bounds, so the pages overlap exactly and the
                // list selection decides which one is seen.
                page.Bounds = panelPlaceHolder.Bounds;
                page.Visible = false;
            }
            // Width is the placeholder's right edge plus the list view's left margin, giving equal
            // margins; with listView1.Left 12 and panelPlaceHolder.Right 600 the client width
            // becomes 612.
            ClientSize = new Size(panelPlaceHolder.Right + listView1.Left, ClientSize.Height);
            // The combo box holds the enum names as strings, which is what LoadSettings searches
            // with IndexOf and what SaveSettings stores back.
            comboBoxMode.Items.AddRange(Enum.GetNames(typeof(ServerMode)));
            btnImportCertToLinux.Visible = Environment.OSVersion.Platform == PlatformID.Unix;
            try
            {
                // The button is shown and enabled only when a service with this exact name exists;
                // if enumerating services throws, both keep their designer values.
                btnUninstallService.Visible = btnUninstallService.Enabled = ServiceController.GetServices().Any(s => s.ServiceName == ServiceName);
            }
            catch (Exception)
            {
                // no service manager on this machine (Mono): nothing to uninstall
            }

            try
            {
                // Reading the file here, after the controls are set up, means the null guards in
                // the change handlers stop applying from this point on.
                _settings = new ServerSettings(SettingsPath);
            }
            catch (Exception ex)
            {
                ShowError("Unable to read the server settings from " + SettingsPath, ex);
                // Close is followed by return so LoadSettings never runs against a null _settings.
                Close();
                return;
            }
            LoadSettings();
            // Selecting the first item raises listView1_SelectedIndexChanged, which makes the
            // first page visible; until then every page is hidden.
            listView1.Items[0].Selected = true;
        }

        /// <summary>
        /// Copies every setting into its control, then sets the certificate last, because
        /// SetCertificate ends in ValidatePorts, which needs the port check boxes and numbers
        /// already filled in.
        /// </summary>
        private void LoadSettings()
        {
            // Blocks the certificate check box handler while loading, though port and host
            // handlers still run as values are assigned.
            _updating = true;

            textBoxMainWindowTitle.Text = _settings.MainFormTitle;
            checkBoxSortStreams.Checked = _settings.SortStreams;
            checkBoxUseUTCTime.Checked = _settings.UseServerUTCTime;
            checkBoxNoDelay.Checked = _settings.NoDelay;
            textBoxDefaultChannelName.Text = _settings.DefaultChannelName;
            // SetValue clamps to the control's range, because assigning a NumericUpDown a value
            // outside Minimum..Maximum throws.
            SetValue(numericActivityLogDays, _settings.ActivityLogDays);
            SetValue(numericUpDownDailyTrace, _settings.DailyTraceSwitch);
            chkLoginRequired.Checked = _settings.IsLogonRequired;
            chkReplicationEnabled.Checked = _settings.ReplicationActive;

            textBoxEmailServer.Text = _settings.EmailHost;
            SetValue(numericEmailPort, _settings.EmailPort);
            checkBoxEmailSSL.Checked = _settings.EmailSSL;
            textBoxEmailUser.Text = _settings.EmailUser;
            textBoxEmailPass.Text = _settings.EmailPass;
            textBoxEmailFrom.Text = _settings.EmailFrom;
            textBoxEmailTo.Text = _settings.ErrorEmail;
            // stored in milliseconds, shown in seconds
            SetValue(numericEmailDisconnectThreshold, _settings.EmailDisconnectThreshold / 1000);
            // The settings value is passed straight in; any stored count above the control's
            // Maximum is shown, and later saved, as that Maximum.
            SetValue(numericMaxDailyNotifications, _settings.MaxDailyEmailsPerStream);

            checkBoxTLS11.Checked = _settings.AllowTLS11;
            checkBoxTLS12.Checked = _settings.AllowTLS12;

            // The two check boxes encode SocketType: Standard checks only the plain port, SSL
            // checks only the secure port, and Both (or another value than those two) checks both;
            // GetSocketType reverses this on save.
            checkBoxPlayerPort.Checked = _settings.PlayerConnections != SocketType.SSL;
            checkBoxPlayerSecurePort.Checked = _settings.PlayerConnections != SocketType.Standard;
            SetValue(numericPlayerPort, _settings.PlayerPort);
            SetValue(numericPlayerSecurePort, _settings.PlayerSecurePort);
            checkBoxEncoderPort.Checked = _settings.EncoderConnections != SocketType.SSL;
            checkBoxEncoderSecurePort.Checked = _settings.EncoderConnections != SocketType.Standard;
            SetValue(numericEncoderPort, _settings.EncoderPort);
            SetValue(numericEncoderSecurePort, _settings.EncoderSecurePort);
            // Setting Checked here raises checkBoxEncoderUdp_CheckedChanged when the value
            // differs, which relabels both encoder ports.
            checkBoxEncoderUdp.Checked = _settings.EncoderUdpEnable;
            SetValue(numericReplicationUDPBroadcast, _settings.ServerBroadcastPort);
            SetValue(numericWCFBindingPort, _settings.WCFBindingAddressPort);

            SetValue(numericEncoderTimeoutSeconds, _settings.EncoderTimeoutSeconds);
            SetValue(numericReportFrequencySeconds, _settings.ReportFrequencySeconds);
            SetValue(numericReportFrequencyStreamingSeconds, _settings.ReportFrequencyStreamingSeconds);
            checkBoxMonitorEncoderBitrate.Checked = _settings.MonitorEncoderBitrate;
            checkBoxLogEncoderTraffic.Checked = _settings.LogEncoderTraffic;
            SetValue(numericMaxMessageSize, _settings.MaxMessageSizeMB);

            checkBoxPlayerLogs.Checked = _settings.PlayerLogs;
            checkBoxShowPlayerLicences.Checked = _settings.ShowClientLicences;

            // IndexOf returns -1 when the stored mode is not an enum name, and Math.Max turns that
            // into 0, the first name; the assignment also raises
            // comboBoxMode_SelectedIndexChanged, which enables or disables the mode port.
            comboBoxMode.SelectedIndex = Math.Max(0, comboBoxMode.Items.IndexOf(_settings.ServerMode));
            SetValue(numericModePort, _settings.ServerModeUdpPort);

            // Changing these enable check boxes raises their handlers, which enable or disable the
            // rest of the page through EnableGroup.
            checkBoxAlertServer.Checked = _settings.AlertServerEnable;
            textBoxAlertServerHost.Text = _settings.AlertServerHost;
            SetValue(numericAlertServerPort, _settings.AlertServerPort);
            SetValue(numericAlertServerTimeout, _settings.AlertServerTimeout);

            checkBoxIcomplyEnable.Checked = _settings.IcomplyEnable;
            textBoxIcomplyName.Text = _settings.IcomplyServerId;
            textBoxIcomplyHost.Text = _settings.IcomplyHost;
            SetValue(numericIcomplyPort, _settings.IcomplyPort);

            checkBoxGPS2TCPEnabled.Checked = _settings.GPS2TCPEnable;

            checkBoxGPSEnable.Checked = _settings.GPSForwardEnable;
            textBoxGPSName.Text = _settings.GPSForwardServerId;
            textBoxGPSHost.Text = _settings.GPSForwardHost;
            SetValue(numericGPSPort, _settings.GPSForwardPort);

            checkBoxSentinelEnabled.Checked = _settings.SentinelEnable;
            textBoxSentinelId.Text = _settings.SentinelServerId;
            textBoxSentinelHost1.Text = _settings.SentinelHost1;
            SetValue(numericSentinelPort1, _settings.SentinelPort1);
            textBoxSentinelHost2.Text = _settings.SentinelHost2;
            SetValue(numericSentinelPort2, _settings.SentinelPort2);
            SetValue(numericSentinelGPSInterval, _settings.SentinelGPSInterval);

            checkBoxTelnetEnabled.Checked = _settings.TelnetEnabled;
            SetValue(numericTelnetPort, _settings.TelnetPort);
            checkBoxTelnetRequireAuth.Checked = _settings.TelnetAuth;

            checkBoxTitanEnabled.Checked = _settings.TitanEnable;
            SetValue(numericTitanPort, _settings.TitanPort);

            checkBoxVProxyMulticast.Checked = _settings.VProxyMulticastEnabled;
            textBoxVProxyMulticastAddress.Text = _settings.VProxyMulticastAddress;
            SetValue(numericVProxyMulticastport, _settings.VProxyMulticastPort);

            // The stored rules are an encoded string; GetStreamEventList turns it into the list
            // the grid binds to, and SaveSettings encodes the list back.
            _streamEvents = _settings.GetStreamEventList(_settings.StreamEvents);
            // With column generation off, the grid shows only the columns defined in the designer.
            dataGridViewStreamEventSwitching.AutoGenerateColumns = false;
            dataGridViewStreamEventSwitching.DataSource = _streamEvents;

            // Cleared before SetCertificate because that method sets and clears _updating itself
            // around the check box change.
            _updating = false;
            SetCertificate(_settings.CertificateThumbprint);
        }

        /// <summary>
        /// Copies every control back into _settings in the same groups as LoadSettings, then saves;
        /// exceptions from setters or Save reach buttonOK_Click, which reports them and keeps the
        /// form open.
        /// </summary>
        private void SaveSettings()
        {
            _settings.MainFormTitle = textBoxMainWindowTitle.Text;
            _settings.SortStreams = checkBoxSortStreams.Checked;
            _settings.UseServerUTCTime = checkBoxUseUTCTime.Checked;
            _settings.NoDelay = checkBoxNoDelay.Checked;
            _settings.DefaultChannelName = textBoxDefaultChannelName.Text;
            // NumericUpDown values are decimals and are whole numbers here, so the int casts do
            // not round away anything.
            _settings.ActivityLogDays = (int)numericActivityLogDays.Value;
            _settings.DailyTraceSwitch = (int)numericUpDownDailyTrace.Value;
            _settings.IsLogonRequired = chkLoginRequired.Checked;
            _settings.ReplicationActive = chkReplicationEnabled.Checked;

            _settings.EmailHost = textBoxEmailServer.Text;
            _settings.EmailPort = (int)numericEmailPort.Value;
            _settings.EmailSSL = checkBoxEmailSSL.Checked;
            _settings.EmailUser = textBoxEmailUser.Text;
            _settings.EmailPass = textBoxEmailPass.Text;
            _settings.EmailFrom = textBoxEmailFrom.Text;
            _settings.ErrorEmail = textBoxEmailTo.Text;
            // Seconds shown are stored as milliseconds: 30 becomes 30000. LoadSettings divides
            // with integer division, so a stored 2500 appears as 2 and is written back as 2000.
            _settings.EmailDisconnectThreshold = (int)numericEmailDisconnectThreshold.Value * 1000;
            _settings.MaxDailyEmailsPerStream = (uint)numericMaxDailyNotifications.Value;

            _settings.AllowTLS11 = checkBoxTLS11.Checked;
            _settings.AllowTLS12 = checkBoxTLS12.Checked;

            // The pair of check boxes becomes one SocketType; see GetSocketType for how the four
            // combinations map.
            _settings.PlayerConnections = GetSocketType(checkBoxPlayerPort, checkBoxPlayerSecurePort);
            _settings.PlayerPort = (int)numericPlayerPort.Value;
            _settings.PlayerSecurePort = (int)numericPlayerSecurePort.Value;
            _settings.EncoderConnections = GetSocketType(checkBoxEncoderPort, checkBoxEncoderSecurePort);
            _settings.EncoderPort = (int)numericEncoderPort.Value;
            _settings.EncoderSecurePort = (int)numericEncoderSecurePort.Value;
            _settings.EncoderUdpEnable = checkBoxEncoderUdp.Checked;
            _settings.ServerBroadcastPort = (int)numericReplicationUDPBroadcast.Value;
            _settings.WCFBindingAddressPort = (int)numericWCFBindingPort.Value;

            _settings.EncoderTimeoutSeconds = (int)numericEncoderTimeoutSeconds.Value;
            _settings.ReportFrequencySeconds = (int)numericReportFrequencySeconds.Value;
            _settings.ReportFrequencyStreamingSeconds = (int)numericReportFrequencyStreamingSeconds.Value;
            _settings.MonitorEncoderBitrate = checkBoxMonitorEncoderBitrate.Checked;
            _settings.LogEncoderTraffic = checkBoxLogEncoderTraffic.Checked;
            _settings.MaxMessageSizeMB = (int)numericMaxMessageSize.Value;

            _settings.PlayerLogs = checkBoxPlayerLogs.Checked;
            _settings.ShowClientLicences = checkBoxShowPlayerLicences.Checked;

            // SelectedItem is one of the enum names added at load, and LoadSettings selects index
            // 0 or higher, so a name is stored.
            _settings.ServerMode = (string)comboBoxMode.SelectedItem;
            _settings.ServerModeUdpPort = (int)numericModePort.Value;

            _settings.AlertServerEnable = checkBoxAlertServer.Checked;
            _settings.AlertServerHost = textBoxAlertServerHost.Text;
            _settings.AlertServerPort = (int)numericAlertServerPort.Value;
            _settings.AlertServerTimeout = (int)numericAlertServerTimeout.Value;

            _settings.IcomplyEnable = checkBoxIcomplyEnable.Checked;
            _settings.IcomplyServerId = textBoxIcomplyName.Text;
            _settings.IcomplyHost = textBoxIcomplyHost.Text;
            _settings.IcomplyPort = (int)numericIcomplyPort.Value;

            _settings.GPS2TCPEnable = checkBoxGPS2TCPEnabled.Checked;

            _settings.GPSForwardEnable = checkBoxGPSEnable.Checked;
            _settings.GPSForwardServerId = textBoxGPSName.Text;
            _settings.GPSForwardHost = textBoxGPSHost.Text;
            _settings.GPSForwardPort = (int)numericGPSPort.Value;

            _settings.SentinelEnable = checkBoxSentinelEnabled.Checked;
            _settings.SentinelServerId = textBoxSentinelId.Text;
            _settings.SentinelHost1 = textBoxSentinelHost1.Text;
            _settings.SentinelPort1 = (int)numericSentinelPort1.Value;
            _settings.SentinelHost2 = textBoxSentinelHost2.Text;
            _settings.SentinelPort2 = (int)numericSentinelPort2.Value;
            _settings.SentinelGPSInterval = (int)numericSentinelGPSInterval.Value;

            _settings.TelnetEnabled = checkBoxTelnetEnabled.Checked;
            _settings.TelnetPort = (int)numericTelnetPort.Value;
            _settings.TelnetAuth = checkBoxTelnetRequireAuth.Checked;

            _settings.TitanEnable = checkBoxTitanEnabled.Checked;
            _settings.TitanPort = (int)numericTitanPort.Value;

            _settings.VProxyMulticastEnabled = checkBoxVProxyMulticast.Checked;
            _settings.VProxyMulticastAddress = textBoxVProxyMulticastAddress.Text;
            _settings.VProxyMulticastPort = (int)numericVProxyMulticastport.Value;

            // When both the list and the stored string are empty, the stored string is left as it
            // is rather than replaced by the encoding of an empty list.
            if (_streamEvents.Count > 0 || _settings.StreamEvents.Length > 0)
            {
                _settings.StreamEvents = _settings.GetBase64StringFromStreamEventList(_streamEvents);
            }
            // Called after every property is assigned, so a failure in an earlier setter stops
            // before Save runs.
            _settings.Save();
        }

        /// <summary>
        /// Clamps into the control's range before assigning: with Minimum 1 and Maximum 65535,
        /// 70000 becomes 65535 and 0 becomes 1.
        /// </summary>
        private static void SetValue(NumericUpDown control, decimal value)
        {
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        /// <summary>
        /// Plain and secure checked gives Both, secure alone gives SSL, plain alone gives Standard;
        /// neither checked also gives Standard, but ValidateConnections flags that case so OK does
        /// not save it.
        /// </summary>
        private static SocketType GetSocketType(CheckBox standard, CheckBox secure)
        {
            if (standard.Checked && secure.Checked)
            {
                return SocketType.Both;
            }
            return secure.Checked ? SocketType.SSL : SocketType.Standard;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // a page with an error is shown instead of saving
            Control invalid = _errors.FirstOrDefault(error => error.Value.Length > 0).Key;
            if (invalid != null)
            {
                // Contains looks through nested controls, so the index of the page holding the
                // invalid control is found and its list item selected, which shows that page.
                listView1.Items[Array.FindIndex(_pages, page => page.Contains(invalid))].Selected = true;
                return;
            }
            try
            {
                // Exceptions from SaveSettings, including from the settings setters, are shown and
                // the form stays open with the user's edits.
                SaveSettings();
            }
            catch (Exception ex)
            {
                ShowError("Unable to save the server settings to " + SettingsPath, ex);
                return;
            }
            // The dialog result is set before Close so a caller using ShowDialog sees OK only
            // after a successful save.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every validator goes through here so the dictionary that OK checks and the icon the user
        /// sees stay in step; an empty message clears the ErrorProvider icon.
        /// </summary>
        private void SetError(Control control, string error)
        {
            _errors[control] = error;
            errorProvider.SetError(control, error);
        }

        private void ShowError(string text, Exception ex)
        {
            // The exception message follows the caller's text, and the form's title is the
            // caption.
            MessageBox.Show(this, text + ": " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion Load and Save

        #region Pages

        /// <summary>
        /// Shows the page whose index matches the selected item and sets the heading from the item
        /// text and its group header, so each item is expected to belong to a group.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selection raises this event once with nothing selected before the new
            // item is selected; that call is ignored.
            if (listView1.SelectedIndices.Count == 0)
            {
                return;
            }
            int index = listView1.SelectedIndices[0];
            for (int i = 0; i < _pages.Length; i++)
            {
                _pages[i].Visible = i == index;
            }
            labelTitle.Text = listView1.Items[index].Text + " " + listView1.Items[index].Group.Header;
        }

        #endregion Pages

        #region Ports

        /// <summary>
        /// Each of the eight port check box and number handlers reruns the full check, because a
        /// clash involves two controls and both need their messages updated.
        /// </summary>
        private void checkBoxPlayerPort_CheckedChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void checkBoxPlayerSecurePort_CheckedChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void checkBoxEncoderPort_CheckedChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void checkBoxEncoderSecurePort_CheckedChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void numericPlayerPort_ValueChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void numericPlayerSecurePort_ValueChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void numericEncoderPort_ValueChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        private void numericEncoderSecurePort_ValueChanged(object sender, EventArgs e)
        {
            ValidatePorts();
        }

        /// <summary>
        /// The encoder ports also take UDP video when it is enabled.
        /// </summary>
        private void checkBoxEncoderUdp_CheckedChanged(object sender, EventArgs e)
        {
            // The same text goes on both encoder port labels, marking them as carrying UDP as well
            // as TCP while the box is checked.
            labelEncoderPort.Text = labelEncoderSecurePort.Text = checkBoxEncoderUdp.Checked ? "(TCP/UDP)" : "(TCP)";
        }

        /// <summary>
        /// Enables the chosen ports; each of players and encoders needs one port, a secure port needs a certificate,
        /// and no two chosen TCP ports may be the same.
        /// </summary>
        private void ValidatePorts()
        {
            // Port events fire while the designer sets initial values, before any settings exist.
            if (_settings == null)
            {
                return;
            }
            // The two arrays are parallel: index 0 is the player port, 1 the player secure port, 2
            // the encoder port, 3 the encoder secure port.
            CheckBox[] checkBoxes = { checkBoxPlayerPort, checkBoxPlayerSecurePort, checkBoxEncoderPort, checkBoxEncoderSecurePort };
            NumericUpDown[] ports = { numericPlayerPort, numericPlayerSecurePort, numericEncoderPort, numericEncoderSecurePort };
            for (int i = 0; i < ports.Length; i++)
            {
                // A port number can be edited only while its check box is checked.
                ports[i].Enabled = checkBoxes[i].Checked;
                string error = string.Empty;
                for (int j = 0; j < ports.Length; j++)
                {
                    // Only two checked ports can clash; with player and encoder both on 8080, the
                    // player number gets "The port is also the " followed by the encoder check box
                    // text, and the encoder number gets the player one. If several clash, the last
                    // one in the loop sets the message.
                    if (j != i && checkBoxes[i].Checked && checkBoxes[j].Checked && ports[i].Value == ports[j].Value)
                    {
                        error = "The port is also the " + checkBoxes[j].Text;
                    }
                }
                // Called for every port, including unchecked ones, so a message from an earlier
                // clash is cleared once the clash goes away.
                SetError(ports[i], error);
            }
            // Connection checks follow the port checks so their messages land on the check boxes
            // rather than on the numbers.
            ValidateConnections(checkBoxPlayerPort, checkBoxPlayerSecurePort, "player");
            ValidateConnections(checkBoxEncoderPort, checkBoxEncoderSecurePort, "encoder");
        }

        /// <summary>
        /// Puts a message on the plain check box when neither port of this kind is enabled, and on
        /// the secure check box when it is enabled without a certificate thumbprint.
        /// </summary>
        private void ValidateConnections(CheckBox standard, CheckBox secure, string name)
        {
            SetError(standard, standard.Checked || secure.Checked ? string.Empty : "Enable at least one " + name + " port");
            // Relies on CertificateThumbprint being a string, not null; SetCertificate is passed
            // string.Empty rather than null for "no certificate".
            SetError(secure, secure.Checked && _settings.CertificateThumbprint.Length == 0
                ? "Choose an SSL certificate for secure " + name + " connections" : string.Empty);
        }

        #endregion Ports

        #region SSL Certificate

        /// <summary>
        /// Checking the box opens the chooser; cancelling it yields null, which becomes an empty
        /// thumbprint, and SetCertificate then unchecks the box again under _updating so this
        /// handler does not rerun.
        /// </summary>
        private void checkBoxSecureSockets_CheckedChanged(object sender, EventArgs e)
        {
            if (_updating || _settings == null)
            {
                return;
            }
            // Unchecking the box clears the thumbprint, which in turn flags any enabled secure
            // port in ValidateConnections.
            SetCertificate(checkBoxSecureSockets.Checked ? ChooseCertificate() ?? string.Empty : string.Empty);
        }

        private void checkBoxTLS11_CheckedChanged(object sender, EventArgs e)
        {
            ValidateProtocols();
        }

        private void checkBoxTLS12_CheckedChanged(object sender, EventArgs e)
        {
            ValidateProtocols();
        }

        /// <summary>
        /// The message is attached to the TLS 1.1 box whichever box was cleared, so OK selects the
        /// certificate page containing it.
        /// </summary>
        private void ValidateProtocols()
        {
            SetError(checkBoxTLS11, checkBoxTLS11.Checked || checkBoxTLS12.Checked ? string.Empty : "Allow at least one protocol");
        }

        private void buttonCreateSelfSignedCert_Click(object sender, EventArgs e)
        {
            try
            {
                // The created PKCS#12 bytes have an empty password, so the same empty string is
                // passed to import them.
                ImportCertificate(CreateSelfSignedCertificate(), string.Empty);
            }
            catch (Exception ex)
            {
                ShowError("Unable to create the certificate", ex);
            }
        }

        private void btnImportCertToLinux_Click(object sender, EventArgs e)
        {
            // Both dialogs are disposed by the using blocks whichever way the method leaves.
            using (OpenFileDialog openFileDialog = new OpenFileDialog { Filter = "Certificate (*.pfx)|*.pfx" })
            using (DialogForm dialog = new DialogForm("Certificate Password"))
            {
                TextBox password = dialog.AddField("Password", new TextBox { Name = "textBoxPassword", UseSystemPasswordChar = true });
                // The file is chosen first; cancelling either dialog returns without importing.
                if (openFileDialog.ShowDialog(this) != DialogResult.OK || dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    ImportCertificate(File.ReadAllBytes(openFileDialog.FileName), password.Text);
                }
                catch (Exception ex)
                {
                    ShowError("Unable to import the certificate", ex);
                }
            }
        }

        /// <summary>
        /// Adds a PKCS#12 certificate with its private key to the LocalMachine My store the server loads it from, and uses it.
        /// </summary>
        private void ImportCertificate(byte[] pfx, string password)
        {
            // MachineKeySet puts the private key in the machine key store and PersistKeySet keeps
            // it there after this object is gone, which the server needs in order to use the key
            // later.
            X509Certificate2 certificate = new X509Certificate2(pfx, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono's store keeps only the certificate, and loads its key from this container
                using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(MonoKeyContainer(certificate)))
                {
                    // ExportParameters(true) includes the private parameters, which
                    // ImportParameters copies into the container.
                    key.ImportParameters(((RSA)certificate.PrivateKey).ExportParameters(true));
                    // Without persisting, disposing the provider at the end of the using block
                    // would delete the key container.
                    key.PersistKeyInCsp = true;
                }
            }
            // Opened for writing to add the certificate; exceptions here reach the callers, which
            // show them.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
            // The password is recorded before SetCertificate, which stores the thumbprint and
            // rechecks the secure ports.
            _settings.CertificatePassword = password;
            SetCertificate(certificate.Thumbprint);
        }

        /// <summary>
        /// The machine key container Mono's store loads a certificate's private key from: the hex of Mono.Security's X509Certificate.Hash.
        /// </summary>
        internal static CspParameters MonoKeyContainer(X509Certificate2 certificate)
        {
            // Loaded by reflection with throwOnError true, so the call throws when Mono.Security
            // cannot be loaded; the certificate's raw DER bytes are passed to its constructor.
            object monoCertificate = Activator.CreateInstance(Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true), certificate.RawData);
            // BitConverter.ToString writes bytes as dash-separated hex and Replace removes the
            // dashes, so bytes 1F A0 become "1FA0"; UseMachineKeyStore matches the MachineKeySet
            // flag used at import.
            return new CspParameters { KeyContainerName = BitConverter.ToString((byte[])monoCertificate.GetType().GetProperty("Hash").GetValue(monoCertificate)).Replace("-", ""), Flags = CspProviderFlags.UseMachineKeyStore };
        }

        private static byte[] CreateSelfSignedCertificate()
        {
            // The certificate is issued to this machine's name, for example "CN=HOST1" on a
            // machine named HOST1.
            string subject = "CN=" + Environment.MachineName;
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                // Off Unix the overload builds the certificate in process; below, openssl is run
                // in a new temporary folder instead.
                return CreateSelfSignedCertificate(subject);
            }
            // Mono has no CertificateRequest: openssl makes the certificate, in the PKCS#12 form Mono reads
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                byte[] pfx;
                RSAParameters key;
                do
                {
                    // Makes a 2048-bit RSA key with no passphrase (-nodes) and a certificate valid
                    // for 3650 days; openssl wants the subject as "/CN=HOST1", hence the leading
                    // slash.
                    RunProcess("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj \"/" + subject + "\" -keyout key.pem -out cert.pem", folder);
                    // Packs key and certificate into cert.pfx with an empty export password,
                    // matching the empty password used to load it below and to import it later.
                    RunProcess("openssl", "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", folder);
                    pfx = File.ReadAllBytes(Path.Combine(folder, "cert.pfx"));
                    // Exportable is needed so ExportParameters(true) can read the private values
                    // to test them.
                    key = ((RSA)new X509Certificate2(pfx, string.Empty, X509KeyStorageFlags.Exportable).PrivateKey).ExportParameters(true);
                }
                // Mono passes a stored key to BoringSSL with each value zero-padded to full length, which BoringSSL refuses:
                // a key with a value starting with a zero byte would leave the stored certificate without its private key
                while (new[] { key.D, key.P, key.Q, key.DP, key.DQ, key.InverseQ }.Any(value => value[0] == 0));
                // Each private value has about a 1 in 256 chance of a leading zero byte, so with
                // six values roughly one run in 43 needs a second key.
                return pfx;
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Kept apart so that Mono, which lacks CertificateRequest, never compiles it.
        /// </summary>
        private static byte[] CreateSelfSignedCertificate(string subject)
        {
            // Builds a 2048-bit RSA key and a SHA-256, PKCS#1 signed certificate valid for ten
            // years from now, then exports it with its private key as PKCS#12 under an empty
            // password; the key and certificate objects are disposed once the bytes exist.
            using (RSA rsa = RSA.Create(2048))
            using (X509Certificate2 certificate = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddYears(10)))
            {
                return certificate.Export(X509ContentType.Pfx, string.Empty);
            }
        }

        private string ChooseCertificate()
        {
            // Returns the chosen thumbprint, or null when the dialog is cancelled or nothing is
            // selected.
            using (DialogForm dialog = new DialogForm("Choose SSL Certificate"))
            {
                ListBox certificates = dialog.AddField("Certificate", new ListBox { Name = "listBoxCertificates", Width = 520 });
                // Certificates without a private key are left out, since a server certificate
                // needs one.
                foreach (X509Certificate2 certificate in GetCertificates().Cast<X509Certificate2>().Where(c => c.HasPrivateKey))
                {
                    // Two spaces separate thumbprint and subject; a thumbprint is hex with no
                    // spaces, so the split below recovers it.
                    certificates.Items.Add(certificate.Thumbprint + "  " + certificate.Subject);
                }
                if (dialog.ShowDialog(this) != DialogResult.OK || certificates.SelectedItem == null)
                {
                    return null;
                }
                return ((string)certificates.SelectedItem).Split(' ')[0];
            }
        }

        /// <summary>
        /// Stores the thumbprint first so the ValidatePorts call at the end sees it, then updates
        /// the check box and the detail labels from the matching store certificate.
        /// </summary>
        private void SetCertificate(string thumbprint)
        {
            _settings.CertificateThumbprint = thumbprint;
            _updating = true;
            // _updating keeps checkBoxSecureSockets_CheckedChanged from treating this programmatic
            // change as a user click and opening the chooser.
            checkBoxSecureSockets.Checked = thumbprint.Length > 0;
            _updating = false;

            // The length test stops an empty thumbprint from matching; the comparison is an exact
            // ordinal string match.
            X509Certificate2 certificate = GetCertificates().Cast<X509Certificate2>().FirstOrDefault(c => thumbprint.Length > 0 && c.Thumbprint == thumbprint);
            // When the thumbprint is set but no store certificate matches, the thumbprint still
            // shows while the other labels are blank.
            labelCertificateValue.Text = thumbprint;
            // The false and true arguments ask for the subject name and the issuer name
            // respectively.
            labelIssuedToValue.Text = certificate == null ? string.Empty : certificate.GetNameInfo(X509NameType.SimpleName, false);
            labelIssuerValue.Text = certificate == null ? string.Empty : certificate.GetNameInfo(X509NameType.SimpleName, true);
            labelDateValue.Text = certificate == null ? string.Empty : certificate.NotBefore.ToShortDateString() + " - " + certificate.NotAfter.ToShortDateString();
            // A thumbprint change can add or clear the "choose a certificate" message on the
            // secure port check boxes.
            ValidatePorts();
        }

        /// <summary>
        /// Returns a copy of the LocalMachine My certificates, so callers can use it after the
        /// store is closed.
        /// </summary>
        private static X509Certificate2Collection GetCertificates()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // a copy: Mono empties store.Certificates on Close
            X509Certificate2Collection certificates = new X509Certificate2Collection(store.Certificates);
            store.Close();
            return certificates;
        }

        #endregion SSL Certificate

        #region Player Applications and Mode

        private void buttonEditClientAppNames_Click(object sender, EventArgs e)
        {
            using (DialogForm dialog = new DialogForm("Player Applications"))
            {
                // The text box starts with the current list, one application name per line.
                TextBox names = dialog.AddField("One name a line", new TextBox
                    {
                        Name = "textBoxNames", Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Height = 120, Lines = _settings.ClientApplicationList
                    });
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Names are trimmed and blank lines dropped, so "  App1 ", "" and "App2"
                    // become App1 and App2. The list is written to _settings at once, not when OK
                    // is pressed, and reaches the file only if SaveSettings later runs.
                    _settings.ClientApplicationList = names.Lines.Select(name => name.Trim()).Where(name => name.Length > 0).ToArray();
                }
            }
        }

        private void comboBoxMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The UDP port and its label are enabled for every mode except None, compared by name
            // because the combo box holds strings.
            numericModePort.Enabled = labelModePort.Enabled = (string)comboBoxMode.SelectedItem != ServerMode.None.ToString();
        }

        #endregion Player Applications and Mode

        #region Integration

        private void checkBoxAlertServer_CheckedChanged(object sender, EventArgs e)
        {
            // Reruns the host check, because a blank host is an error only while the alert server
            // is enabled.
            EnableGroup(checkBoxAlertServer);
            textBoxAlertServerHost_TextChanged(sender, e);
        }

        private void textBoxAlertServerHost_TextChanged(object sender, EventArgs e)
        {
            // Whitespace counts as empty: "   " with the alert server enabled sets the message,
            // and disabling the server clears it.
            SetError(textBoxAlertServerHost, checkBoxAlertServer.Checked && textBoxAlertServerHost.Text.Trim().Length == 0
                ? "Enter the Alert Server host" : string.Empty);
        }

        private void checkBoxGPSEnable_CheckedChanged(object sender, EventArgs e)
        {
            // The remaining handlers switch their page's controls with the check box; only the
            // alert server host is also validated.
            EnableGroup(checkBoxGPSEnable);
        }

        private void checkBoxEnableSentinel_CheckedChanged(object sender, EventArgs e)
        {
            EnableGroup(checkBoxSentinelEnabled);
        }

        private void checkBoxIcomplyEnable_CheckedChanged(object sender, EventArgs e)
        {
            EnableGroup(checkBoxIcomplyEnable);
        }

        private void checkBoxTitanEnabled_CheckedChanged(object sender, EventArgs e)
        {
            EnableGroup(checkBoxTitanEnabled);
        }

        private void checkBoxVProxyMulticast_CheckedChanged(object sender, EventArgs e)
        {
            EnableGroup(checkBoxVProxyMulticast);
        }

        private void checkBoxTelnetEnabled_CheckedChanged(object sender, EventArgs e)
        {
            EnableGroup(checkBoxTelnetEnabled);
        }

        /// <summary>
        /// Enables the other controls of the check box's page while it is checked.
        /// </summary>
        private static void EnableGroup(CheckBox checkBox)
        {
            // Works on the check box's siblings in its parent, so the check box must sit directly
            // on its page; disabling a container control also disables the controls inside it.
            foreach (Control control in checkBox.Parent.Controls)
            {
                if (control != checkBox)
                {
                    control.Enabled = checkBox.Checked;
                }
            }
        }

        #endregion Integration

        #region Stream Event Switching

        private void btnStreamEventSwitchingAdd_Click(object sender, EventArgs e)
        {
            // A new rule starts with the IO event type and is added only if the dialog is
            // confirmed, so cancelling leaves the list unchanged.
            StreamEvent streamEvent = new StreamEvent { EventType = TriggeredEventTypes.IO };
            if (EditStreamEvent(streamEvent))
            {
                _streamEvents.Add(streamEvent);
            }
        }

        private void btnStreamEventSwitchingEdit_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, and the null-conditional makes
            // streamEvent null so nothing happens.
            StreamEvent streamEvent = dataGridViewStreamEventSwitching.CurrentRow?.DataBoundItem as StreamEvent;
            if (streamEvent != null && EditStreamEvent(streamEvent))
            {
                // The rule was changed in place, so ResetItem tells the bound grid to redraw its
                // row.
                _streamEvents.ResetItem(_streamEvents.IndexOf(streamEvent));
            }
        }

        private void btnStreamEventSwitchingDelete_Click(object sender, EventArgs e)
        {
            StreamEvent streamEvent = dataGridViewStreamEventSwitching.CurrentRow?.DataBoundItem as StreamEvent;
            // The rule is removed only after the user confirms; removing it from the bound list
            // removes the grid row.
            if (streamEvent != null && MessageBox.Show(this, "Delete the selected rule?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                _streamEvents.Remove(streamEvent);
            }
        }

        /// <summary>
        /// Fills a dialog from the rule, and copies the edited values back only when the dialog
        /// returns OK, so cancelling leaves the rule untouched; returns whether it was changed.
        /// </summary>
        private bool EditStreamEvent(StreamEvent streamEvent)
        {
            using (DialogForm dialog = new DialogForm("Stream Event"))
            {
                TextBox user = dialog.AddField("User", new TextBox { Name = "textBoxUser", Text = streamEvent.User });
                ComboBox eventType = dialog.AddField("Event Type", new ComboBox { Name = "comboBoxEventType", DropDownStyle = ComboBoxStyle.DropDownList });
                // The enum values are added as boxed enum values, so SelectedItem can be set from
                // the rule and cast back to TriggeredEventTypes on save.
                eventType.Items.AddRange(Enum.GetValues(typeof(TriggeredEventTypes)).Cast<object>().ToArray());
                eventType.SelectedItem = streamEvent.EventType;
                TextBox source = dialog.AddField("Source Filter", new TextBox { Name = "textBoxSourceFilter", Text = streamEvent.SourceFilter });
                TextBox information = dialog.AddField("Information Filter", new TextBox { Name = "textBoxInformationFilter", Text = streamEvent.InformationFilter });
                TextBox data = dialog.AddField("Data Filter", new TextBox { Name = "textBoxDataFilter", Text = streamEvent.DataFilter });
                CheckBox cameraEnabled = dialog.AddField("Switch Camera", new CheckBox { Name = "checkBoxCamera", Checked = streamEvent.CameraSwitchEnabled });
                // The initializer sets Maximum before Value, so stored numbers from 0 to 255 are
                // accepted; a stored number outside that range throws here.
                NumericUpDown camera = dialog.AddField("Camera", new NumericUpDown { Name = "numericCamera", Maximum = 255, Value = streamEvent.CameraToSwitchTo });
                CheckBox profileEnabled = dialog.AddField("Switch Profile", new CheckBox { Name = "checkBoxProfile", Checked = streamEvent.ProfileSwitchEnabled });
                NumericUpDown profile = dialog.AddField("Profile", new NumericUpDown { Name = "numericProfile", Maximum = 255, Value = streamEvent.ProfileToSwitchTo });
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return false;
                }
                streamEvent.User = user.Text;
                streamEvent.EventType = (TriggeredEventTypes)eventType.SelectedItem;
                streamEvent.SourceFilter = source.Text;
                streamEvent.InformationFilter = information.Text;
                streamEvent.DataFilter = data.Text;
                streamEvent.CameraSwitchEnabled = cameraEnabled.Checked;
                // NumericUpDown values are decimals bounded to 0..255, so the int casts keep the
                // exact number.
                streamEvent.CameraToSwitchTo = (int)camera.Value;
                streamEvent.ProfileSwitchEnabled = profileEnabled.Checked;
                streamEvent.ProfileToSwitchTo = (int)profile.Value;
                return true;
            }
        }

        #endregion Stream Event Switching

        #region Service

        private void btnUninstallService_Click(object sender, EventArgs e)
        {
            // Nothing happens unless the user answers Yes.
            if (MessageBox.Show(this, "Stop and uninstall the " + ServiceName + " service?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                using (ServiceController service = new ServiceController(ServiceName))
                {
                    // A running service is stopped first and given 30 seconds to stop; if it does
                    // not, WaitForStatus throws, the catch shows the error and the delete is
                    // skipped.
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
                // The service is removed by running "sc.exe delete StreamingServerService"; a
                // non-zero exit code throws from RunProcess and is shown.
                RunProcess("sc.exe", "delete " + ServiceName, null);
                // Disabled after a successful delete so the same service is not deleted twice.
                btnUninstallService.Enabled = false;
            }
            catch (Exception ex)
            {
                ShowError("Unable to uninstall the service", ex);
            }
        }

        /// <summary>
        /// Runs a program without a window and throws an InvalidOperationException holding the
        /// command line and the program's output when its exit code is not zero.
        /// </summary>
        private static void RunProcess(string fileName, string arguments, string folder)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
                {
                    WorkingDirectory = folder ?? string.Empty, UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true, RedirectStandardOutput = true
                };
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so the text is collected before
                // the exit code is checked.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(fileName + " " + arguments + ": " + output);
                }
            }
        }

        #endregion Service

        #region Controls

        /// <summary>
        /// Created by the designer and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.NumericUpDown numericPlayerPort;
        private System.Windows.Forms.NumericUpDown numericPlayerSecurePort;
        private System.Windows.Forms.CheckBox checkBoxPlayerPort;
        private System.Windows.Forms.CheckBox checkBoxPlayerSecurePort;
        private System.Windows.Forms.CheckBox checkBoxEncoderSecurePort;
        private System.Windows.Forms.CheckBox checkBoxEncoderPort;
        private System.Windows.Forms.NumericUpDown numericEncoderSecurePort;
        private System.Windows.Forms.NumericUpDown numericEncoderPort;
        /// <summary>
        /// Shows the messages that SetError records in _errors beside each control.
        /// </summary>
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.CheckBox checkBoxPlayerLogs;
        private System.Windows.Forms.NumericUpDown numericEncoderTimeoutSeconds;
        private System.Windows.Forms.Label labelEncoderTimeout;
        private System.Windows.Forms.NumericUpDown numericReportFrequencySeconds;
        private System.Windows.Forms.Label labelReportFrequencySeconds;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox checkBoxSortStreams;
        private System.Windows.Forms.Label labelMainWindowTitle;
        private System.Windows.Forms.TextBox textBoxMainWindowTitle;
        private System.Windows.Forms.GroupBox groupBoxGeneral;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDownDailyTrace;
        private System.Windows.Forms.CheckBox chkReplicationEnabled;
        private System.Windows.Forms.CheckBox chkLoginRequired;
        private System.Windows.Forms.Label labelActivityLogDays;
        private System.Windows.Forms.NumericUpDown numericActivityLogDays;
        private System.Windows.Forms.Label labelDefaultChannelName;
        private System.Windows.Forms.TextBox textBoxDefaultChannelName;
        private System.Windows.Forms.CheckBox checkBoxNoDelay;
        private System.Windows.Forms.CheckBox checkBoxUseUTCTime;
        private System.Windows.Forms.GroupBox groupBoxPlayer;
        private System.Windows.Forms.CheckBox checkBoxShowPlayerLicences;
        private System.Windows.Forms.Button buttonEditClientAppNames;
        private System.Windows.Forms.Label labelClientAppList;
        private System.Windows.Forms.GroupBox groupBoxEncoder;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numericReportFrequencyStreamingSeconds;
        private System.Windows.Forms.Label labelReportFrequencyStreamingSeconds;
        private System.Windows.Forms.NumericUpDown numericMaxMessageSize;
        private System.Windows.Forms.Label labelMaxMessageSize;
        private System.Windows.Forms.CheckBox checkBoxLogEncoderTraffic;
        private System.Windows.Forms.CheckBox checkBoxMonitorEncoderBitrate;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericEmailDisconnectThreshold;
        private System.Windows.Forms.Label labelDisconnectThreshhold;
        private System.Windows.Forms.GroupBox groupBoxEmail;
        private System.Windows.Forms.NumericUpDown numericMaxDailyNotifications;
        private System.Windows.Forms.Label labelMaxDailyNotifications;
        private System.Windows.Forms.CheckBox checkBoxEmailSSL;
        private System.Windows.Forms.Label labelEmailSSL;
        private System.Windows.Forms.Label labelEmailPort;
        private System.Windows.Forms.Label labelEmailFrom;
        private System.Windows.Forms.TextBox textBoxEmailFrom;
        private System.Windows.Forms.Label labelEmailPass;
        private System.Windows.Forms.TextBox textBoxEmailPass;
        private System.Windows.Forms.Label labelEmailUser;
        private System.Windows.Forms.TextBox textBoxEmailUser;
        private System.Windows.Forms.NumericUpDown numericEmailPort;
        private System.Windows.Forms.Label labelEmailServer;
        private System.Windows.Forms.TextBox textBoxEmailServer;
        private System.Windows.Forms.Label labelEmailTo;
        private System.Windows.Forms.TextBox textBoxEmailTo;
        /// <summary>
        /// Checked exactly when a certificate thumbprint is set; SetCertificate keeps it in step
        /// with the settings.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBoxSecureSockets;
        private System.Windows.Forms.Label labelCertificate;
        private System.Windows.Forms.Label labelIssuedTo;
        private System.Windows.Forms.Label labelIssuer;
        private System.Windows.Forms.Label labelIssuedToValue;
        private System.Windows.Forms.Label labelIssuerValue;
        private System.Windows.Forms.Label labelDateValue;
        private System.Windows.Forms.Label labelDate;
        private System.Windows.Forms.Label labelCertificateValue;
        /// <summary>
        /// Its item order must match the _pages array, and each item must belong to a group whose
        /// header forms the page title.
        /// </summary>
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.GroupBox groupBoxCertificate;
        private System.Windows.Forms.Button btnImportCertToLinux;
        private System.Windows.Forms.Label labelProtocols;
        private System.Windows.Forms.CheckBox checkBoxTLS11;
        private System.Windows.Forms.CheckBox checkBoxTLS12;
        private System.Windows.Forms.Button buttonCreateSelfSignedCert;
        private System.Windows.Forms.GroupBox groupBoxPorts;
        private System.Windows.Forms.CheckBox checkBoxEncoderUdp;
        private System.Windows.Forms.Label txtServerBroadCastPort;
        private System.Windows.Forms.Label txtWCFConnectionPort;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericWCFBindingPort;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericReplicationUDPBroadcast;
        private System.Windows.Forms.Label labelPlayerSecurePort;
        private System.Windows.Forms.Label labelPlayerPort;
        private System.Windows.Forms.Label labelEncoderSecurePort;
        private System.Windows.Forms.Label labelEncoderPort;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.NumericUpDown numericAlertServerPort;
        private System.Windows.Forms.TextBox textBoxAlertServerHost;
        private System.Windows.Forms.NumericUpDown numericAlertServerTimeout;
        private System.Windows.Forms.NumericUpDown numericGPSPort;
        private System.Windows.Forms.TextBox textBoxGPSHost;
        private System.Windows.Forms.TextBox textBoxGPSName;
        private System.Windows.Forms.NumericUpDown numericModePort;
        private System.Windows.Forms.TextBox textBoxSentinelId;
        private System.Windows.Forms.NumericUpDown numericSentinelPort1;
        private System.Windows.Forms.TextBox textBoxSentinelHost1;
        private System.Windows.Forms.NumericUpDown numericSentinelPort2;
        private System.Windows.Forms.TextBox textBoxSentinelHost2;
        private System.Windows.Forms.NumericUpDown numericSentinelGPSInterval;
        private System.Windows.Forms.NumericUpDown numericTitanPort;
        private System.Windows.Forms.TextBox textBoxIcomplyName;
        private System.Windows.Forms.NumericUpDown numericIcomplyPort;
        private System.Windows.Forms.TextBox textBoxIcomplyHost;
        private System.Windows.Forms.NumericUpDown numericVProxyMulticastport;
        private System.Windows.Forms.TextBox textBoxVProxyMulticastAddress;
        private System.Windows.Forms.NumericUpDown numericTelnetPort;
        private System.Windows.Forms.GroupBox groupBoxAlertServer;
        private System.Windows.Forms.Label labelAlertServerSeconds;
        private System.Windows.Forms.Label labelAlertServerTimeout;
        private System.Windows.Forms.CheckBox checkBoxAlertServer;
        private System.Windows.Forms.Label labelAlertServerPort;
        private System.Windows.Forms.Label labelAlertServerHost;
        private System.Windows.Forms.GroupBox groupBoxPanoptech;
        private System.Windows.Forms.Label labelGPSName;
        private System.Windows.Forms.CheckBox checkBoxGPSEnable;
        private System.Windows.Forms.Label labelGPSPort;
        private System.Windows.Forms.Label labelGPSHost;
        private System.Windows.Forms.GroupBox groupBoxMode;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxMode;
        private System.Windows.Forms.Label labelModePort;
        private System.Windows.Forms.Label labelMode;
        private System.Windows.Forms.GroupBox groupBoxSentinel;
        private System.Windows.Forms.Label labelSentinelGPSIntervalSeconds;
        private System.Windows.Forms.Label labelSentinelGPSInterval;
        private System.Windows.Forms.Label labelSentinelPort2;
        private System.Windows.Forms.Label labelSentinelHost2;
        private System.Windows.Forms.Label labelSentinelId;
        private System.Windows.Forms.CheckBox checkBoxSentinelEnabled;
        private System.Windows.Forms.Label labelSentinelPort1;
        private System.Windows.Forms.Label labelSentinelHost1;
        /// <summary>
        /// Used only for its bounds, which every page takes in FormMain_Load; its right edge also
        /// sets the form's width.
        /// </summary>
        private System.Windows.Forms.Panel panelPlaceHolder;
        private System.Windows.Forms.GroupBox groupBoxIcomply;
        private System.Windows.Forms.Label labelIcomplyName;
        private System.Windows.Forms.CheckBox checkBoxIcomplyEnable;
        private System.Windows.Forms.Label labelIcomplyPort;
        private System.Windows.Forms.Label labelIcomplyHost;
        private System.Windows.Forms.GroupBox groupBoxGPS2TCP;
        private System.Windows.Forms.CheckBox checkBoxGPS2TCPEnabled;
        private System.Windows.Forms.GroupBox groupBoxTitan;
        private System.Windows.Forms.CheckBox checkBoxTitanEnabled;
        private System.Windows.Forms.Label labelTitanPort;
        private System.Windows.Forms.Button btnUninstallService;
        private System.Windows.Forms.GroupBox groupBoxVProxy;
        private System.Windows.Forms.CheckBox checkBoxVProxyMulticast;
        private System.Windows.Forms.Label labelVProxyMulticastPort;
        private System.Windows.Forms.Label labelVProxyMulticastAddress;
        private System.Windows.Forms.GroupBox groupBoxTelnet;
        private System.Windows.Forms.CheckBox checkBoxTelnetRequireAuth;
        private System.Windows.Forms.CheckBox checkBoxTelnetEnabled;
        private System.Windows.Forms.Label labelTelnetPort;
        private System.Windows.Forms.GroupBox groupBoxStreamEventSwitching;
        private System.Windows.Forms.Button btnStreamEventSwitchingDelete;
        private System.Windows.Forms.Button btnStreamEventSwitchingEdit;
        private System.Windows.Forms.Button btnStreamEventSwitchingAdd;
        /// <summary>
        /// Bound to _streamEvents in LoadSettings; with column generation off, the designer columns
        /// below are the only columns it shows.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewStreamEventSwitching;
        private System.Windows.Forms.DataGridViewTextBoxColumn User;
        private System.Windows.Forms.DataGridViewTextBoxColumn EventType;
        private System.Windows.Forms.DataGridViewTextBoxColumn EventTypeDescription;
        private System.Windows.Forms.DataGridViewTextBoxColumn SourceFilter;
        private System.Windows.Forms.DataGridViewTextBoxColumn Filter;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataFilter;
        private System.Windows.Forms.DataGridViewCheckBoxColumn CameraToSwitchToEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn CameraToSwitchTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn CameraToSwitchToDescription;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ProfileSwitchEnabled;
        private System.Windows.Forms.DataGridViewTextBoxColumn Profile;
        private System.Windows.Forms.DataGridViewTextBoxColumn ProfileToSwitchToDescription;

        #endregion Controls
    }
}
