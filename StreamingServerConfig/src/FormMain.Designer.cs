namespace StreamingServerConfig
{
	public partial class FormMain
	{
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewGroup listViewGroup1 = new System.Windows.Forms.ListViewGroup("Options", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup2 = new System.Windows.Forms.ListViewGroup("Integration", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewGroup listViewGroup3 = new System.Windows.Forms.ListViewGroup("Service", System.Windows.Forms.HorizontalAlignment.Left);
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "General"}, -1, System.Drawing.Color.Empty, System.Drawing.SystemColors.Window, null);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Email");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem(new string[] {
            "SSL Certificate"}, -1, System.Drawing.Color.Empty, System.Drawing.SystemColors.Window, null);
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Ports");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem(new string[] {
            "Encoder"}, -1, System.Drawing.Color.Empty, System.Drawing.SystemColors.Window, null);
            System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Player");
            System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem("Mode");
            System.Windows.Forms.ListViewItem listViewItem8 = new System.Windows.Forms.ListViewItem("Alert Server");
            System.Windows.Forms.ListViewItem listViewItem9 = new System.Windows.Forms.ListViewItem("Encoder Status Server");
            System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem("GPS2TCP");
            System.Windows.Forms.ListViewItem listViewItem11 = new System.Windows.Forms.ListViewItem("Panoptech");
            System.Windows.Forms.ListViewItem listViewItem12 = new System.Windows.Forms.ListViewItem("Sentinel");
            System.Windows.Forms.ListViewItem listViewItem13 = new System.Windows.Forms.ListViewItem("Telnet");
            System.Windows.Forms.ListViewItem listViewItem14 = new System.Windows.Forms.ListViewItem("Titan Alarm Panel");
            System.Windows.Forms.ListViewItem listViewItem15 = new System.Windows.Forms.ListViewItem("Vproxy");
            System.Windows.Forms.ListViewItem listViewItem16 = new System.Windows.Forms.ListViewItem("Stream Event Switching");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.numericPlayerPort = new System.Windows.Forms.NumericUpDown();
            this.numericPlayerSecurePort = new System.Windows.Forms.NumericUpDown();
            this.checkBoxPlayerPort = new System.Windows.Forms.CheckBox();
            this.checkBoxPlayerSecurePort = new System.Windows.Forms.CheckBox();
            this.checkBoxEncoderSecurePort = new System.Windows.Forms.CheckBox();
            this.checkBoxEncoderPort = new System.Windows.Forms.CheckBox();
            this.numericEncoderSecurePort = new System.Windows.Forms.NumericUpDown();
            this.numericEncoderPort = new System.Windows.Forms.NumericUpDown();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.checkBoxPlayerLogs = new System.Windows.Forms.CheckBox();
            this.numericEncoderTimeoutSeconds = new System.Windows.Forms.NumericUpDown();
            this.labelEncoderTimeout = new System.Windows.Forms.Label();
            this.numericReportFrequencySeconds = new System.Windows.Forms.NumericUpDown();
            this.labelReportFrequencySeconds = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.checkBoxSortStreams = new System.Windows.Forms.CheckBox();
            this.labelMainWindowTitle = new System.Windows.Forms.Label();
            this.textBoxMainWindowTitle = new System.Windows.Forms.TextBox();
            this.groupBoxGeneral = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDownDailyTrace = new System.Windows.Forms.NumericUpDown();
            this.chkReplicationEnabled = new System.Windows.Forms.CheckBox();
            this.chkLoginRequired = new System.Windows.Forms.CheckBox();
            this.labelActivityLogDays = new System.Windows.Forms.Label();
            this.numericActivityLogDays = new System.Windows.Forms.NumericUpDown();
            this.labelDefaultChannelName = new System.Windows.Forms.Label();
            this.textBoxDefaultChannelName = new System.Windows.Forms.TextBox();
            this.checkBoxNoDelay = new System.Windows.Forms.CheckBox();
            this.checkBoxUseUTCTime = new System.Windows.Forms.CheckBox();
            this.groupBoxPlayer = new System.Windows.Forms.GroupBox();
            this.checkBoxShowPlayerLicences = new System.Windows.Forms.CheckBox();
            this.buttonEditClientAppNames = new System.Windows.Forms.Button();
            this.labelClientAppList = new System.Windows.Forms.Label();
            this.groupBoxEncoder = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.numericReportFrequencyStreamingSeconds = new System.Windows.Forms.NumericUpDown();
            this.labelReportFrequencyStreamingSeconds = new System.Windows.Forms.Label();
            this.numericMaxMessageSize = new System.Windows.Forms.NumericUpDown();
            this.labelMaxMessageSize = new System.Windows.Forms.Label();
            this.checkBoxLogEncoderTraffic = new System.Windows.Forms.CheckBox();
            this.checkBoxMonitorEncoderBitrate = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.numericEmailDisconnectThreshold = new System.Windows.Forms.NumericUpDown();
            this.labelDisconnectThreshhold = new System.Windows.Forms.Label();
            this.groupBoxEmail = new System.Windows.Forms.GroupBox();
            this.numericMaxDailyNotifications = new System.Windows.Forms.NumericUpDown();
            this.labelMaxDailyNotifications = new System.Windows.Forms.Label();
            this.checkBoxEmailSSL = new System.Windows.Forms.CheckBox();
            this.labelEmailSSL = new System.Windows.Forms.Label();
            this.labelEmailPort = new System.Windows.Forms.Label();
            this.labelEmailFrom = new System.Windows.Forms.Label();
            this.textBoxEmailFrom = new System.Windows.Forms.TextBox();
            this.labelEmailPass = new System.Windows.Forms.Label();
            this.textBoxEmailPass = new System.Windows.Forms.TextBox();
            this.labelEmailUser = new System.Windows.Forms.Label();
            this.textBoxEmailUser = new System.Windows.Forms.TextBox();
            this.numericEmailPort = new System.Windows.Forms.NumericUpDown();
            this.labelEmailServer = new System.Windows.Forms.Label();
            this.textBoxEmailServer = new System.Windows.Forms.TextBox();
            this.labelEmailTo = new System.Windows.Forms.Label();
            this.textBoxEmailTo = new System.Windows.Forms.TextBox();
            this.checkBoxSecureSockets = new System.Windows.Forms.CheckBox();
            this.labelCertificate = new System.Windows.Forms.Label();
            this.labelIssuedTo = new System.Windows.Forms.Label();
            this.labelIssuer = new System.Windows.Forms.Label();
            this.labelIssuedToValue = new System.Windows.Forms.Label();
            this.labelIssuerValue = new System.Windows.Forms.Label();
            this.labelDateValue = new System.Windows.Forms.Label();
            this.labelDate = new System.Windows.Forms.Label();
            this.labelCertificateValue = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.labelTitle = new System.Windows.Forms.Label();
            this.groupBoxCertificate = new System.Windows.Forms.GroupBox();
            this.btnImportCertToLinux = new System.Windows.Forms.Button();
            this.labelProtocols = new System.Windows.Forms.Label();
            this.checkBoxTLS11 = new System.Windows.Forms.CheckBox();
            this.checkBoxTLS12 = new System.Windows.Forms.CheckBox();
            this.buttonCreateSelfSignedCert = new System.Windows.Forms.Button();
            this.groupBoxPorts = new System.Windows.Forms.GroupBox();
            this.checkBoxEncoderUdp = new System.Windows.Forms.CheckBox();
            this.txtServerBroadCastPort = new System.Windows.Forms.Label();
            this.txtWCFConnectionPort = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.numericWCFBindingPort = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.numericReplicationUDPBroadcast = new System.Windows.Forms.NumericUpDown();
            this.labelPlayerSecurePort = new System.Windows.Forms.Label();
            this.labelPlayerPort = new System.Windows.Forms.Label();
            this.labelEncoderSecurePort = new System.Windows.Forms.Label();
            this.labelEncoderPort = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.numericAlertServerPort = new System.Windows.Forms.NumericUpDown();
            this.textBoxAlertServerHost = new System.Windows.Forms.TextBox();
            this.numericAlertServerTimeout = new System.Windows.Forms.NumericUpDown();
            this.numericGPSPort = new System.Windows.Forms.NumericUpDown();
            this.textBoxGPSHost = new System.Windows.Forms.TextBox();
            this.textBoxGPSName = new System.Windows.Forms.TextBox();
            this.numericModePort = new System.Windows.Forms.NumericUpDown();
            this.textBoxSentinelId = new System.Windows.Forms.TextBox();
            this.numericSentinelPort1 = new System.Windows.Forms.NumericUpDown();
            this.textBoxSentinelHost1 = new System.Windows.Forms.TextBox();
            this.numericSentinelPort2 = new System.Windows.Forms.NumericUpDown();
            this.textBoxSentinelHost2 = new System.Windows.Forms.TextBox();
            this.numericSentinelGPSInterval = new System.Windows.Forms.NumericUpDown();
            this.numericTitanPort = new System.Windows.Forms.NumericUpDown();
            this.textBoxIcomplyName = new System.Windows.Forms.TextBox();
            this.numericIcomplyPort = new System.Windows.Forms.NumericUpDown();
            this.textBoxIcomplyHost = new System.Windows.Forms.TextBox();
            this.numericVProxyMulticastport = new System.Windows.Forms.NumericUpDown();
            this.textBoxVProxyMulticastAddress = new System.Windows.Forms.TextBox();
            this.numericTelnetPort = new System.Windows.Forms.NumericUpDown();
            this.groupBoxAlertServer = new System.Windows.Forms.GroupBox();
            this.labelAlertServerSeconds = new System.Windows.Forms.Label();
            this.labelAlertServerTimeout = new System.Windows.Forms.Label();
            this.checkBoxAlertServer = new System.Windows.Forms.CheckBox();
            this.labelAlertServerPort = new System.Windows.Forms.Label();
            this.labelAlertServerHost = new System.Windows.Forms.Label();
            this.groupBoxPanoptech = new System.Windows.Forms.GroupBox();
            this.labelGPSName = new System.Windows.Forms.Label();
            this.checkBoxGPSEnable = new System.Windows.Forms.CheckBox();
            this.labelGPSPort = new System.Windows.Forms.Label();
            this.labelGPSHost = new System.Windows.Forms.Label();
            this.groupBoxMode = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxMode = new System.Windows.Forms.ComboBox();
            this.labelModePort = new System.Windows.Forms.Label();
            this.labelMode = new System.Windows.Forms.Label();
            this.groupBoxSentinel = new System.Windows.Forms.GroupBox();
            this.labelSentinelGPSIntervalSeconds = new System.Windows.Forms.Label();
            this.labelSentinelGPSInterval = new System.Windows.Forms.Label();
            this.labelSentinelPort2 = new System.Windows.Forms.Label();
            this.labelSentinelHost2 = new System.Windows.Forms.Label();
            this.labelSentinelId = new System.Windows.Forms.Label();
            this.checkBoxSentinelEnabled = new System.Windows.Forms.CheckBox();
            this.labelSentinelPort1 = new System.Windows.Forms.Label();
            this.labelSentinelHost1 = new System.Windows.Forms.Label();
            this.panelPlaceHolder = new System.Windows.Forms.Panel();
            this.groupBoxIcomply = new System.Windows.Forms.GroupBox();
            this.labelIcomplyName = new System.Windows.Forms.Label();
            this.checkBoxIcomplyEnable = new System.Windows.Forms.CheckBox();
            this.labelIcomplyPort = new System.Windows.Forms.Label();
            this.labelIcomplyHost = new System.Windows.Forms.Label();
            this.groupBoxGPS2TCP = new System.Windows.Forms.GroupBox();
            this.checkBoxGPS2TCPEnabled = new System.Windows.Forms.CheckBox();
            this.groupBoxTitan = new System.Windows.Forms.GroupBox();
            this.checkBoxTitanEnabled = new System.Windows.Forms.CheckBox();
            this.labelTitanPort = new System.Windows.Forms.Label();
            this.btnUninstallService = new System.Windows.Forms.Button();
            this.groupBoxVProxy = new System.Windows.Forms.GroupBox();
            this.checkBoxVProxyMulticast = new System.Windows.Forms.CheckBox();
            this.labelVProxyMulticastPort = new System.Windows.Forms.Label();
            this.labelVProxyMulticastAddress = new System.Windows.Forms.Label();
            this.groupBoxTelnet = new System.Windows.Forms.GroupBox();
            this.checkBoxTelnetRequireAuth = new System.Windows.Forms.CheckBox();
            this.checkBoxTelnetEnabled = new System.Windows.Forms.CheckBox();
            this.labelTelnetPort = new System.Windows.Forms.Label();
            this.groupBoxStreamEventSwitching = new System.Windows.Forms.GroupBox();
            this.btnStreamEventSwitchingDelete = new System.Windows.Forms.Button();
            this.btnStreamEventSwitchingEdit = new System.Windows.Forms.Button();
            this.btnStreamEventSwitchingAdd = new System.Windows.Forms.Button();
            this.dataGridViewStreamEventSwitching = new System.Windows.Forms.DataGridView();
            this.User = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EventType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.EventTypeDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SourceFilter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Filter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataFilter = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CameraToSwitchToEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.CameraToSwitchTo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CameraToSwitchToDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ProfileSwitchEnabled = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Profile = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ProfileToSwitchToDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.numericPlayerPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPlayerSecurePort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderSecurePort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderTimeoutSeconds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericReportFrequencySeconds)).BeginInit();
            this.groupBoxGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDailyTrace)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericActivityLogDays)).BeginInit();
            this.groupBoxPlayer.SuspendLayout();
            this.groupBoxEncoder.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericReportFrequencyStreamingSeconds)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxMessageSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmailDisconnectThreshold)).BeginInit();
            this.groupBoxEmail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxDailyNotifications)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmailPort)).BeginInit();
            this.groupBoxCertificate.SuspendLayout();
            this.groupBoxPorts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWCFBindingPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericReplicationUDPBroadcast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertServerPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertServerTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericGPSPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericModePort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelPort1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelPort2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelGPSInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTitanPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericIcomplyPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericVProxyMulticastport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTelnetPort)).BeginInit();
            this.groupBoxAlertServer.SuspendLayout();
            this.groupBoxPanoptech.SuspendLayout();
            this.groupBoxMode.SuspendLayout();
            this.groupBoxSentinel.SuspendLayout();
            this.groupBoxIcomply.SuspendLayout();
            this.groupBoxGPS2TCP.SuspendLayout();
            this.groupBoxTitan.SuspendLayout();
            this.groupBoxVProxy.SuspendLayout();
            this.groupBoxTelnet.SuspendLayout();
            this.groupBoxStreamEventSwitching.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewStreamEventSwitching)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(1185, 418);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(1272, 418);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // numericPlayerPort
            // 
            this.numericPlayerPort.Location = new System.Drawing.Point(159, 37);
            this.numericPlayerPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericPlayerPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericPlayerPort.Name = "numericPlayerPort";
            this.numericPlayerPort.Size = new System.Drawing.Size(59, 21);
            this.numericPlayerPort.TabIndex = 1;
            this.toolTip.SetToolTip(this.numericPlayerPort, "The port number the server will listen on for unsecured player connections");
            this.numericPlayerPort.Value = new decimal(new int[] {
            4444,
            0,
            0,
            0});
            this.numericPlayerPort.ValueChanged += new System.EventHandler(this.numericPlayerPort_ValueChanged);
            // 
            // numericPlayerSecurePort
            // 
            this.numericPlayerSecurePort.Location = new System.Drawing.Point(159, 67);
            this.numericPlayerSecurePort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericPlayerSecurePort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericPlayerSecurePort.Name = "numericPlayerSecurePort";
            this.numericPlayerSecurePort.Size = new System.Drawing.Size(59, 21);
            this.numericPlayerSecurePort.TabIndex = 4;
            this.toolTip.SetToolTip(this.numericPlayerSecurePort, "The port number the server will listen on for secure player connections\r\n");
            this.numericPlayerSecurePort.Value = new decimal(new int[] {
            5555,
            0,
            0,
            0});
            this.numericPlayerSecurePort.ValueChanged += new System.EventHandler(this.numericPlayerSecurePort_ValueChanged);
            // 
            // checkBoxPlayerPort
            // 
            this.checkBoxPlayerPort.AutoSize = true;
            this.checkBoxPlayerPort.Location = new System.Drawing.Point(13, 39);
            this.checkBoxPlayerPort.Name = "checkBoxPlayerPort";
            this.checkBoxPlayerPort.Size = new System.Drawing.Size(79, 17);
            this.checkBoxPlayerPort.TabIndex = 0;
            this.checkBoxPlayerPort.Text = "Player Port";
            this.checkBoxPlayerPort.UseVisualStyleBackColor = true;
            this.checkBoxPlayerPort.CheckedChanged += new System.EventHandler(this.checkBoxPlayerPort_CheckedChanged);
            // 
            // checkBoxPlayerSecurePort
            // 
            this.checkBoxPlayerSecurePort.AutoSize = true;
            this.checkBoxPlayerSecurePort.Location = new System.Drawing.Point(13, 69);
            this.checkBoxPlayerSecurePort.Name = "checkBoxPlayerSecurePort";
            this.checkBoxPlayerSecurePort.Size = new System.Drawing.Size(115, 17);
            this.checkBoxPlayerSecurePort.TabIndex = 3;
            this.checkBoxPlayerSecurePort.Text = "Player Secure Port";
            this.checkBoxPlayerSecurePort.UseVisualStyleBackColor = true;
            this.checkBoxPlayerSecurePort.CheckedChanged += new System.EventHandler(this.checkBoxPlayerSecurePort_CheckedChanged);
            // 
            // checkBoxEncoderSecurePort
            // 
            this.checkBoxEncoderSecurePort.AutoSize = true;
            this.checkBoxEncoderSecurePort.Location = new System.Drawing.Point(13, 139);
            this.checkBoxEncoderSecurePort.Name = "checkBoxEncoderSecurePort";
            this.checkBoxEncoderSecurePort.Size = new System.Drawing.Size(124, 17);
            this.checkBoxEncoderSecurePort.TabIndex = 9;
            this.checkBoxEncoderSecurePort.Text = "Encoder Secure Port";
            this.checkBoxEncoderSecurePort.UseVisualStyleBackColor = true;
            this.checkBoxEncoderSecurePort.CheckedChanged += new System.EventHandler(this.checkBoxEncoderSecurePort_CheckedChanged);
            // 
            // checkBoxEncoderPort
            // 
            this.checkBoxEncoderPort.AutoSize = true;
            this.checkBoxEncoderPort.Location = new System.Drawing.Point(13, 109);
            this.checkBoxEncoderPort.Name = "checkBoxEncoderPort";
            this.checkBoxEncoderPort.Size = new System.Drawing.Size(88, 17);
            this.checkBoxEncoderPort.TabIndex = 6;
            this.checkBoxEncoderPort.Text = "Encoder Port";
            this.checkBoxEncoderPort.UseVisualStyleBackColor = true;
            this.checkBoxEncoderPort.CheckedChanged += new System.EventHandler(this.checkBoxEncoderPort_CheckedChanged);
            // 
            // numericEncoderSecurePort
            // 
            this.numericEncoderSecurePort.Location = new System.Drawing.Point(159, 137);
            this.numericEncoderSecurePort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericEncoderSecurePort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEncoderSecurePort.Name = "numericEncoderSecurePort";
            this.numericEncoderSecurePort.Size = new System.Drawing.Size(59, 21);
            this.numericEncoderSecurePort.TabIndex = 10;
            this.toolTip.SetToolTip(this.numericEncoderSecurePort, "The port number the server will listen on for secured encoder connections");
            this.numericEncoderSecurePort.Value = new decimal(new int[] {
            8001,
            0,
            0,
            0});
            this.numericEncoderSecurePort.ValueChanged += new System.EventHandler(this.numericEncoderSecurePort_ValueChanged);
            // 
            // numericEncoderPort
            // 
            this.numericEncoderPort.Location = new System.Drawing.Point(159, 107);
            this.numericEncoderPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericEncoderPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEncoderPort.Name = "numericEncoderPort";
            this.numericEncoderPort.Size = new System.Drawing.Size(59, 21);
            this.numericEncoderPort.TabIndex = 7;
            this.toolTip.SetToolTip(this.numericEncoderPort, "The port number the server will listen on for unsecured encoder connections");
            this.numericEncoderPort.Value = new decimal(new int[] {
            8000,
            0,
            0,
            0});
            this.numericEncoderPort.ValueChanged += new System.EventHandler(this.numericEncoderPort_ValueChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // checkBoxPlayerLogs
            // 
            this.checkBoxPlayerLogs.AutoSize = true;
            this.checkBoxPlayerLogs.Location = new System.Drawing.Point(13, 38);
            this.checkBoxPlayerLogs.Name = "checkBoxPlayerLogs";
            this.checkBoxPlayerLogs.Size = new System.Drawing.Size(293, 17);
            this.checkBoxPlayerLogs.TabIndex = 0;
            this.checkBoxPlayerLogs.Text = "Log Player Traffic (Enable for debugging purposes only)";
            this.toolTip.SetToolTip(this.checkBoxPlayerLogs, "Whether to create player log files for each connection. Note: these files can be" +
        "come large");
            this.checkBoxPlayerLogs.UseVisualStyleBackColor = true;
            // 
            // numericEncoderTimeoutSeconds
            // 
            this.numericEncoderTimeoutSeconds.Location = new System.Drawing.Point(184, 34);
            this.numericEncoderTimeoutSeconds.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericEncoderTimeoutSeconds.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEncoderTimeoutSeconds.Name = "numericEncoderTimeoutSeconds";
            this.numericEncoderTimeoutSeconds.Size = new System.Drawing.Size(59, 21);
            this.numericEncoderTimeoutSeconds.TabIndex = 1;
            this.toolTip.SetToolTip(this.numericEncoderTimeoutSeconds, "How long before the server abandons a connection to an encoder if it hasn\'t receiv" +
        "ed any data");
            this.numericEncoderTimeoutSeconds.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // labelEncoderTimeout
            // 
            this.labelEncoderTimeout.AutoSize = true;
            this.labelEncoderTimeout.Location = new System.Drawing.Point(13, 38);
            this.labelEncoderTimeout.Name = "labelEncoderTimeout";
            this.labelEncoderTimeout.Size = new System.Drawing.Size(87, 13);
            this.labelEncoderTimeout.TabIndex = 0;
            this.labelEncoderTimeout.Text = "Encoder Timeout";
            // 
            // numericReportFrequencySeconds
            // 
            this.numericReportFrequencySeconds.Location = new System.Drawing.Point(184, 65);
            this.numericReportFrequencySeconds.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericReportFrequencySeconds.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericReportFrequencySeconds.Name = "numericReportFrequencySeconds";
            this.numericReportFrequencySeconds.Size = new System.Drawing.Size(59, 21);
            this.numericReportFrequencySeconds.TabIndex = 4;
            this.toolTip.SetToolTip(this.numericReportFrequencySeconds, "How often the server will send a message to connected players.");
            this.numericReportFrequencySeconds.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // labelReportFrequencySeconds
            // 
            this.labelReportFrequencySeconds.AutoSize = true;
            this.labelReportFrequencySeconds.Location = new System.Drawing.Point(13, 69);
            this.labelReportFrequencySeconds.Name = "labelReportFrequencySeconds";
            this.labelReportFrequencySeconds.Size = new System.Drawing.Size(94, 13);
            this.labelReportFrequencySeconds.TabIndex = 3;
            this.labelReportFrequencySeconds.Text = "Report Frequency";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(249, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Seconds";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(249, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(47, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Seconds";
            // 
            // checkBoxSortStreams
            // 
            this.checkBoxSortStreams.AutoSize = true;
            this.checkBoxSortStreams.Location = new System.Drawing.Point(16, 98);
            this.checkBoxSortStreams.Name = "checkBoxSortStreams";
            this.checkBoxSortStreams.Size = new System.Drawing.Size(88, 17);
            this.checkBoxSortStreams.TabIndex = 3;
            this.checkBoxSortStreams.Text = "Sort Streams";
            this.toolTip.SetToolTip(this.checkBoxSortStreams, "Whether to sort the stream list alphabetically or not");
            this.checkBoxSortStreams.UseVisualStyleBackColor = true;
            // 
            // labelMainWindowTitle
            // 
            this.labelMainWindowTitle.AutoSize = true;
            this.labelMainWindowTitle.Location = new System.Drawing.Point(13, 38);
            this.labelMainWindowTitle.Name = "labelMainWindowTitle";
            this.labelMainWindowTitle.Size = new System.Drawing.Size(93, 13);
            this.labelMainWindowTitle.TabIndex = 0;
            this.labelMainWindowTitle.Text = "Main Window Title";
            // 
            // textBoxMainWindowTitle
            // 
            this.textBoxMainWindowTitle.Location = new System.Drawing.Point(126, 35);
            this.textBoxMainWindowTitle.Name = "textBoxMainWindowTitle";
            this.textBoxMainWindowTitle.Size = new System.Drawing.Size(155, 21);
            this.textBoxMainWindowTitle.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxMainWindowTitle, "This is the text that will appear as the servers main window title");
            // 
            // groupBoxGeneral
            // 
            this.groupBoxGeneral.Controls.Add(this.label8);
            this.groupBoxGeneral.Controls.Add(this.numericUpDownDailyTrace);
            this.groupBoxGeneral.Controls.Add(this.chkReplicationEnabled);
            this.groupBoxGeneral.Controls.Add(this.chkLoginRequired);
            this.groupBoxGeneral.Controls.Add(this.labelActivityLogDays);
            this.groupBoxGeneral.Controls.Add(this.numericActivityLogDays);
            this.groupBoxGeneral.Controls.Add(this.labelDefaultChannelName);
            this.groupBoxGeneral.Controls.Add(this.textBoxDefaultChannelName);
            this.groupBoxGeneral.Controls.Add(this.checkBoxNoDelay);
            this.groupBoxGeneral.Controls.Add(this.checkBoxUseUTCTime);
            this.groupBoxGeneral.Controls.Add(this.checkBoxSortStreams);
            this.groupBoxGeneral.Controls.Add(this.labelMainWindowTitle);
            this.groupBoxGeneral.Controls.Add(this.textBoxMainWindowTitle);
            this.groupBoxGeneral.Location = new System.Drawing.Point(876, 4);
            this.groupBoxGeneral.Name = "groupBoxGeneral";
            this.groupBoxGeneral.Size = new System.Drawing.Size(400, 352);
            this.groupBoxGeneral.TabIndex = 6;
            this.groupBoxGeneral.TabStop = false;
            this.groupBoxGeneral.Text = "General";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(69, 257);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(422, 13);
            this.label8.TabIndex = 13;
            this.label8.Text = "Activity Logging Level - 0 = off, 1 = errors, 2 = errors | warnings, 3 = General," +
    " 4 = All";
            // 
            // numericUpDownDailyTrace
            // 
            this.numericUpDownDailyTrace.Location = new System.Drawing.Point(16, 253);
            this.numericUpDownDailyTrace.Maximum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.numericUpDownDailyTrace.Name = "numericUpDownDailyTrace";
            this.numericUpDownDailyTrace.Size = new System.Drawing.Size(47, 21);
            this.numericUpDownDailyTrace.TabIndex = 12;
            this.numericUpDownDailyTrace.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // chkReplicationEnabled
            // 
            this.chkReplicationEnabled.AutoSize = true;
            this.chkReplicationEnabled.Location = new System.Drawing.Point(15, 311);
            this.chkReplicationEnabled.Name = "chkReplicationEnabled";
            this.chkReplicationEnabled.Size = new System.Drawing.Size(119, 17);
            this.chkReplicationEnabled.TabIndex = 11;
            this.chkReplicationEnabled.Text = "Replication Enabled";
            this.chkReplicationEnabled.UseVisualStyleBackColor = true;
            this.chkReplicationEnabled.Visible = false;
            // 
            // chkLoginRequired
            // 
            this.chkLoginRequired.AutoSize = true;
            this.chkLoginRequired.Location = new System.Drawing.Point(15, 285);
            this.chkLoginRequired.Name = "chkLoginRequired";
            this.chkLoginRequired.Size = new System.Drawing.Size(208, 17);
            this.chkLoginRequired.TabIndex = 10;
            this.chkLoginRequired.Text = "Is Log in Required for non-local clients";
            this.chkLoginRequired.UseVisualStyleBackColor = true;
            this.chkLoginRequired.Visible = false;
            // 
            // labelActivityLogDays
            // 
            this.labelActivityLogDays.AutoSize = true;
            this.labelActivityLogDays.Location = new System.Drawing.Point(69, 230);
            this.labelActivityLogDays.Name = "labelActivityLogDays";
            this.labelActivityLogDays.Size = new System.Drawing.Size(147, 13);
            this.labelActivityLogDays.TabIndex = 9;
            this.labelActivityLogDays.Text = "Activity Log Retention (days)";
            // 
            // numericActivityLogDays
            // 
            this.numericActivityLogDays.Location = new System.Drawing.Point(16, 226);
            this.numericActivityLogDays.Name = "numericActivityLogDays";
            this.numericActivityLogDays.Size = new System.Drawing.Size(47, 21);
            this.numericActivityLogDays.TabIndex = 8;
            this.numericActivityLogDays.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // labelDefaultChannelName
            // 
            this.labelDefaultChannelName.AutoSize = true;
            this.labelDefaultChannelName.Location = new System.Drawing.Point(13, 192);
            this.labelDefaultChannelName.Name = "labelDefaultChannelName";
            this.labelDefaultChannelName.Size = new System.Drawing.Size(114, 13);
            this.labelDefaultChannelName.TabIndex = 6;
            this.labelDefaultChannelName.Text = "Default Encoder Name";
            // 
            // textBoxDefaultChannelName
            // 
            this.textBoxDefaultChannelName.Location = new System.Drawing.Point(128, 189);
            this.textBoxDefaultChannelName.Name = "textBoxDefaultChannelName";
            this.textBoxDefaultChannelName.Size = new System.Drawing.Size(155, 21);
            this.textBoxDefaultChannelName.TabIndex = 7;
            this.textBoxDefaultChannelName.Text = "Ops Channel";
            this.toolTip.SetToolTip(this.textBoxDefaultChannelName, "The name given to the default encoder stream for users that have one\r\n");
            // 
            // checkBoxNoDelay
            // 
            this.checkBoxNoDelay.AutoSize = true;
            this.checkBoxNoDelay.Location = new System.Drawing.Point(16, 157);
            this.checkBoxNoDelay.Name = "checkBoxNoDelay";
            this.checkBoxNoDelay.Size = new System.Drawing.Size(106, 17);
            this.checkBoxNoDelay.TabIndex = 5;
            this.checkBoxNoDelay.Text = "No Delay (nagle)";
            this.toolTip.SetToolTip(this.checkBoxNoDelay, "Checked to disable nagle algorithm");
            this.checkBoxNoDelay.UseVisualStyleBackColor = true;
            // 
            // checkBoxUseUTCTime
            // 
            this.checkBoxUseUTCTime.AutoSize = true;
            this.checkBoxUseUTCTime.Location = new System.Drawing.Point(16, 126);
            this.checkBoxUseUTCTime.Name = "checkBoxUseUTCTime";
            this.checkBoxUseUTCTime.Size = new System.Drawing.Size(124, 17);
            this.checkBoxUseUTCTime.TabIndex = 4;
            this.checkBoxUseUTCTime.Text = "Use UTC server time";
            this.toolTip.SetToolTip(this.checkBoxUseUTCTime, "Determines what time is sent to remote units on connection");
            this.checkBoxUseUTCTime.UseVisualStyleBackColor = true;
            // 
            // groupBoxPlayer
            // 
            this.groupBoxPlayer.Controls.Add(this.checkBoxShowPlayerLicences);
            this.groupBoxPlayer.Controls.Add(this.buttonEditClientAppNames);
            this.groupBoxPlayer.Controls.Add(this.labelClientAppList);
            this.groupBoxPlayer.Controls.Add(this.checkBoxPlayerLogs);
            this.groupBoxPlayer.Location = new System.Drawing.Point(788, 94);
            this.groupBoxPlayer.Name = "groupBoxPlayer";
            this.groupBoxPlayer.Size = new System.Drawing.Size(400, 352);
            this.groupBoxPlayer.TabIndex = 11;
            this.groupBoxPlayer.TabStop = false;
            this.groupBoxPlayer.Text = "Player";
            // 
            // checkBoxShowPlayerLicences
            // 
            this.checkBoxShowPlayerLicences.AutoSize = true;
            this.checkBoxShowPlayerLicences.Location = new System.Drawing.Point(13, 71);
            this.checkBoxShowPlayerLicences.Name = "checkBoxShowPlayerLicences";
            this.checkBoxShowPlayerLicences.Size = new System.Drawing.Size(128, 17);
            this.checkBoxShowPlayerLicences.TabIndex = 1;
            this.checkBoxShowPlayerLicences.Text = "Show Player Licences";
            this.checkBoxShowPlayerLicences.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.checkBoxShowPlayerLicences, "Whether to show the button to allow editing of client licences.");
            this.checkBoxShowPlayerLicences.UseVisualStyleBackColor = true;
            // 
            // buttonEditClientAppNames
            // 
            this.buttonEditClientAppNames.Location = new System.Drawing.Point(193, 97);
            this.buttonEditClientAppNames.Name = "buttonEditClientAppNames";
            this.buttonEditClientAppNames.Size = new System.Drawing.Size(28, 23);
            this.buttonEditClientAppNames.TabIndex = 3;
            this.buttonEditClientAppNames.Text = "...";
            this.toolTip.SetToolTip(this.buttonEditClientAppNames, "Edit the names of the licensed player applications");
            this.buttonEditClientAppNames.UseVisualStyleBackColor = true;
            this.buttonEditClientAppNames.Click += new System.EventHandler(this.buttonEditClientAppNames_Click);
            // 
            // labelClientAppList
            // 
            this.labelClientAppList.AutoSize = true;
            this.labelClientAppList.Location = new System.Drawing.Point(49, 102);
            this.labelClientAppList.Name = "labelClientAppList";
            this.labelClientAppList.Size = new System.Drawing.Size(128, 13);
            this.labelClientAppList.TabIndex = 2;
            this.labelClientAppList.Text = "List of player applications";
            // 
            // groupBoxEncoder
            // 
            this.groupBoxEncoder.Controls.Add(this.label7);
            this.groupBoxEncoder.Controls.Add(this.numericReportFrequencyStreamingSeconds);
            this.groupBoxEncoder.Controls.Add(this.labelReportFrequencyStreamingSeconds);
            this.groupBoxEncoder.Controls.Add(this.numericMaxMessageSize);
            this.groupBoxEncoder.Controls.Add(this.labelMaxMessageSize);
            this.groupBoxEncoder.Controls.Add(this.checkBoxLogEncoderTraffic);
            this.groupBoxEncoder.Controls.Add(this.label2);
            this.groupBoxEncoder.Controls.Add(this.checkBoxMonitorEncoderBitrate);
            this.groupBoxEncoder.Controls.Add(this.numericReportFrequencySeconds);
            this.groupBoxEncoder.Controls.Add(this.label1);
            this.groupBoxEncoder.Controls.Add(this.numericEncoderTimeoutSeconds);
            this.groupBoxEncoder.Controls.Add(this.labelReportFrequencySeconds);
            this.groupBoxEncoder.Controls.Add(this.labelEncoderTimeout);
            this.groupBoxEncoder.Location = new System.Drawing.Point(806, 76);
            this.groupBoxEncoder.Name = "groupBoxEncoder";
            this.groupBoxEncoder.Size = new System.Drawing.Size(400, 352);
            this.groupBoxEncoder.TabIndex = 10;
            this.groupBoxEncoder.TabStop = false;
            this.groupBoxEncoder.Text = "Encoder";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(249, 99);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(47, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "Seconds";
            // 
            // numericReportFrequencyStreamingSeconds
            // 
            this.numericReportFrequencyStreamingSeconds.Location = new System.Drawing.Point(184, 97);
            this.numericReportFrequencyStreamingSeconds.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericReportFrequencyStreamingSeconds.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericReportFrequencyStreamingSeconds.Name = "numericReportFrequencyStreamingSeconds";
            this.numericReportFrequencyStreamingSeconds.Size = new System.Drawing.Size(59, 21);
            this.numericReportFrequencyStreamingSeconds.TabIndex = 7;
            this.toolTip.SetToolTip(this.numericReportFrequencyStreamingSeconds, "How often the server will send a message to connected players.");
            this.numericReportFrequencyStreamingSeconds.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // labelReportFrequencyStreamingSeconds
            // 
            this.labelReportFrequencyStreamingSeconds.AutoSize = true;
            this.labelReportFrequencyStreamingSeconds.Location = new System.Drawing.Point(13, 101);
            this.labelReportFrequencyStreamingSeconds.Name = "labelReportFrequencyStreamingSeconds";
            this.labelReportFrequencyStreamingSeconds.Size = new System.Drawing.Size(152, 13);
            this.labelReportFrequencyStreamingSeconds.TabIndex = 6;
            this.labelReportFrequencyStreamingSeconds.Text = "Report Frequency (streaming)";
            // 
            // numericMaxMessageSize
            // 
            this.numericMaxMessageSize.Location = new System.Drawing.Point(157, 192);
            this.numericMaxMessageSize.Name = "numericMaxMessageSize";
            this.numericMaxMessageSize.Size = new System.Drawing.Size(48, 21);
            this.numericMaxMessageSize.TabIndex = 12;
            this.toolTip.SetToolTip(this.numericMaxMessageSize, "Maximum allowed message size from the encoder");
            this.numericMaxMessageSize.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // labelMaxMessageSize
            // 
            this.labelMaxMessageSize.AutoSize = true;
            this.labelMaxMessageSize.Location = new System.Drawing.Point(13, 194);
            this.labelMaxMessageSize.Name = "labelMaxMessageSize";
            this.labelMaxMessageSize.Size = new System.Drawing.Size(118, 13);
            this.labelMaxMessageSize.TabIndex = 11;
            this.labelMaxMessageSize.Text = "Max message size (MB)";
            // 
            // checkBoxLogEncoderTraffic
            // 
            this.checkBoxLogEncoderTraffic.AutoSize = true;
            this.checkBoxLogEncoderTraffic.Location = new System.Drawing.Point(15, 162);
            this.checkBoxLogEncoderTraffic.Name = "checkBoxLogEncoderTraffic";
            this.checkBoxLogEncoderTraffic.Size = new System.Drawing.Size(302, 17);
            this.checkBoxLogEncoderTraffic.TabIndex = 10;
            this.checkBoxLogEncoderTraffic.Text = "Log Encoder Traffic (Enable for debugging purposes only)";
            this.checkBoxLogEncoderTraffic.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.checkBoxLogEncoderTraffic, "Whether to show the bitrate of the encoder connection. This method can be CPU int" +
        "ensive so only enable for debugging purposes.");
            this.checkBoxLogEncoderTraffic.UseVisualStyleBackColor = true;
            // 
            // checkBoxMonitorEncoderBitrate
            // 
            this.checkBoxMonitorEncoderBitrate.AutoSize = true;
            this.checkBoxMonitorEncoderBitrate.Location = new System.Drawing.Point(15, 132);
            this.checkBoxMonitorEncoderBitrate.Name = "checkBoxMonitorEncoderBitrate";
            this.checkBoxMonitorEncoderBitrate.Size = new System.Drawing.Size(280, 17);
            this.checkBoxMonitorEncoderBitrate.TabIndex = 9;
            this.checkBoxMonitorEncoderBitrate.Text = "Monitor Bitrate (Enable for debugging purposes only)";
            this.checkBoxMonitorEncoderBitrate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.checkBoxMonitorEncoderBitrate, "Whether to show the bitrate of the encoder connection. This method can be CPU int" +
        "ensive so only enable for debugging purposes.");
            this.checkBoxMonitorEncoderBitrate.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(206, 248);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(47, 13);
            this.label3.TabIndex = 16;
            this.label3.Text = "Seconds";
            // 
            // numericEmailDisconnectThreshold
            // 
            this.numericEmailDisconnectThreshold.Location = new System.Drawing.Point(139, 246);
            this.numericEmailDisconnectThreshold.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.numericEmailDisconnectThreshold.Name = "numericEmailDisconnectThreshold";
            this.numericEmailDisconnectThreshold.Size = new System.Drawing.Size(59, 21);
            this.numericEmailDisconnectThreshold.TabIndex = 15;
            this.toolTip.SetToolTip(this.numericEmailDisconnectThreshold, "Time period to allow an encoder to reconnect before an email informing of disconn" +
        "ection is sent");
            this.numericEmailDisconnectThreshold.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
            // 
            // labelDisconnectThreshhold
            // 
            this.labelDisconnectThreshhold.AutoSize = true;
            this.labelDisconnectThreshhold.Location = new System.Drawing.Point(17, 248);
            this.labelDisconnectThreshhold.Name = "labelDisconnectThreshhold";
            this.labelDisconnectThreshhold.Size = new System.Drawing.Size(114, 13);
            this.labelDisconnectThreshhold.TabIndex = 14;
            this.labelDisconnectThreshhold.Text = "Email Disconnect After";
            // 
            // groupBoxEmail
            // 
            this.groupBoxEmail.Controls.Add(this.numericMaxDailyNotifications);
            this.groupBoxEmail.Controls.Add(this.labelMaxDailyNotifications);
            this.groupBoxEmail.Controls.Add(this.checkBoxEmailSSL);
            this.groupBoxEmail.Controls.Add(this.labelEmailSSL);
            this.groupBoxEmail.Controls.Add(this.label3);
            this.groupBoxEmail.Controls.Add(this.labelEmailPort);
            this.groupBoxEmail.Controls.Add(this.numericEmailDisconnectThreshold);
            this.groupBoxEmail.Controls.Add(this.labelEmailFrom);
            this.groupBoxEmail.Controls.Add(this.labelDisconnectThreshhold);
            this.groupBoxEmail.Controls.Add(this.textBoxEmailFrom);
            this.groupBoxEmail.Controls.Add(this.labelEmailPass);
            this.groupBoxEmail.Controls.Add(this.textBoxEmailPass);
            this.groupBoxEmail.Controls.Add(this.labelEmailUser);
            this.groupBoxEmail.Controls.Add(this.textBoxEmailUser);
            this.groupBoxEmail.Controls.Add(this.numericEmailPort);
            this.groupBoxEmail.Controls.Add(this.labelEmailServer);
            this.groupBoxEmail.Controls.Add(this.textBoxEmailServer);
            this.groupBoxEmail.Controls.Add(this.labelEmailTo);
            this.groupBoxEmail.Controls.Add(this.textBoxEmailTo);
            this.groupBoxEmail.Location = new System.Drawing.Point(860, 22);
            this.groupBoxEmail.Name = "groupBoxEmail";
            this.groupBoxEmail.Size = new System.Drawing.Size(400, 352);
            this.groupBoxEmail.TabIndex = 7;
            this.groupBoxEmail.TabStop = false;
            this.groupBoxEmail.Text = "Email";
            // 
            // numericMaxDailyNotifications
            // 
            this.numericMaxDailyNotifications.Location = new System.Drawing.Point(187, 315);
            this.numericMaxDailyNotifications.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numericMaxDailyNotifications.Name = "numericMaxDailyNotifications";
            this.numericMaxDailyNotifications.Size = new System.Drawing.Size(59, 21);
            this.numericMaxDailyNotifications.TabIndex = 18;
            this.toolTip.SetToolTip(this.numericMaxDailyNotifications, "Time period to allow an encoder to reconnect before an email informing of disconn" +
        "ection is sent");
            this.numericMaxDailyNotifications.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // labelMaxDailyNotifications
            // 
            this.labelMaxDailyNotifications.AutoSize = true;
            this.labelMaxDailyNotifications.Location = new System.Drawing.Point(17, 317);
            this.labelMaxDailyNotifications.Name = "labelMaxDailyNotifications";
            this.labelMaxDailyNotifications.Size = new System.Drawing.Size(164, 13);
            this.labelMaxDailyNotifications.TabIndex = 17;
            this.labelMaxDailyNotifications.Text = "Max stream notifications per day";
            // 
            // checkBoxEmailSSL
            // 
            this.checkBoxEmailSSL.AutoSize = true;
            this.checkBoxEmailSSL.Location = new System.Drawing.Point(98, 100);
            this.checkBoxEmailSSL.Name = "checkBoxEmailSSL";
            this.checkBoxEmailSSL.Size = new System.Drawing.Size(15, 14);
            this.checkBoxEmailSSL.TabIndex = 5;
            this.checkBoxEmailSSL.UseVisualStyleBackColor = true;
            // 
            // labelEmailSSL
            // 
            this.labelEmailSSL.AutoSize = true;
            this.labelEmailSSL.Location = new System.Drawing.Point(17, 98);
            this.labelEmailSSL.Name = "labelEmailSSL";
            this.labelEmailSSL.Size = new System.Drawing.Size(24, 13);
            this.labelEmailSSL.TabIndex = 4;
            this.labelEmailSSL.Text = "SSL";
            // 
            // labelEmailPort
            // 
            this.labelEmailPort.AutoSize = true;
            this.labelEmailPort.Location = new System.Drawing.Point(17, 68);
            this.labelEmailPort.Name = "labelEmailPort";
            this.labelEmailPort.Size = new System.Drawing.Size(27, 13);
            this.labelEmailPort.TabIndex = 2;
            this.labelEmailPort.Text = "Port";
            // 
            // labelEmailFrom
            // 
            this.labelEmailFrom.AutoSize = true;
            this.labelEmailFrom.Location = new System.Drawing.Point(17, 188);
            this.labelEmailFrom.Name = "labelEmailFrom";
            this.labelEmailFrom.Size = new System.Drawing.Size(31, 13);
            this.labelEmailFrom.TabIndex = 10;
            this.labelEmailFrom.Text = "From";
            // 
            // textBoxEmailFrom
            // 
            this.textBoxEmailFrom.Location = new System.Drawing.Point(98, 185);
            this.textBoxEmailFrom.Name = "textBoxEmailFrom";
            this.textBoxEmailFrom.Size = new System.Drawing.Size(155, 21);
            this.textBoxEmailFrom.TabIndex = 11;
            this.textBoxEmailFrom.Text = "noreply@domain.com";
            this.toolTip.SetToolTip(this.textBoxEmailFrom, "Emails from the server will appear to be from this address");
            // 
            // labelEmailPass
            // 
            this.labelEmailPass.AutoSize = true;
            this.labelEmailPass.Location = new System.Drawing.Point(17, 158);
            this.labelEmailPass.Name = "labelEmailPass";
            this.labelEmailPass.Size = new System.Drawing.Size(29, 13);
            this.labelEmailPass.TabIndex = 8;
            this.labelEmailPass.Text = "Pass";
            // 
            // textBoxEmailPass
            // 
            this.textBoxEmailPass.Location = new System.Drawing.Point(98, 155);
            this.textBoxEmailPass.Name = "textBoxEmailPass";
            this.textBoxEmailPass.Size = new System.Drawing.Size(155, 21);
            this.textBoxEmailPass.TabIndex = 9;
            this.toolTip.SetToolTip(this.textBoxEmailPass, "Password for connection to the mail server");
            this.textBoxEmailPass.UseSystemPasswordChar = true;
            // 
            // labelEmailUser
            // 
            this.labelEmailUser.AutoSize = true;
            this.labelEmailUser.Location = new System.Drawing.Point(17, 128);
            this.labelEmailUser.Name = "labelEmailUser";
            this.labelEmailUser.Size = new System.Drawing.Size(29, 13);
            this.labelEmailUser.TabIndex = 6;
            this.labelEmailUser.Text = "User";
            // 
            // textBoxEmailUser
            // 
            this.textBoxEmailUser.Location = new System.Drawing.Point(98, 126);
            this.textBoxEmailUser.Name = "textBoxEmailUser";
            this.textBoxEmailUser.Size = new System.Drawing.Size(155, 21);
            this.textBoxEmailUser.TabIndex = 7;
            this.toolTip.SetToolTip(this.textBoxEmailUser, "Username for connection to the mail server");
            // 
            // numericEmailPort
            // 
            this.numericEmailPort.Location = new System.Drawing.Point(98, 66);
            this.numericEmailPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericEmailPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericEmailPort.Name = "numericEmailPort";
            this.numericEmailPort.Size = new System.Drawing.Size(59, 21);
            this.numericEmailPort.TabIndex = 3;
            this.toolTip.SetToolTip(this.numericEmailPort, "The prt number of the mail server");
            this.numericEmailPort.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            // 
            // labelEmailServer
            // 
            this.labelEmailServer.AutoSize = true;
            this.labelEmailServer.Location = new System.Drawing.Point(17, 38);
            this.labelEmailServer.Name = "labelEmailServer";
            this.labelEmailServer.Size = new System.Drawing.Size(39, 13);
            this.labelEmailServer.TabIndex = 0;
            this.labelEmailServer.Text = "Server";
            // 
            // textBoxEmailServer
            // 
            this.textBoxEmailServer.Location = new System.Drawing.Point(98, 36);
            this.textBoxEmailServer.MaxLength = 255;
            this.textBoxEmailServer.Name = "textBoxEmailServer";
            this.textBoxEmailServer.Size = new System.Drawing.Size(155, 21);
            this.textBoxEmailServer.TabIndex = 1;
            this.toolTip.SetToolTip(this.textBoxEmailServer, "The host/IP address of the mail server to use for email messages");
            // 
            // labelEmailTo
            // 
            this.labelEmailTo.Location = new System.Drawing.Point(17, 211);
            this.labelEmailTo.Name = "labelEmailTo";
            this.labelEmailTo.Size = new System.Drawing.Size(114, 30);
            this.labelEmailTo.TabIndex = 12;
            this.labelEmailTo.Text = "Email Errors, Restart Unknown Encoders To";
            // 
            // textBoxEmailTo
            // 
            this.textBoxEmailTo.Location = new System.Drawing.Point(139, 215);
            this.textBoxEmailTo.Name = "textBoxEmailTo";
            this.textBoxEmailTo.Size = new System.Drawing.Size(323, 21);
            this.textBoxEmailTo.TabIndex = 13;
            this.toolTip.SetToolTip(this.textBoxEmailTo, "Comma separated list of email addresses to send emails to if the application cras" +
        "hes or for unknown encoders");
            // 
            // checkBoxSecureSockets
            // 
            this.checkBoxSecureSockets.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxSecureSockets.AutoSize = true;
            this.checkBoxSecureSockets.Checked = true;
            this.checkBoxSecureSockets.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSecureSockets.Location = new System.Drawing.Point(13, 38);
            this.checkBoxSecureSockets.Name = "checkBoxSecureSockets";
            this.checkBoxSecureSockets.Size = new System.Drawing.Size(126, 23);
            this.checkBoxSecureSockets.TabIndex = 0;
            this.checkBoxSecureSockets.Text = "Choose SSL Certificate";
            this.checkBoxSecureSockets.UseVisualStyleBackColor = true;
            this.checkBoxSecureSockets.CheckedChanged += new System.EventHandler(this.checkBoxSecureSockets_CheckedChanged);
            // 
            // labelCertificate
            // 
            this.labelCertificate.AutoSize = true;
            this.labelCertificate.Location = new System.Drawing.Point(10, 68);
            this.labelCertificate.Name = "labelCertificate";
            this.labelCertificate.Size = new System.Drawing.Size(118, 13);
            this.labelCertificate.TabIndex = 1;
            this.labelCertificate.Text = "Certificate Thumbprint:";
            // 
            // labelIssuedTo
            // 
            this.labelIssuedTo.AutoSize = true;
            this.labelIssuedTo.Location = new System.Drawing.Point(10, 98);
            this.labelIssuedTo.Name = "labelIssuedTo";
            this.labelIssuedTo.Size = new System.Drawing.Size(58, 13);
            this.labelIssuedTo.TabIndex = 3;
            this.labelIssuedTo.Text = "Issued To:";
            // 
            // labelIssuer
            // 
            this.labelIssuer.AutoSize = true;
            this.labelIssuer.Location = new System.Drawing.Point(10, 128);
            this.labelIssuer.Name = "labelIssuer";
            this.labelIssuer.Size = new System.Drawing.Size(41, 13);
            this.labelIssuer.TabIndex = 5;
            this.labelIssuer.Text = "Issuer:";
            // 
            // labelIssuedToValue
            // 
            this.labelIssuedToValue.AutoSize = true;
            this.labelIssuedToValue.Location = new System.Drawing.Point(129, 98);
            this.labelIssuedToValue.Name = "labelIssuedToValue";
            this.labelIssuedToValue.Size = new System.Drawing.Size(15, 13);
            this.labelIssuedToValue.TabIndex = 4;
            this.labelIssuedToValue.Text = "#";
            // 
            // labelIssuerValue
            // 
            this.labelIssuerValue.AutoSize = true;
            this.labelIssuerValue.Location = new System.Drawing.Point(129, 128);
            this.labelIssuerValue.Name = "labelIssuerValue";
            this.labelIssuerValue.Size = new System.Drawing.Size(15, 13);
            this.labelIssuerValue.TabIndex = 6;
            this.labelIssuerValue.Text = "#";
            // 
            // labelDateValue
            // 
            this.labelDateValue.AutoSize = true;
            this.labelDateValue.Location = new System.Drawing.Point(129, 158);
            this.labelDateValue.Name = "labelDateValue";
            this.labelDateValue.Size = new System.Drawing.Size(15, 13);
            this.labelDateValue.TabIndex = 8;
            this.labelDateValue.Text = "#";
            // 
            // labelDate
            // 
            this.labelDate.AutoSize = true;
            this.labelDate.Location = new System.Drawing.Point(10, 158);
            this.labelDate.Name = "labelDate";
            this.labelDate.Size = new System.Drawing.Size(34, 13);
            this.labelDate.TabIndex = 7;
            this.labelDate.Text = "Date:";
            // 
            // labelCertificateValue
            // 
            this.labelCertificateValue.AutoSize = true;
            this.labelCertificateValue.Location = new System.Drawing.Point(129, 68);
            this.labelCertificateValue.Name = "labelCertificateValue";
            this.labelCertificateValue.Size = new System.Drawing.Size(15, 13);
            this.labelCertificateValue.TabIndex = 2;
            this.labelCertificateValue.Text = "#";
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.listView1.FullRowSelect = true;
            listViewGroup1.Header = "Options";
            listViewGroup1.Name = "listViewGroupOptions";
            listViewGroup2.Header = "Integration";
            listViewGroup2.Name = "listViewGroupIntegration";
            listViewGroup3.Header = "Service";
            listViewGroup3.Name = "listViewGroupService";
            this.listView1.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            listViewGroup1,
            listViewGroup2,
            listViewGroup3});
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.HideSelection = false;
            listViewItem1.Group = listViewGroup1;
            listViewItem2.Group = listViewGroup1;
            listViewItem3.Group = listViewGroup1;
            listViewItem4.Group = listViewGroup1;
            listViewItem5.Group = listViewGroup1;
            listViewItem6.Group = listViewGroup1;
            listViewItem7.Group = listViewGroup1;
            listViewItem8.Group = listViewGroup2;
            listViewItem9.Group = listViewGroup2;
            listViewItem10.Group = listViewGroup2;
            listViewItem11.Group = listViewGroup2;
            listViewItem12.Group = listViewGroup2;
            listViewItem13.Group = listViewGroup2;
            listViewItem14.Group = listViewGroup2;
            listViewItem15.Group = listViewGroup2;
            listViewItem16.Group = listViewGroup2;
            this.listView1.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem8,
            listViewItem9,
            listViewItem10,
            listViewItem11,
            listViewItem12,
            listViewItem13,
            listViewItem14,
            listViewItem15,
            listViewItem16});
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(199, 401);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "";
            this.columnHeader1.Width = 182;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(217, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(144, 23);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "General Options";
            // 
            // groupBoxCertificate
            // 
            this.groupBoxCertificate.Controls.Add(this.btnImportCertToLinux);
            this.groupBoxCertificate.Controls.Add(this.labelProtocols);
            this.groupBoxCertificate.Controls.Add(this.checkBoxTLS11);
            this.groupBoxCertificate.Controls.Add(this.checkBoxTLS12);
            this.groupBoxCertificate.Controls.Add(this.buttonCreateSelfSignedCert);
            this.groupBoxCertificate.Controls.Add(this.checkBoxSecureSockets);
            this.groupBoxCertificate.Controls.Add(this.labelCertificate);
            this.groupBoxCertificate.Controls.Add(this.labelIssuedTo);
            this.groupBoxCertificate.Controls.Add(this.labelCertificateValue);
            this.groupBoxCertificate.Controls.Add(this.labelIssuer);
            this.groupBoxCertificate.Controls.Add(this.labelDateValue);
            this.groupBoxCertificate.Controls.Add(this.labelIssuedToValue);
            this.groupBoxCertificate.Controls.Add(this.labelDate);
            this.groupBoxCertificate.Controls.Add(this.labelIssuerValue);
            this.groupBoxCertificate.Location = new System.Drawing.Point(842, 40);
            this.groupBoxCertificate.Name = "groupBoxCertificate";
            this.groupBoxCertificate.Size = new System.Drawing.Size(400, 352);
            this.groupBoxCertificate.TabIndex = 8;
            this.groupBoxCertificate.TabStop = false;
            this.groupBoxCertificate.Text = "SSL Certificate";
            // 
            // btnImportCertToLinux
            // 
            this.btnImportCertToLinux.Location = new System.Drawing.Point(193, 190);
            this.btnImportCertToLinux.Name = "btnImportCertToLinux";
            this.btnImportCertToLinux.Size = new System.Drawing.Size(99, 23);
            this.btnImportCertToLinux.TabIndex = 14;
            this.btnImportCertToLinux.Text = "Import *.pfx";
            this.btnImportCertToLinux.UseVisualStyleBackColor = true;
            this.btnImportCertToLinux.Visible = false;
            this.btnImportCertToLinux.Click += new System.EventHandler(this.btnImportCertToLinux_Click);
            // 
            // labelProtocols
            // 
            this.labelProtocols.AutoSize = true;
            this.labelProtocols.Location = new System.Drawing.Point(10, 230);
            this.labelProtocols.Name = "labelProtocols";
            this.labelProtocols.Size = new System.Drawing.Size(91, 13);
            this.labelProtocols.TabIndex = 10;
            this.labelProtocols.Text = "Allowed Protocols";
            // 
            // checkBoxTLS11
            // 
            this.checkBoxTLS11.AutoSize = true;
            this.checkBoxTLS11.Checked = true;
            this.checkBoxTLS11.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxTLS11.Location = new System.Drawing.Point(39, 285);
            this.checkBoxTLS11.Name = "checkBoxTLS11";
            this.checkBoxTLS11.Size = new System.Drawing.Size(62, 17);
            this.checkBoxTLS11.TabIndex = 12;
            this.checkBoxTLS11.Text = "TLS 1.1";
            this.checkBoxTLS11.UseVisualStyleBackColor = true;
            this.checkBoxTLS11.CheckedChanged += new System.EventHandler(this.checkBoxTLS11_CheckedChanged);
            // 
            // checkBoxTLS12
            // 
            this.checkBoxTLS12.AutoSize = true;
            this.checkBoxTLS12.Checked = true;
            this.checkBoxTLS12.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxTLS12.Location = new System.Drawing.Point(39, 256);
            this.checkBoxTLS12.Name = "checkBoxTLS12";
            this.checkBoxTLS12.Size = new System.Drawing.Size(62, 17);
            this.checkBoxTLS12.TabIndex = 11;
            this.checkBoxTLS12.Text = "TLS 1.2";
            this.checkBoxTLS12.UseVisualStyleBackColor = true;
            this.checkBoxTLS12.CheckedChanged += new System.EventHandler(this.checkBoxTLS12_CheckedChanged);
            // 
            // buttonCreateSelfSignedCert
            // 
            this.buttonCreateSelfSignedCert.Location = new System.Drawing.Point(13, 190);
            this.buttonCreateSelfSignedCert.Name = "buttonCreateSelfSignedCert";
            this.buttonCreateSelfSignedCert.Size = new System.Drawing.Size(173, 23);
            this.buttonCreateSelfSignedCert.TabIndex = 9;
            this.buttonCreateSelfSignedCert.Text = "Generate Self-Signed Certificate";
            this.buttonCreateSelfSignedCert.UseVisualStyleBackColor = true;
            this.buttonCreateSelfSignedCert.Click += new System.EventHandler(this.buttonCreateSelfSignedCert_Click);
            // 
            // groupBoxPorts
            // 
            this.groupBoxPorts.Controls.Add(this.checkBoxEncoderUdp);
            this.groupBoxPorts.Controls.Add(this.txtServerBroadCastPort);
            this.groupBoxPorts.Controls.Add(this.txtWCFConnectionPort);
            this.groupBoxPorts.Controls.Add(this.label6);
            this.groupBoxPorts.Controls.Add(this.numericWCFBindingPort);
            this.groupBoxPorts.Controls.Add(this.label5);
            this.groupBoxPorts.Controls.Add(this.numericReplicationUDPBroadcast);
            this.groupBoxPorts.Controls.Add(this.labelPlayerSecurePort);
            this.groupBoxPorts.Controls.Add(this.labelPlayerPort);
            this.groupBoxPorts.Controls.Add(this.labelEncoderSecurePort);
            this.groupBoxPorts.Controls.Add(this.labelEncoderPort);
            this.groupBoxPorts.Controls.Add(this.checkBoxPlayerPort);
            this.groupBoxPorts.Controls.Add(this.numericPlayerPort);
            this.groupBoxPorts.Controls.Add(this.checkBoxEncoderPort);
            this.groupBoxPorts.Controls.Add(this.numericEncoderPort);
            this.groupBoxPorts.Controls.Add(this.numericPlayerSecurePort);
            this.groupBoxPorts.Controls.Add(this.checkBoxEncoderSecurePort);
            this.groupBoxPorts.Controls.Add(this.checkBoxPlayerSecurePort);
            this.groupBoxPorts.Controls.Add(this.numericEncoderSecurePort);
            this.groupBoxPorts.Location = new System.Drawing.Point(823, 58);
            this.groupBoxPorts.Name = "groupBoxPorts";
            this.groupBoxPorts.Size = new System.Drawing.Size(400, 352);
            this.groupBoxPorts.TabIndex = 9;
            this.groupBoxPorts.TabStop = false;
            this.groupBoxPorts.Text = "Ports";
            // 
            // checkBoxEncoderUdp
            // 
            this.checkBoxEncoderUdp.AutoSize = true;
            this.checkBoxEncoderUdp.Location = new System.Drawing.Point(13, 167);
            this.checkBoxEncoderUdp.Name = "checkBoxEncoderUdp";
            this.checkBoxEncoderUdp.Size = new System.Drawing.Size(110, 17);
            this.checkBoxEncoderUdp.TabIndex = 18;
            this.checkBoxEncoderUdp.Text = "Enable UDP Video";
            this.checkBoxEncoderUdp.UseVisualStyleBackColor = true;
            this.checkBoxEncoderUdp.CheckedChanged += new System.EventHandler(this.checkBoxEncoderUdp_CheckedChanged);
            // 
            // txtServerBroadCastPort
            // 
            this.txtServerBroadCastPort.AutoSize = true;
            this.txtServerBroadCastPort.Location = new System.Drawing.Point(30, 239);
            this.txtServerBroadCastPort.Name = "txtServerBroadCastPort";
            this.txtServerBroadCastPort.Size = new System.Drawing.Size(113, 13);
            this.txtServerBroadCastPort.TabIndex = 12;
            this.txtServerBroadCastPort.Text = "Server Broadcast Port";
            this.txtServerBroadCastPort.Visible = false;
            // 
            // txtWCFConnectionPort
            // 
            this.txtWCFConnectionPort.AutoSize = true;
            this.txtWCFConnectionPort.Location = new System.Drawing.Point(30, 269);
            this.txtWCFConnectionPort.Name = "txtWCFConnectionPort";
            this.txtWCFConnectionPort.Size = new System.Drawing.Size(83, 13);
            this.txtWCFConnectionPort.TabIndex = 15;
            this.txtWCFConnectionPort.Text = "WCF Client Port";
            this.txtWCFConnectionPort.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(237, 269);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(34, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "(TCP)";
            this.label6.Visible = false;
            // 
            // numericWCFBindingPort
            // 
            this.numericWCFBindingPort.Location = new System.Drawing.Point(159, 265);
            this.numericWCFBindingPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericWCFBindingPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericWCFBindingPort.Name = "numericWCFBindingPort";
            this.numericWCFBindingPort.Size = new System.Drawing.Size(59, 21);
            this.numericWCFBindingPort.TabIndex = 16;
            this.toolTip.SetToolTip(this.numericWCFBindingPort, "The port number the WCF Client will connect to");
            this.numericWCFBindingPort.Value = new decimal(new int[] {
            8060,
            0,
            0,
            0});
            this.numericWCFBindingPort.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(237, 239);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(34, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "(TCP)";
            this.label5.Visible = false;
            // 
            // numericReplicationUDPBroadcast
            // 
            this.numericReplicationUDPBroadcast.Location = new System.Drawing.Point(159, 235);
            this.numericReplicationUDPBroadcast.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericReplicationUDPBroadcast.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericReplicationUDPBroadcast.Name = "numericReplicationUDPBroadcast";
            this.numericReplicationUDPBroadcast.Size = new System.Drawing.Size(59, 21);
            this.numericReplicationUDPBroadcast.TabIndex = 13;
            this.toolTip.SetToolTip(this.numericReplicationUDPBroadcast, "The port number the server will advertise its replication information on");
            this.numericReplicationUDPBroadcast.Value = new decimal(new int[] {
            8262,
            0,
            0,
            0});
            this.numericReplicationUDPBroadcast.Visible = false;
            // 
            // labelPlayerSecurePort
            // 
            this.labelPlayerSecurePort.AutoSize = true;
            this.labelPlayerSecurePort.Location = new System.Drawing.Point(237, 71);
            this.labelPlayerSecurePort.Name = "labelPlayerSecurePort";
            this.labelPlayerSecurePort.Size = new System.Drawing.Size(34, 13);
            this.labelPlayerSecurePort.TabIndex = 5;
            this.labelPlayerSecurePort.Text = "(TCP)";
            // 
            // labelPlayerPort
            // 
            this.labelPlayerPort.AutoSize = true;
            this.labelPlayerPort.Location = new System.Drawing.Point(237, 41);
            this.labelPlayerPort.Name = "labelPlayerPort";
            this.labelPlayerPort.Size = new System.Drawing.Size(34, 13);
            this.labelPlayerPort.TabIndex = 2;
            this.labelPlayerPort.Text = "(TCP)";
            // 
            // labelEncoderSecurePort
            // 
            this.labelEncoderSecurePort.AutoSize = true;
            this.labelEncoderSecurePort.Location = new System.Drawing.Point(237, 141);
            this.labelEncoderSecurePort.Name = "labelEncoderSecurePort";
            this.labelEncoderSecurePort.Size = new System.Drawing.Size(34, 13);
            this.labelEncoderSecurePort.TabIndex = 11;
            this.labelEncoderSecurePort.Text = "(TCP)";
            // 
            // labelEncoderPort
            // 
            this.labelEncoderPort.AutoSize = true;
            this.labelEncoderPort.Location = new System.Drawing.Point(237, 111);
            this.labelEncoderPort.Name = "labelEncoderPort";
            this.labelEncoderPort.Size = new System.Drawing.Size(34, 13);
            this.labelEncoderPort.TabIndex = 8;
            this.labelEncoderPort.Text = "(TCP)";
            // 
            // numericAlertServerPort
            // 
            this.numericAlertServerPort.Enabled = false;
            this.numericAlertServerPort.Location = new System.Drawing.Point(155, 95);
            this.numericAlertServerPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericAlertServerPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericAlertServerPort.Name = "numericAlertServerPort";
            this.numericAlertServerPort.Size = new System.Drawing.Size(59, 21);
            this.numericAlertServerPort.TabIndex = 4;
            this.toolTip.SetToolTip(this.numericAlertServerPort, "The port number of the Alert Server");
            this.numericAlertServerPort.Value = new decimal(new int[] {
            4499,
            0,
            0,
            0});
            // 
            // textBoxAlertServerHost
            // 
            this.textBoxAlertServerHost.Enabled = false;
            this.textBoxAlertServerHost.Location = new System.Drawing.Point(155, 64);
            this.textBoxAlertServerHost.MaxLength = 255;
            this.textBoxAlertServerHost.Name = "textBoxAlertServerHost";
            this.textBoxAlertServerHost.Size = new System.Drawing.Size(155, 21);
            this.textBoxAlertServerHost.TabIndex = 2;
            this.textBoxAlertServerHost.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxAlertServerHost, "The host/IP address of the Alert Server");
            this.textBoxAlertServerHost.TextChanged += new System.EventHandler(this.textBoxAlertServerHost_TextChanged);
            // 
            // numericAlertServerTimeout
            // 
            this.numericAlertServerTimeout.Enabled = false;
            this.numericAlertServerTimeout.Location = new System.Drawing.Point(155, 127);
            this.numericAlertServerTimeout.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.numericAlertServerTimeout.Name = "numericAlertServerTimeout";
            this.numericAlertServerTimeout.Size = new System.Drawing.Size(42, 21);
            this.numericAlertServerTimeout.TabIndex = 6;
            this.toolTip.SetToolTip(this.numericAlertServerTimeout, "The connection timeout for the Alert Server");
            this.numericAlertServerTimeout.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // numericGPSPort
            // 
            this.numericGPSPort.Enabled = false;
            this.numericGPSPort.Location = new System.Drawing.Point(155, 125);
            this.numericGPSPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericGPSPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericGPSPort.Name = "numericGPSPort";
            this.numericGPSPort.Size = new System.Drawing.Size(59, 21);
            this.numericGPSPort.TabIndex = 6;
            this.toolTip.SetToolTip(this.numericGPSPort, "The port number on which to forward GPS data");
            this.numericGPSPort.Value = new decimal(new int[] {
            4555,
            0,
            0,
            0});
            // 
            // textBoxGPSHost
            // 
            this.textBoxGPSHost.Enabled = false;
            this.textBoxGPSHost.Location = new System.Drawing.Point(155, 94);
            this.textBoxGPSHost.MaxLength = 255;
            this.textBoxGPSHost.Name = "textBoxGPSHost";
            this.textBoxGPSHost.Size = new System.Drawing.Size(155, 21);
            this.textBoxGPSHost.TabIndex = 4;
            this.textBoxGPSHost.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxGPSHost, "The host/IP address to forward GPS data");
            // 
            // textBoxGPSName
            // 
            this.textBoxGPSName.Enabled = false;
            this.textBoxGPSName.Location = new System.Drawing.Point(155, 64);
            this.textBoxGPSName.MaxLength = 255;
            this.textBoxGPSName.Name = "textBoxGPSName";
            this.textBoxGPSName.Size = new System.Drawing.Size(155, 21);
            this.textBoxGPSName.TabIndex = 2;
            this.textBoxGPSName.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxGPSName, "The name of this streaming server for 3rd party GPS");
            // 
            // numericModePort
            // 
            this.numericModePort.Location = new System.Drawing.Point(121, 66);
            this.numericModePort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericModePort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericModePort.Name = "numericModePort";
            this.numericModePort.Size = new System.Drawing.Size(59, 21);
            this.numericModePort.TabIndex = 3;
            this.toolTip.SetToolTip(this.numericModePort, "The port number on which to forward GPS data");
            this.numericModePort.Value = new decimal(new int[] {
            44444,
            0,
            0,
            0});
            // 
            // textBoxSentinelId
            // 
            this.textBoxSentinelId.Enabled = false;
            this.textBoxSentinelId.Location = new System.Drawing.Point(155, 64);
            this.textBoxSentinelId.MaxLength = 255;
            this.textBoxSentinelId.Name = "textBoxSentinelId";
            this.textBoxSentinelId.Size = new System.Drawing.Size(155, 21);
            this.textBoxSentinelId.TabIndex = 2;
            this.textBoxSentinelId.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxSentinelId, "The name of this streaming server in Sentinel");
            // 
            // numericSentinelPort1
            // 
            this.numericSentinelPort1.Enabled = false;
            this.numericSentinelPort1.Location = new System.Drawing.Point(155, 135);
            this.numericSentinelPort1.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericSentinelPort1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericSentinelPort1.Name = "numericSentinelPort1";
            this.numericSentinelPort1.Size = new System.Drawing.Size(59, 21);
            this.numericSentinelPort1.TabIndex = 6;
            this.toolTip.SetToolTip(this.numericSentinelPort1, "The port number of the Sentinel Server");
            this.numericSentinelPort1.Value = new decimal(new int[] {
            4555,
            0,
            0,
            0});
            // 
            // textBoxSentinelHost1
            // 
            this.textBoxSentinelHost1.Enabled = false;
            this.textBoxSentinelHost1.Location = new System.Drawing.Point(155, 104);
            this.textBoxSentinelHost1.MaxLength = 255;
            this.textBoxSentinelHost1.Name = "textBoxSentinelHost1";
            this.textBoxSentinelHost1.Size = new System.Drawing.Size(155, 21);
            this.textBoxSentinelHost1.TabIndex = 4;
            this.textBoxSentinelHost1.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxSentinelHost1, "The host/IP address of the Sentinel Server");
            // 
            // numericSentinelPort2
            // 
            this.numericSentinelPort2.Enabled = false;
            this.numericSentinelPort2.Location = new System.Drawing.Point(155, 209);
            this.numericSentinelPort2.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericSentinelPort2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericSentinelPort2.Name = "numericSentinelPort2";
            this.numericSentinelPort2.Size = new System.Drawing.Size(59, 21);
            this.numericSentinelPort2.TabIndex = 10;
            this.toolTip.SetToolTip(this.numericSentinelPort2, "The port number of the Sentinel Server");
            this.numericSentinelPort2.Value = new decimal(new int[] {
            4555,
            0,
            0,
            0});
            // 
            // textBoxSentinelHost2
            // 
            this.textBoxSentinelHost2.Enabled = false;
            this.textBoxSentinelHost2.Location = new System.Drawing.Point(155, 178);
            this.textBoxSentinelHost2.MaxLength = 255;
            this.textBoxSentinelHost2.Name = "textBoxSentinelHost2";
            this.textBoxSentinelHost2.Size = new System.Drawing.Size(155, 21);
            this.textBoxSentinelHost2.TabIndex = 8;
            this.toolTip.SetToolTip(this.textBoxSentinelHost2, "The host/IP address of the Sentinel Server");
            // 
            // numericSentinelGPSInterval
            // 
            this.numericSentinelGPSInterval.Enabled = false;
            this.numericSentinelGPSInterval.Location = new System.Drawing.Point(155, 276);
            this.numericSentinelGPSInterval.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericSentinelGPSInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericSentinelGPSInterval.Name = "numericSentinelGPSInterval";
            this.numericSentinelGPSInterval.Size = new System.Drawing.Size(59, 21);
            this.numericSentinelGPSInterval.TabIndex = 12;
            this.toolTip.SetToolTip(this.numericSentinelGPSInterval, "The number of seconds interval between GPS updates");
            this.numericSentinelGPSInterval.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
            // 
            // numericTitanPort
            // 
            this.numericTitanPort.Enabled = false;
            this.numericTitanPort.Location = new System.Drawing.Point(118, 65);
            this.numericTitanPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericTitanPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericTitanPort.Name = "numericTitanPort";
            this.numericTitanPort.Size = new System.Drawing.Size(59, 21);
            this.numericTitanPort.TabIndex = 2;
            this.toolTip.SetToolTip(this.numericTitanPort, "Titan Alarm Panel interface TCP port number");
            this.numericTitanPort.Value = new decimal(new int[] {
            4556,
            0,
            0,
            0});
            // 
            // textBoxIcomplyName
            // 
            this.textBoxIcomplyName.Enabled = false;
            this.textBoxIcomplyName.Location = new System.Drawing.Point(155, 64);
            this.textBoxIcomplyName.MaxLength = 255;
            this.textBoxIcomplyName.Name = "textBoxIcomplyName";
            this.textBoxIcomplyName.Size = new System.Drawing.Size(155, 21);
            this.textBoxIcomplyName.TabIndex = 2;
            this.textBoxIcomplyName.Text = "localhost";
            this.toolTip.SetToolTip(this.textBoxIcomplyName, "The name of this streaming server for 3rd party GPS");
            // 
            // numericIcomplyPort
            // 
            this.numericIcomplyPort.Enabled = false;
            this.numericIcomplyPort.Location = new System.Drawing.Point(155, 125);
            this.numericIcomplyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericIcomplyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericIcomplyPort.Name = "numericIcomplyPort";
            this.numericIcomplyPort.Size = new System.Drawing.Size(59, 21);
            this.numericIcomplyPort.TabIndex = 6;
            this.toolTip.SetToolTip(this.numericIcomplyPort, "The port number on which to forward GPS data");
            this.numericIcomplyPort.Value = new decimal(new int[] {
            12000,
            0,
            0,
            0});
            // 
            // textBoxIcomplyHost
            // 
            this.textBoxIcomplyHost.Enabled = false;
            this.textBoxIcomplyHost.Location = new System.Drawing.Point(155, 94);
            this.textBoxIcomplyHost.MaxLength = 255;
            this.textBoxIcomplyHost.Name = "textBoxIcomplyHost";
            this.textBoxIcomplyHost.Size = new System.Drawing.Size(155, 21);
            this.textBoxIcomplyHost.TabIndex = 4;
            this.textBoxIcomplyHost.Text = "127.0.0.1";
            this.toolTip.SetToolTip(this.textBoxIcomplyHost, "The host/IP address to forward GPS data");
            // 
            // numericVProxyMulticastport
            // 
            this.numericVProxyMulticastport.Enabled = false;
            this.numericVProxyMulticastport.Location = new System.Drawing.Point(155, 95);
            this.numericVProxyMulticastport.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericVProxyMulticastport.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericVProxyMulticastport.Name = "numericVProxyMulticastport";
            this.numericVProxyMulticastport.Size = new System.Drawing.Size(59, 21);
            this.numericVProxyMulticastport.TabIndex = 4;
            this.toolTip.SetToolTip(this.numericVProxyMulticastport, "The Multicast port for Vproxy discovery");
            this.numericVProxyMulticastport.Value = new decimal(new int[] {
            4444,
            0,
            0,
            0});
            // 
            // textBoxVProxyMulticastAddress
            // 
            this.textBoxVProxyMulticastAddress.Enabled = false;
            this.textBoxVProxyMulticastAddress.Location = new System.Drawing.Point(155, 64);
            this.textBoxVProxyMulticastAddress.MaxLength = 255;
            this.textBoxVProxyMulticastAddress.Name = "textBoxVProxyMulticastAddress";
            this.textBoxVProxyMulticastAddress.Size = new System.Drawing.Size(155, 21);
            this.textBoxVProxyMulticastAddress.TabIndex = 2;
            this.textBoxVProxyMulticastAddress.Text = "239.1.2.3";
            this.toolTip.SetToolTip(this.textBoxVProxyMulticastAddress, "The Multicast IP address for Vproxy discovery");
            // 
            // numericTelnetPort
            // 
            this.numericTelnetPort.Enabled = false;
            this.numericTelnetPort.Location = new System.Drawing.Point(118, 65);
            this.numericTelnetPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericTelnetPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericTelnetPort.Name = "numericTelnetPort";
            this.numericTelnetPort.Size = new System.Drawing.Size(59, 21);
            this.numericTelnetPort.TabIndex = 2;
            this.toolTip.SetToolTip(this.numericTelnetPort, "Enable Telnet Interface");
            this.numericTelnetPort.Value = new decimal(new int[] {
            23,
            0,
            0,
            0});
            // 
            // groupBoxAlertServer
            // 
            this.groupBoxAlertServer.Controls.Add(this.labelAlertServerSeconds);
            this.groupBoxAlertServer.Controls.Add(this.labelAlertServerTimeout);
            this.groupBoxAlertServer.Controls.Add(this.numericAlertServerTimeout);
            this.groupBoxAlertServer.Controls.Add(this.checkBoxAlertServer);
            this.groupBoxAlertServer.Controls.Add(this.labelAlertServerPort);
            this.groupBoxAlertServer.Controls.Add(this.numericAlertServerPort);
            this.groupBoxAlertServer.Controls.Add(this.labelAlertServerHost);
            this.groupBoxAlertServer.Controls.Add(this.textBoxAlertServerHost);
            this.groupBoxAlertServer.Location = new System.Drawing.Point(734, 148);
            this.groupBoxAlertServer.Name = "groupBoxAlertServer";
            this.groupBoxAlertServer.Size = new System.Drawing.Size(400, 352);
            this.groupBoxAlertServer.TabIndex = 14;
            this.groupBoxAlertServer.TabStop = false;
            this.groupBoxAlertServer.Text = "Alert Server";
            // 
            // labelAlertServerSeconds
            // 
            this.labelAlertServerSeconds.AutoSize = true;
            this.labelAlertServerSeconds.Enabled = false;
            this.labelAlertServerSeconds.Location = new System.Drawing.Point(203, 131);
            this.labelAlertServerSeconds.Name = "labelAlertServerSeconds";
            this.labelAlertServerSeconds.Size = new System.Drawing.Size(47, 13);
            this.labelAlertServerSeconds.TabIndex = 7;
            this.labelAlertServerSeconds.Text = "Seconds";
            // 
            // labelAlertServerTimeout
            // 
            this.labelAlertServerTimeout.AutoSize = true;
            this.labelAlertServerTimeout.Enabled = false;
            this.labelAlertServerTimeout.Location = new System.Drawing.Point(47, 131);
            this.labelAlertServerTimeout.Name = "labelAlertServerTimeout";
            this.labelAlertServerTimeout.Size = new System.Drawing.Size(102, 13);
            this.labelAlertServerTimeout.TabIndex = 5;
            this.labelAlertServerTimeout.Text = "Connection Timeout";
            // 
            // checkBoxAlertServer
            // 
            this.checkBoxAlertServer.AutoSize = true;
            this.checkBoxAlertServer.Location = new System.Drawing.Point(18, 34);
            this.checkBoxAlertServer.Name = "checkBoxAlertServer";
            this.checkBoxAlertServer.Size = new System.Drawing.Size(214, 17);
            this.checkBoxAlertServer.TabIndex = 0;
            this.checkBoxAlertServer.Text = "Enable output to Melledor Alert Server";
            this.checkBoxAlertServer.UseVisualStyleBackColor = true;
            this.checkBoxAlertServer.CheckedChanged += new System.EventHandler(this.checkBoxAlertServer_CheckedChanged);
            // 
            // labelAlertServerPort
            // 
            this.labelAlertServerPort.AutoSize = true;
            this.labelAlertServerPort.Enabled = false;
            this.labelAlertServerPort.Location = new System.Drawing.Point(47, 97);
            this.labelAlertServerPort.Name = "labelAlertServerPort";
            this.labelAlertServerPort.Size = new System.Drawing.Size(27, 13);
            this.labelAlertServerPort.TabIndex = 3;
            this.labelAlertServerPort.Text = "Port";
            // 
            // labelAlertServerHost
            // 
            this.labelAlertServerHost.AutoSize = true;
            this.labelAlertServerHost.Enabled = false;
            this.labelAlertServerHost.Location = new System.Drawing.Point(47, 67);
            this.labelAlertServerHost.Name = "labelAlertServerHost";
            this.labelAlertServerHost.Size = new System.Drawing.Size(29, 13);
            this.labelAlertServerHost.TabIndex = 1;
            this.labelAlertServerHost.Text = "Host";
            // 
            // groupBoxPanoptech
            // 
            this.groupBoxPanoptech.Controls.Add(this.labelGPSName);
            this.groupBoxPanoptech.Controls.Add(this.textBoxGPSName);
            this.groupBoxPanoptech.Controls.Add(this.checkBoxGPSEnable);
            this.groupBoxPanoptech.Controls.Add(this.labelGPSPort);
            this.groupBoxPanoptech.Controls.Add(this.numericGPSPort);
            this.groupBoxPanoptech.Controls.Add(this.labelGPSHost);
            this.groupBoxPanoptech.Controls.Add(this.textBoxGPSHost);
            this.groupBoxPanoptech.Location = new System.Drawing.Point(716, 166);
            this.groupBoxPanoptech.Name = "groupBoxPanoptech";
            this.groupBoxPanoptech.Size = new System.Drawing.Size(400, 352);
            this.groupBoxPanoptech.TabIndex = 15;
            this.groupBoxPanoptech.TabStop = false;
            this.groupBoxPanoptech.Text = "Panoptech";
            // 
            // labelGPSName
            // 
            this.labelGPSName.AutoSize = true;
            this.labelGPSName.Enabled = false;
            this.labelGPSName.Location = new System.Drawing.Point(47, 67);
            this.labelGPSName.Name = "labelGPSName";
            this.labelGPSName.Size = new System.Drawing.Size(34, 13);
            this.labelGPSName.TabIndex = 1;
            this.labelGPSName.Text = "Name";
            // 
            // checkBoxGPSEnable
            // 
            this.checkBoxGPSEnable.AutoSize = true;
            this.checkBoxGPSEnable.Location = new System.Drawing.Point(18, 34);
            this.checkBoxGPSEnable.Name = "checkBoxGPSEnable";
            this.checkBoxGPSEnable.Size = new System.Drawing.Size(182, 17);
            this.checkBoxGPSEnable.TabIndex = 0;
            this.checkBoxGPSEnable.Text = "Enable output to Panoptech GPS";
            this.checkBoxGPSEnable.UseVisualStyleBackColor = true;
            this.checkBoxGPSEnable.CheckedChanged += new System.EventHandler(this.checkBoxGPSEnable_CheckedChanged);
            // 
            // labelGPSPort
            // 
            this.labelGPSPort.AutoSize = true;
            this.labelGPSPort.Enabled = false;
            this.labelGPSPort.Location = new System.Drawing.Point(47, 127);
            this.labelGPSPort.Name = "labelGPSPort";
            this.labelGPSPort.Size = new System.Drawing.Size(27, 13);
            this.labelGPSPort.TabIndex = 5;
            this.labelGPSPort.Text = "Port";
            // 
            // labelGPSHost
            // 
            this.labelGPSHost.AutoSize = true;
            this.labelGPSHost.Enabled = false;
            this.labelGPSHost.Location = new System.Drawing.Point(47, 97);
            this.labelGPSHost.Name = "labelGPSHost";
            this.labelGPSHost.Size = new System.Drawing.Size(29, 13);
            this.labelGPSHost.TabIndex = 3;
            this.labelGPSHost.Text = "Host";
            // 
            // groupBoxMode
            // 
            this.groupBoxMode.Controls.Add(this.label4);
            this.groupBoxMode.Controls.Add(this.comboBoxMode);
            this.groupBoxMode.Controls.Add(this.labelModePort);
            this.groupBoxMode.Controls.Add(this.numericModePort);
            this.groupBoxMode.Controls.Add(this.labelMode);
            this.groupBoxMode.Location = new System.Drawing.Point(770, 112);
            this.groupBoxMode.Name = "groupBoxMode";
            this.groupBoxMode.Size = new System.Drawing.Size(400, 352);
            this.groupBoxMode.TabIndex = 12;
            this.groupBoxMode.TabStop = false;
            this.groupBoxMode.Text = "Mode";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(18, 118);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(383, 63);
            this.label4.TabIndex = 4;
            this.label4.Text = resources.GetString("label4.Text");
            // 
            // comboBoxMode
            // 
            this.comboBoxMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxMode.FormattingEnabled = true;
            this.comboBoxMode.Location = new System.Drawing.Point(121, 35);
            this.comboBoxMode.Name = "comboBoxMode";
            this.comboBoxMode.Size = new System.Drawing.Size(121, 21);
            this.comboBoxMode.TabIndex = 1;
            this.comboBoxMode.SelectedIndexChanged += new System.EventHandler(this.comboBoxMode_SelectedIndexChanged);
            // 
            // labelModePort
            // 
            this.labelModePort.AutoSize = true;
            this.labelModePort.Location = new System.Drawing.Point(13, 68);
            this.labelModePort.Name = "labelModePort";
            this.labelModePort.Size = new System.Drawing.Size(49, 13);
            this.labelModePort.TabIndex = 2;
            this.labelModePort.Text = "Udp Port";
            // 
            // labelMode
            // 
            this.labelMode.AutoSize = true;
            this.labelMode.Location = new System.Drawing.Point(13, 38);
            this.labelMode.Name = "labelMode";
            this.labelMode.Size = new System.Drawing.Size(68, 13);
            this.labelMode.TabIndex = 0;
            this.labelMode.Text = "Server Mode";
            // 
            // groupBoxSentinel
            // 
            this.groupBoxSentinel.Controls.Add(this.labelSentinelGPSIntervalSeconds);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelGPSInterval);
            this.groupBoxSentinel.Controls.Add(this.numericSentinelGPSInterval);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelPort2);
            this.groupBoxSentinel.Controls.Add(this.numericSentinelPort2);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelHost2);
            this.groupBoxSentinel.Controls.Add(this.textBoxSentinelHost2);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelId);
            this.groupBoxSentinel.Controls.Add(this.textBoxSentinelId);
            this.groupBoxSentinel.Controls.Add(this.checkBoxSentinelEnabled);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelPort1);
            this.groupBoxSentinel.Controls.Add(this.numericSentinelPort1);
            this.groupBoxSentinel.Controls.Add(this.labelSentinelHost1);
            this.groupBoxSentinel.Controls.Add(this.textBoxSentinelHost1);
            this.groupBoxSentinel.Location = new System.Drawing.Point(698, 184);
            this.groupBoxSentinel.Name = "groupBoxSentinel";
            this.groupBoxSentinel.Size = new System.Drawing.Size(400, 352);
            this.groupBoxSentinel.TabIndex = 16;
            this.groupBoxSentinel.TabStop = false;
            this.groupBoxSentinel.Text = "Sentinel";
            this.groupBoxSentinel.Visible = false;
            // 
            // labelSentinelGPSIntervalSeconds
            // 
            this.labelSentinelGPSIntervalSeconds.AutoSize = true;
            this.labelSentinelGPSIntervalSeconds.Enabled = false;
            this.labelSentinelGPSIntervalSeconds.Location = new System.Drawing.Point(220, 278);
            this.labelSentinelGPSIntervalSeconds.Name = "labelSentinelGPSIntervalSeconds";
            this.labelSentinelGPSIntervalSeconds.Size = new System.Drawing.Size(46, 13);
            this.labelSentinelGPSIntervalSeconds.TabIndex = 13;
            this.labelSentinelGPSIntervalSeconds.Text = "seconds";
            // 
            // labelSentinelGPSInterval
            // 
            this.labelSentinelGPSInterval.AutoSize = true;
            this.labelSentinelGPSInterval.Enabled = false;
            this.labelSentinelGPSInterval.Location = new System.Drawing.Point(47, 278);
            this.labelSentinelGPSInterval.Name = "labelSentinelGPSInterval";
            this.labelSentinelGPSInterval.Size = new System.Drawing.Size(67, 13);
            this.labelSentinelGPSInterval.TabIndex = 11;
            this.labelSentinelGPSInterval.Text = "GPS Interval";
            // 
            // labelSentinelPort2
            // 
            this.labelSentinelPort2.AutoSize = true;
            this.labelSentinelPort2.Enabled = false;
            this.labelSentinelPort2.Location = new System.Drawing.Point(47, 211);
            this.labelSentinelPort2.Name = "labelSentinelPort2";
            this.labelSentinelPort2.Size = new System.Drawing.Size(27, 13);
            this.labelSentinelPort2.TabIndex = 9;
            this.labelSentinelPort2.Text = "Port";
            // 
            // labelSentinelHost2
            // 
            this.labelSentinelHost2.AutoSize = true;
            this.labelSentinelHost2.Enabled = false;
            this.labelSentinelHost2.Location = new System.Drawing.Point(47, 181);
            this.labelSentinelHost2.Name = "labelSentinelHost2";
            this.labelSentinelHost2.Size = new System.Drawing.Size(38, 13);
            this.labelSentinelHost2.TabIndex = 7;
            this.labelSentinelHost2.Text = "Host 2";
            // 
            // labelSentinelId
            // 
            this.labelSentinelId.AutoSize = true;
            this.labelSentinelId.Enabled = false;
            this.labelSentinelId.Location = new System.Drawing.Point(47, 67);
            this.labelSentinelId.Name = "labelSentinelId";
            this.labelSentinelId.Size = new System.Drawing.Size(93, 13);
            this.labelSentinelId.TabIndex = 1;
            this.labelSentinelId.Text = "Sentinel Server Id";
            // 
            // checkBoxSentinelEnabled
            // 
            this.checkBoxSentinelEnabled.AutoSize = true;
            this.checkBoxSentinelEnabled.Location = new System.Drawing.Point(18, 34);
            this.checkBoxSentinelEnabled.Name = "checkBoxSentinelEnabled";
            this.checkBoxSentinelEnabled.Size = new System.Drawing.Size(147, 17);
            this.checkBoxSentinelEnabled.TabIndex = 0;
            this.checkBoxSentinelEnabled.Text = "Enable output to Sentinel";
            this.checkBoxSentinelEnabled.UseVisualStyleBackColor = true;
            this.checkBoxSentinelEnabled.CheckedChanged += new System.EventHandler(this.checkBoxEnableSentinel_CheckedChanged);
            // 
            // labelSentinelPort1
            // 
            this.labelSentinelPort1.AutoSize = true;
            this.labelSentinelPort1.Enabled = false;
            this.labelSentinelPort1.Location = new System.Drawing.Point(47, 137);
            this.labelSentinelPort1.Name = "labelSentinelPort1";
            this.labelSentinelPort1.Size = new System.Drawing.Size(27, 13);
            this.labelSentinelPort1.TabIndex = 5;
            this.labelSentinelPort1.Text = "Port";
            // 
            // labelSentinelHost1
            // 
            this.labelSentinelHost1.AutoSize = true;
            this.labelSentinelHost1.Enabled = false;
            this.labelSentinelHost1.Location = new System.Drawing.Point(47, 107);
            this.labelSentinelHost1.Name = "labelSentinelHost1";
            this.labelSentinelHost1.Size = new System.Drawing.Size(38, 13);
            this.labelSentinelHost1.TabIndex = 3;
            this.labelSentinelHost1.Text = "Host 1";
            // 
            // panelPlaceHolder
            // 
            this.panelPlaceHolder.Location = new System.Drawing.Point(221, 37);
            this.panelPlaceHolder.Name = "panelPlaceHolder";
            this.panelPlaceHolder.Size = new System.Drawing.Size(594, 352);
            this.panelPlaceHolder.TabIndex = 2;
            this.panelPlaceHolder.Visible = false;
            // 
            // groupBoxIcomply
            // 
            this.groupBoxIcomply.Controls.Add(this.labelIcomplyName);
            this.groupBoxIcomply.Controls.Add(this.textBoxIcomplyName);
            this.groupBoxIcomply.Controls.Add(this.checkBoxIcomplyEnable);
            this.groupBoxIcomply.Controls.Add(this.labelIcomplyPort);
            this.groupBoxIcomply.Controls.Add(this.numericIcomplyPort);
            this.groupBoxIcomply.Controls.Add(this.labelIcomplyHost);
            this.groupBoxIcomply.Controls.Add(this.textBoxIcomplyHost);
            this.groupBoxIcomply.Location = new System.Drawing.Point(644, 238);
            this.groupBoxIcomply.Name = "groupBoxIcomply";
            this.groupBoxIcomply.Size = new System.Drawing.Size(400, 352);
            this.groupBoxIcomply.TabIndex = 19;
            this.groupBoxIcomply.TabStop = false;
            this.groupBoxIcomply.Text = "Encoder Status Server";
            // 
            // labelIcomplyName
            // 
            this.labelIcomplyName.AutoSize = true;
            this.labelIcomplyName.Enabled = false;
            this.labelIcomplyName.Location = new System.Drawing.Point(47, 67);
            this.labelIcomplyName.Name = "labelIcomplyName";
            this.labelIcomplyName.Size = new System.Drawing.Size(34, 13);
            this.labelIcomplyName.TabIndex = 1;
            this.labelIcomplyName.Text = "Name";
            // 
            // checkBoxIcomplyEnable
            // 
            this.checkBoxIcomplyEnable.AutoSize = true;
            this.checkBoxIcomplyEnable.Location = new System.Drawing.Point(18, 34);
            this.checkBoxIcomplyEnable.Name = "checkBoxIcomplyEnable";
            this.checkBoxIcomplyEnable.Size = new System.Drawing.Size(217, 17);
            this.checkBoxIcomplyEnable.TabIndex = 0;
            this.checkBoxIcomplyEnable.Text = "Enable output to Encoder Status Server";
            this.checkBoxIcomplyEnable.UseVisualStyleBackColor = true;
            this.checkBoxIcomplyEnable.CheckedChanged += new System.EventHandler(this.checkBoxIcomplyEnable_CheckedChanged);
            // 
            // labelIcomplyPort
            // 
            this.labelIcomplyPort.AutoSize = true;
            this.labelIcomplyPort.Enabled = false;
            this.labelIcomplyPort.Location = new System.Drawing.Point(47, 127);
            this.labelIcomplyPort.Name = "labelIcomplyPort";
            this.labelIcomplyPort.Size = new System.Drawing.Size(27, 13);
            this.labelIcomplyPort.TabIndex = 5;
            this.labelIcomplyPort.Text = "Port";
            // 
            // labelIcomplyHost
            // 
            this.labelIcomplyHost.AutoSize = true;
            this.labelIcomplyHost.Enabled = false;
            this.labelIcomplyHost.Location = new System.Drawing.Point(47, 97);
            this.labelIcomplyHost.Name = "labelIcomplyHost";
            this.labelIcomplyHost.Size = new System.Drawing.Size(29, 13);
            this.labelIcomplyHost.TabIndex = 3;
            this.labelIcomplyHost.Text = "Host";
            // 
            // groupBoxGPS2TCP
            // 
            this.groupBoxGPS2TCP.Controls.Add(this.checkBoxGPS2TCPEnabled);
            this.groupBoxGPS2TCP.Location = new System.Drawing.Point(680, 202);
            this.groupBoxGPS2TCP.Name = "groupBoxGPS2TCP";
            this.groupBoxGPS2TCP.Size = new System.Drawing.Size(400, 352);
            this.groupBoxGPS2TCP.TabIndex = 17;
            this.groupBoxGPS2TCP.TabStop = false;
            this.groupBoxGPS2TCP.Text = "GPS2TCP";
            // 
            // checkBoxGPS2TCPEnabled
            // 
            this.checkBoxGPS2TCPEnabled.AutoSize = true;
            this.checkBoxGPS2TCPEnabled.Location = new System.Drawing.Point(18, 34);
            this.checkBoxGPS2TCPEnabled.Name = "checkBoxGPS2TCPEnabled";
            this.checkBoxGPS2TCPEnabled.Size = new System.Drawing.Size(150, 17);
            this.checkBoxGPS2TCPEnabled.TabIndex = 0;
            this.checkBoxGPS2TCPEnabled.Text = "Enable GPS output to TCP";
            this.checkBoxGPS2TCPEnabled.UseVisualStyleBackColor = true;
            // 
            // groupBoxTitan
            // 
            this.groupBoxTitan.Controls.Add(this.checkBoxTitanEnabled);
            this.groupBoxTitan.Controls.Add(this.labelTitanPort);
            this.groupBoxTitan.Controls.Add(this.numericTitanPort);
            this.groupBoxTitan.Location = new System.Drawing.Point(662, 220);
            this.groupBoxTitan.Name = "groupBoxTitan";
            this.groupBoxTitan.Size = new System.Drawing.Size(400, 352);
            this.groupBoxTitan.TabIndex = 18;
            this.groupBoxTitan.TabStop = false;
            this.groupBoxTitan.Text = "Titan Alarm Panel";
            // 
            // checkBoxTitanEnabled
            // 
            this.checkBoxTitanEnabled.AutoSize = true;
            this.checkBoxTitanEnabled.Location = new System.Drawing.Point(18, 34);
            this.checkBoxTitanEnabled.Name = "checkBoxTitanEnabled";
            this.checkBoxTitanEnabled.Size = new System.Drawing.Size(192, 17);
            this.checkBoxTitanEnabled.TabIndex = 0;
            this.checkBoxTitanEnabled.Text = "Enable output to Titan Alarm Panel";
            this.checkBoxTitanEnabled.UseVisualStyleBackColor = true;
            this.checkBoxTitanEnabled.CheckedChanged += new System.EventHandler(this.checkBoxTitanEnabled_CheckedChanged);
            // 
            // labelTitanPort
            // 
            this.labelTitanPort.AutoSize = true;
            this.labelTitanPort.Enabled = false;
            this.labelTitanPort.Location = new System.Drawing.Point(47, 67);
            this.labelTitanPort.Name = "labelTitanPort";
            this.labelTitanPort.Size = new System.Drawing.Size(49, 13);
            this.labelTitanPort.TabIndex = 1;
            this.labelTitanPort.Text = "TCP Port";
            // 
            // btnUninstallService
            // 
            this.btnUninstallService.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUninstallService.Enabled = false;
            this.btnUninstallService.Location = new System.Drawing.Point(221, 395);
            this.btnUninstallService.Name = "btnUninstallService";
            this.btnUninstallService.Size = new System.Drawing.Size(101, 23);
            this.btnUninstallService.TabIndex = 3;
            this.btnUninstallService.Text = "Uninstall Service";
            this.btnUninstallService.UseVisualStyleBackColor = true;
            this.btnUninstallService.Visible = false;
            this.btnUninstallService.Click += new System.EventHandler(this.btnUninstallService_Click);
            // 
            // groupBoxVProxy
            // 
            this.groupBoxVProxy.Controls.Add(this.checkBoxVProxyMulticast);
            this.groupBoxVProxy.Controls.Add(this.labelVProxyMulticastPort);
            this.groupBoxVProxy.Controls.Add(this.numericVProxyMulticastport);
            this.groupBoxVProxy.Controls.Add(this.labelVProxyMulticastAddress);
            this.groupBoxVProxy.Controls.Add(this.textBoxVProxyMulticastAddress);
            this.groupBoxVProxy.Location = new System.Drawing.Point(752, 130);
            this.groupBoxVProxy.Name = "groupBoxVProxy";
            this.groupBoxVProxy.Size = new System.Drawing.Size(400, 352);
            this.groupBoxVProxy.TabIndex = 13;
            this.groupBoxVProxy.TabStop = false;
            this.groupBoxVProxy.Text = "VProxy";
            // 
            // checkBoxVProxyMulticast
            // 
            this.checkBoxVProxyMulticast.AutoSize = true;
            this.checkBoxVProxyMulticast.Location = new System.Drawing.Point(18, 34);
            this.checkBoxVProxyMulticast.Name = "checkBoxVProxyMulticast";
            this.checkBoxVProxyMulticast.Size = new System.Drawing.Size(189, 17);
            this.checkBoxVProxyMulticast.TabIndex = 0;
            this.checkBoxVProxyMulticast.Text = "Enable VProxy Multicast discovery";
            this.checkBoxVProxyMulticast.UseVisualStyleBackColor = true;
            this.checkBoxVProxyMulticast.CheckedChanged += new System.EventHandler(this.checkBoxVProxyMulticast_CheckedChanged);
            // 
            // labelVProxyMulticastPort
            // 
            this.labelVProxyMulticastPort.AutoSize = true;
            this.labelVProxyMulticastPort.Enabled = false;
            this.labelVProxyMulticastPort.Location = new System.Drawing.Point(47, 97);
            this.labelVProxyMulticastPort.Name = "labelVProxyMulticastPort";
            this.labelVProxyMulticastPort.Size = new System.Drawing.Size(72, 13);
            this.labelVProxyMulticastPort.TabIndex = 3;
            this.labelVProxyMulticastPort.Text = "Multicast Port";
            // 
            // labelVProxyMulticastAddress
            // 
            this.labelVProxyMulticastAddress.AutoSize = true;
            this.labelVProxyMulticastAddress.Enabled = false;
            this.labelVProxyMulticastAddress.Location = new System.Drawing.Point(47, 67);
            this.labelVProxyMulticastAddress.Name = "labelVProxyMulticastAddress";
            this.labelVProxyMulticastAddress.Size = new System.Drawing.Size(91, 13);
            this.labelVProxyMulticastAddress.TabIndex = 1;
            this.labelVProxyMulticastAddress.Text = "Multicast Address";
            // 
            // groupBoxTelnet
            // 
            this.groupBoxTelnet.Controls.Add(this.checkBoxTelnetRequireAuth);
            this.groupBoxTelnet.Controls.Add(this.checkBoxTelnetEnabled);
            this.groupBoxTelnet.Controls.Add(this.labelTelnetPort);
            this.groupBoxTelnet.Controls.Add(this.numericTelnetPort);
            this.groupBoxTelnet.Location = new System.Drawing.Point(629, 258);
            this.groupBoxTelnet.Name = "groupBoxTelnet";
            this.groupBoxTelnet.Size = new System.Drawing.Size(400, 352);
            this.groupBoxTelnet.TabIndex = 20;
            this.groupBoxTelnet.TabStop = false;
            this.groupBoxTelnet.Text = "Telnet";
            // 
            // checkBoxTelnetRequireAuth
            // 
            this.checkBoxTelnetRequireAuth.AutoSize = true;
            this.checkBoxTelnetRequireAuth.Enabled = false;
            this.checkBoxTelnetRequireAuth.Location = new System.Drawing.Point(50, 105);
            this.checkBoxTelnetRequireAuth.Name = "checkBoxTelnetRequireAuth";
            this.checkBoxTelnetRequireAuth.Size = new System.Drawing.Size(205, 17);
            this.checkBoxTelnetRequireAuth.TabIndex = 3;
            this.checkBoxTelnetRequireAuth.Text = "Authentication Required (admin user)";
            this.checkBoxTelnetRequireAuth.UseVisualStyleBackColor = true;
            // 
            // checkBoxTelnetEnabled
            // 
            this.checkBoxTelnetEnabled.AutoSize = true;
            this.checkBoxTelnetEnabled.Location = new System.Drawing.Point(18, 34);
            this.checkBoxTelnetEnabled.Name = "checkBoxTelnetEnabled";
            this.checkBoxTelnetEnabled.Size = new System.Drawing.Size(139, 17);
            this.checkBoxTelnetEnabled.TabIndex = 0;
            this.checkBoxTelnetEnabled.Text = "Enable Telnet Interface";
            this.checkBoxTelnetEnabled.UseVisualStyleBackColor = true;
            this.checkBoxTelnetEnabled.CheckedChanged += new System.EventHandler(this.checkBoxTelnetEnabled_CheckedChanged);
            // 
            // labelTelnetPort
            // 
            this.labelTelnetPort.AutoSize = true;
            this.labelTelnetPort.Enabled = false;
            this.labelTelnetPort.Location = new System.Drawing.Point(47, 67);
            this.labelTelnetPort.Name = "labelTelnetPort";
            this.labelTelnetPort.Size = new System.Drawing.Size(49, 13);
            this.labelTelnetPort.TabIndex = 1;
            this.labelTelnetPort.Text = "TCP Port";
            // 
            // groupBoxStreamEventSwitching
            // 
            this.groupBoxStreamEventSwitching.Controls.Add(this.btnStreamEventSwitchingDelete);
            this.groupBoxStreamEventSwitching.Controls.Add(this.btnStreamEventSwitchingEdit);
            this.groupBoxStreamEventSwitching.Controls.Add(this.btnStreamEventSwitchingAdd);
            this.groupBoxStreamEventSwitching.Controls.Add(this.dataGridViewStreamEventSwitching);
            this.groupBoxStreamEventSwitching.Location = new System.Drawing.Point(614, 275);
            this.groupBoxStreamEventSwitching.Name = "groupBoxStreamEventSwitching";
            this.groupBoxStreamEventSwitching.Size = new System.Drawing.Size(586, 352);
            this.groupBoxStreamEventSwitching.TabIndex = 21;
            this.groupBoxStreamEventSwitching.TabStop = false;
            this.groupBoxStreamEventSwitching.Text = "Stream Event Switching";
            // 
            // btnStreamEventSwitchingDelete
            // 
            this.btnStreamEventSwitchingDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStreamEventSwitchingDelete.Location = new System.Drawing.Point(209, 315);
            this.btnStreamEventSwitchingDelete.Name = "btnStreamEventSwitchingDelete";
            this.btnStreamEventSwitchingDelete.Size = new System.Drawing.Size(75, 23);
            this.btnStreamEventSwitchingDelete.TabIndex = 3;
            this.btnStreamEventSwitchingDelete.Text = "Delete";
            this.btnStreamEventSwitchingDelete.UseVisualStyleBackColor = true;
            this.btnStreamEventSwitchingDelete.Click += new System.EventHandler(this.btnStreamEventSwitchingDelete_Click);
            // 
            // btnStreamEventSwitchingEdit
            // 
            this.btnStreamEventSwitchingEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStreamEventSwitchingEdit.Location = new System.Drawing.Point(101, 315);
            this.btnStreamEventSwitchingEdit.Name = "btnStreamEventSwitchingEdit";
            this.btnStreamEventSwitchingEdit.Size = new System.Drawing.Size(75, 23);
            this.btnStreamEventSwitchingEdit.TabIndex = 2;
            this.btnStreamEventSwitchingEdit.Text = "Edit";
            this.btnStreamEventSwitchingEdit.UseVisualStyleBackColor = true;
            this.btnStreamEventSwitchingEdit.Click += new System.EventHandler(this.btnStreamEventSwitchingEdit_Click);
            // 
            // btnStreamEventSwitchingAdd
            // 
            this.btnStreamEventSwitchingAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStreamEventSwitchingAdd.Location = new System.Drawing.Point(13, 315);
            this.btnStreamEventSwitchingAdd.Name = "btnStreamEventSwitchingAdd";
            this.btnStreamEventSwitchingAdd.Size = new System.Drawing.Size(75, 23);
            this.btnStreamEventSwitchingAdd.TabIndex = 1;
            this.btnStreamEventSwitchingAdd.Text = "Add";
            this.btnStreamEventSwitchingAdd.UseVisualStyleBackColor = true;
            this.btnStreamEventSwitchingAdd.Click += new System.EventHandler(this.btnStreamEventSwitchingAdd_Click);
            // 
            // dataGridViewStreamEventSwitching
            // 
            this.dataGridViewStreamEventSwitching.AllowUserToAddRows = false;
            this.dataGridViewStreamEventSwitching.AllowUserToDeleteRows = false;
            this.dataGridViewStreamEventSwitching.AllowUserToOrderColumns = true;
            this.dataGridViewStreamEventSwitching.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewStreamEventSwitching.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.dataGridViewStreamEventSwitching.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewStreamEventSwitching.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.User,
            this.EventType,
            this.EventTypeDescription,
            this.SourceFilter,
            this.Filter,
            this.DataFilter,
            this.CameraToSwitchToEnabled,
            this.CameraToSwitchTo,
            this.CameraToSwitchToDescription,
            this.ProfileSwitchEnabled,
            this.Profile,
            this.ProfileToSwitchToDescription});
            this.dataGridViewStreamEventSwitching.Location = new System.Drawing.Point(6, 23);
            this.dataGridViewStreamEventSwitching.MultiSelect = false;
            this.dataGridViewStreamEventSwitching.Name = "dataGridViewStreamEventSwitching";
            this.dataGridViewStreamEventSwitching.RowHeadersVisible = false;
            this.dataGridViewStreamEventSwitching.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewStreamEventSwitching.Size = new System.Drawing.Size(574, 276);
            this.dataGridViewStreamEventSwitching.TabIndex = 0;
            // 
            // User
            // 
            this.User.DataPropertyName = "User";
            this.User.HeaderText = "User";
            this.User.Name = "User";
            this.User.ReadOnly = true;
            this.User.Width = 115;
            // 
            // EventType
            // 
            this.EventType.DataPropertyName = "EventType";
            this.EventType.HeaderText = "Event Type";
            this.EventType.Name = "EventType";
            this.EventType.ReadOnly = true;
            this.EventType.Visible = false;
            this.EventType.Width = 105;
            // 
            // EventTypeDescription
            // 
            this.EventTypeDescription.DataPropertyName = "EventTypeDescription";
            this.EventTypeDescription.HeaderText = "Event Type";
            this.EventTypeDescription.Name = "EventTypeDescription";
            this.EventTypeDescription.ReadOnly = true;
            // 
            // SourceFilter
            // 
            this.SourceFilter.DataPropertyName = "SourceFilter";
            this.SourceFilter.HeaderText = "Source Filter";
            this.SourceFilter.Name = "SourceFilter";
            this.SourceFilter.ReadOnly = true;
            this.SourceFilter.Width = 60;
            // 
            // Filter
            // 
            this.Filter.DataPropertyName = "InformationFilter";
            this.Filter.HeaderText = "Information Filter";
            this.Filter.Name = "Filter";
            this.Filter.ReadOnly = true;
            this.Filter.Width = 130;
            // 
            // DataFilter
            // 
            this.DataFilter.DataPropertyName = "DataFilter";
            this.DataFilter.HeaderText = "Data Filter";
            this.DataFilter.Name = "DataFilter";
            this.DataFilter.Width = 50;
            // 
            // CameraToSwitchToEnabled
            // 
            this.CameraToSwitchToEnabled.DataPropertyName = "CameraSwitchEnabled";
            this.CameraToSwitchToEnabled.HeaderText = "Camera Switch Enabled";
            this.CameraToSwitchToEnabled.Name = "CameraToSwitchToEnabled";
            this.CameraToSwitchToEnabled.ReadOnly = true;
            this.CameraToSwitchToEnabled.Visible = false;
            // 
            // CameraToSwitchTo
            // 
            this.CameraToSwitchTo.DataPropertyName = "CameraToSwitchTo";
            this.CameraToSwitchTo.HeaderText = "Camera";
            this.CameraToSwitchTo.Name = "CameraToSwitchTo";
            this.CameraToSwitchTo.ReadOnly = true;
            this.CameraToSwitchTo.Visible = false;
            this.CameraToSwitchTo.Width = 80;
            // 
            // CameraToSwitchToDescription
            // 
            this.CameraToSwitchToDescription.DataPropertyName = "CameraToSwitchToDescription";
            this.CameraToSwitchToDescription.HeaderText = "Camera";
            this.CameraToSwitchToDescription.Name = "CameraToSwitchToDescription";
            this.CameraToSwitchToDescription.ReadOnly = true;
            this.CameraToSwitchToDescription.Width = 50;
            // 
            // ProfileSwitchEnabled
            // 
            this.ProfileSwitchEnabled.DataPropertyName = "ProfileSwitchEnabled";
            this.ProfileSwitchEnabled.HeaderText = "Profile Switch Enabled";
            this.ProfileSwitchEnabled.Name = "ProfileSwitchEnabled";
            this.ProfileSwitchEnabled.ReadOnly = true;
            this.ProfileSwitchEnabled.Visible = false;
            // 
            // Profile
            // 
            this.Profile.DataPropertyName = "ProfileToSwitchTo";
            this.Profile.HeaderText = "Profile";
            this.Profile.Name = "Profile";
            this.Profile.ReadOnly = true;
            this.Profile.Visible = false;
            this.Profile.Width = 50;
            // 
            // ProfileToSwitchToDescription
            // 
            this.ProfileToSwitchToDescription.DataPropertyName = "ProfileToSwitchToDescription";
            this.ProfileToSwitchToDescription.HeaderText = "Profile";
            this.ProfileToSwitchToDescription.Name = "ProfileToSwitchToDescription";
            this.ProfileToSwitchToDescription.ReadOnly = true;
            this.ProfileToSwitchToDescription.Width = 50;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1360, 449);
            this.Controls.Add(this.groupBoxCertificate);
            this.Controls.Add(this.groupBoxPorts);
            this.Controls.Add(this.groupBoxEmail);
            this.Controls.Add(this.groupBoxGeneral);
            this.Controls.Add(this.groupBoxStreamEventSwitching);
            this.Controls.Add(this.groupBoxTelnet);
            this.Controls.Add(this.groupBoxIcomply);
            this.Controls.Add(this.groupBoxTitan);
            this.Controls.Add(this.groupBoxGPS2TCP);
            this.Controls.Add(this.groupBoxSentinel);
            this.Controls.Add(this.groupBoxPanoptech);
            this.Controls.Add(this.groupBoxAlertServer);
            this.Controls.Add(this.groupBoxVProxy);
            this.Controls.Add(this.groupBoxMode);
            this.Controls.Add(this.groupBoxPlayer);
            this.Controls.Add(this.groupBoxEncoder);
            this.Controls.Add(this.btnUninstallService);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.panelPlaceHolder);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(840, 488);
            this.Name = "FormMain";
            this.Text = "Streaming Server Configuration";
            this.Load += new System.EventHandler(this.FormMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericPlayerPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericPlayerSecurePort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderSecurePort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEncoderTimeoutSeconds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericReportFrequencySeconds)).EndInit();
            this.groupBoxGeneral.ResumeLayout(false);
            this.groupBoxGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDailyTrace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericActivityLogDays)).EndInit();
            this.groupBoxPlayer.ResumeLayout(false);
            this.groupBoxPlayer.PerformLayout();
            this.groupBoxEncoder.ResumeLayout(false);
            this.groupBoxEncoder.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericReportFrequencyStreamingSeconds)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxMessageSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmailDisconnectThreshold)).EndInit();
            this.groupBoxEmail.ResumeLayout(false);
            this.groupBoxEmail.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericMaxDailyNotifications)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericEmailPort)).EndInit();
            this.groupBoxCertificate.ResumeLayout(false);
            this.groupBoxCertificate.PerformLayout();
            this.groupBoxPorts.ResumeLayout(false);
            this.groupBoxPorts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWCFBindingPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericReplicationUDPBroadcast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertServerPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericAlertServerTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericGPSPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericModePort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelPort1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelPort2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericSentinelGPSInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTitanPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericIcomplyPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericVProxyMulticastport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericTelnetPort)).EndInit();
            this.groupBoxAlertServer.ResumeLayout(false);
            this.groupBoxAlertServer.PerformLayout();
            this.groupBoxPanoptech.ResumeLayout(false);
            this.groupBoxPanoptech.PerformLayout();
            this.groupBoxMode.ResumeLayout(false);
            this.groupBoxMode.PerformLayout();
            this.groupBoxSentinel.ResumeLayout(false);
            this.groupBoxSentinel.PerformLayout();
            this.groupBoxIcomply.ResumeLayout(false);
            this.groupBoxIcomply.PerformLayout();
            this.groupBoxGPS2TCP.ResumeLayout(false);
            this.groupBoxGPS2TCP.PerformLayout();
            this.groupBoxTitan.ResumeLayout(false);
            this.groupBoxTitan.PerformLayout();
            this.groupBoxVProxy.ResumeLayout(false);
            this.groupBoxVProxy.PerformLayout();
            this.groupBoxTelnet.ResumeLayout(false);
            this.groupBoxTelnet.PerformLayout();
            this.groupBoxStreamEventSwitching.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewStreamEventSwitching)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
	}
}
