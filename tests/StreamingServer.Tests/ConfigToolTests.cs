/*
 * Drives the configuration tool's main form against a private copy of the service's config file.
 * Each test writes settings through ServerSettings, opens FormMain on that file, works its
 * controls and presses OK, then reads the file back with a fresh ServerSettings. Modal dialogs and
 * message boxes that the form opens are answered by Answer: its Application.Idle handler finds the
 * modal form, fills it and closes it from inside the modal loop. That handler is kept in a static
 * field so Dispose can detach it, and Dispose also deletes the temporary file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Melledor.StreamingServer;
using Melledor.StreamingServer.Comms.Common.VB20;
using Melledor.StreamingServer.Properties;
using StreamingServerConfig;
using Xunit;
using ToolSettings = StreamingServerConfig.ServerSettings;

namespace StreamingServer.Tests
{
    /// <summary>
    /// The configuration tool's form under Mono's WinForms: needs a display (run under xvfb-run).
    /// </summary>
    public class ConfigToolTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so the constructor copies over it with overwrite
        /// set. Each test gets its own file, and its saves go there.
        /// </summary>
        private readonly string _path = Path.GetTempFileName();
        /// <summary>
        /// Static so Dispose can detach a handler that never found a dialog, which would otherwise
        /// keep firing in the next test's message loops.
        /// </summary>
        private static EventHandler _idle;

        public ConfigToolTests()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingServerService.exe.config"), _path, true);
        }

        public void Dispose()
        {
            File.Delete(_path);
            Application.Idle -= _idle;
        }

        private FormMain Open()
        {
            FormMain form = new FormMain { SettingsPath = _path };
            form.Show();
            return form;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Find also searches nested containers. A name that matches nothing fails here with an
            // index exception, and when several controls match, the first one is taken.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary> Shows a page of the tool and clicks one of its buttons. </summary>
        private static void Click(FormMain form, int page, string button)
        {
            // Selecting a list item switches the form to that page. The tests use 0 for the ports
            // page, 2 for certificates, 5 for client applications and 15 for stream events.
            Get<ListView>(form, "listView1").Items[page].Selected = true;
            Get<Button>(form, button).PerformClick();
        }

        private static string Error(FormMain form, string name)
        {
            // errorProvider is private, so it is read by reflection. GetError gives an empty
            // string for a control without an error, which is what the tests compare against.
            ErrorProvider errors = (ErrorProvider)typeof(FormMain).GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            return errors.GetError(Get<Control>(form, name));
        }

        /// <summary>
        /// Fills the dialog (or message box) that open makes the tool show, and presses its OK. A failure while filling
        /// closes the dialog, so Mono's modal loop ends normally, and is thrown once the dialog is gone.
        /// </summary>
        private static void Answer(Action<Form> fill, Action open)
        {
            ExceptionDispatchInfo failure = null;
            _idle = (sender, e) =>
            {
                // Runs on every idle pass of whichever loop is pumping, including the modal loop
                // that open starts. Modal is true only for a form shown with ShowDialog, so the
                // main form is passed over until the dialog appears.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    // Detached before fill runs, so one handler answers one dialog. A further
                    // dialog opened by fill itself is not answered.
                    Application.Idle -= _idle;
                    try
                    {
                        fill(dialog);
                        // Setting DialogResult on a modal form ends its ShowDialog loop, so open
                        // returns once this handler finishes.
                        dialog.DialogResult = DialogResult.OK;
                    }
                    catch (Exception ex)
                    {
                        // Capture keeps the original stack trace. The Cancel result still closes
                        // the dialog, so open can return and the failure is rethrown at the end.
                        failure = ExceptionDispatchInfo.Capture(ex);
                        dialog.DialogResult = DialogResult.Cancel;
                    }
                }
            };
            Application.Idle += _idle;
            open();
            // Null when fill succeeded or when no dialog appeared. In the second case the handler
            // stays attached until Dispose.
            failure?.Throw();
        }

        [Fact]
        public void FormLoadsAndSavesEverySetting()
        {
            // Each entry pairs a control name with the ServerSettings property it edits, written
            // as control=property. Splitting on spaces gives one string per pair.
            string[] rows = ("textBoxMainWindowTitle=MainFormTitle checkBoxSortStreams=SortStreams checkBoxUseUTCTime=UseServerUTCTime checkBoxNoDelay=NoDelay "
                + "textBoxDefaultChannelName=DefaultChannelName numericActivityLogDays=ActivityLogDays numericUpDownDailyTrace=DailyTraceSwitch "
                + "chkLoginRequired=IsLogonRequired chkReplicationEnabled=ReplicationActive textBoxEmailServer=EmailHost numericEmailPort=EmailPort "
                + "checkBoxEmailSSL=EmailSSL textBoxEmailUser=EmailUser textBoxEmailPass=EmailPass textBoxEmailFrom=EmailFrom textBoxEmailTo=ErrorEmail "
                + "numericEmailDisconnectThreshold=EmailDisconnectThreshold numericMaxDailyNotifications=MaxDailyEmailsPerStream checkBoxTLS11=AllowTLS11 "
                + "checkBoxTLS12=AllowTLS12 numericPlayerPort=PlayerPort numericPlayerSecurePort=PlayerSecurePort numericEncoderPort=EncoderPort "
                + "numericEncoderSecurePort=EncoderSecurePort checkBoxEncoderUdp=EncoderUdpEnable numericReplicationUDPBroadcast=ServerBroadcastPort "
                + "numericWCFBindingPort=WCFBindingAddressPort numericEncoderTimeoutSeconds=EncoderTimeoutSeconds numericReportFrequencySeconds=ReportFrequencySeconds "
                + "numericReportFrequencyStreamingSeconds=ReportFrequencyStreamingSeconds checkBoxMonitorEncoderBitrate=MonitorEncoderBitrate "
                + "checkBoxLogEncoderTraffic=LogEncoderTraffic numericMaxMessageSize=MaxMessageSizeMB checkBoxPlayerLogs=PlayerLogs "
                + "checkBoxShowPlayerLicences=ShowClientLicences comboBoxMode=ServerMode numericModePort=ServerModeUdpPort checkBoxAlertServer=AlertServerEnable "
                + "textBoxAlertServerHost=AlertServerHost numericAlertServerPort=AlertServerPort numericAlertServerTimeout=AlertServerTimeout "
                + "checkBoxIcomplyEnable=IcomplyEnable textBoxIcomplyName=IcomplyServerId textBoxIcomplyHost=IcomplyHost numericIcomplyPort=IcomplyPort "
                + "checkBoxGPS2TCPEnabled=GPS2TCPEnable checkBoxGPSEnable=GPSForwardEnable textBoxGPSName=GPSForwardServerId textBoxGPSHost=GPSForwardHost "
                + "numericGPSPort=GPSForwardPort checkBoxSentinelEnabled=SentinelEnable textBoxSentinelId=SentinelServerId textBoxSentinelHost1=SentinelHost1 "
                + "numericSentinelPort1=SentinelPort1 textBoxSentinelHost2=SentinelHost2 numericSentinelPort2=SentinelPort2 numericSentinelGPSInterval=SentinelGPSInterval "
                + "checkBoxTelnetEnabled=TelnetEnabled numericTelnetPort=TelnetPort checkBoxTelnetRequireAuth=TelnetAuth checkBoxTitanEnabled=TitanEnable "
                + "numericTitanPort=TitanPort checkBoxVProxyMulticast=VProxyMulticastEnabled textBoxVProxyMulticastAddress=VProxyMulticastAddress "
                + "numericVProxyMulticastport=VProxyMulticastPort").Split(' ');
            // Never shown. It only supplies each control's kind, Minimum and Maximum, so the
            // values can be worked out before the form under test exists.
            FormMain probe = new FormMain();
            // each row's value as the control shows it, and as the setting stores it; the two rounds swap every value
            Func<int, bool, object> shown = (i, swap) =>
            {
                Control control = probe.Controls.Find(rows[i].Split('=')[0], true)[0];
                NumericUpDown numeric = control as NumericUpDown;
                if (numeric != null)
                {
                    // The value stays strictly between Minimum and Maximum and differs between the
                    // two rounds. For a 0..65535 control at row 20: 1 + 140 % 65534 = 141 in the
                    // first round and 142 in the second.
                    return (int)(numeric.Minimum + 1 + (i * 7 + (swap ? 1 : 0)) % (numeric.Maximum - numeric.Minimum - 1));
                }
                // Check boxes alternate by row and flip in each round, because == binds tighter
                // than ^. Text boxes get their row string with True or False appended, for example
                // "textBoxEmailUser=EmailUserFalse".
                return control is CheckBox ? (object)(swap ^ i % 2 == 0) : control is ComboBox ? (swap ? "Slave" : "Master") : rows[i] + swap;
            };
            // EmailDisconnectThreshold, the only row ending in Threshold, is stored as 1000 times
            // what its control shows, so a shown 141 is saved as 141000.
            Func<int, bool, object> stored = (i, swap) => rows[i].EndsWith("Threshold") ? (int)shown(i, swap) * 1000 : shown(i, swap);

            // The first round loads values, edits them to the second round's values and checks the
            // save. The second round starts from those values and edits them back, so every
            // control is tested in both directions with two different values.
            foreach (bool swap in new[] { false, true })
            {
                ToolSettings settings = new ToolSettings(_path);
                for (int i = 0; i < rows.Length; i++)
                {
                    PropertyInfo property = typeof(ToolSettings).GetProperty(rows[i].Split('=')[1]);
                    // ChangeType converts the int, bool or string to the property's type, so one
                    // table serves every property.
                    property.SetValue(settings, Convert.ChangeType(stored(i, swap), property.PropertyType));
                }
                settings.Save();

                FormMain form = Open();
                for (int i = 0; i < rows.Length; i++)
                {
                    Control control = Get<Control>(form, rows[i].Split('=')[0]);
                    object value = control is NumericUpDown ? (int)((NumericUpDown)control).Value : control is CheckBox ? ((CheckBox)control).Checked
                        : control is ComboBox ? ((ComboBox)control).SelectedItem : control.Text;
                    // Checks the load: each control shows the value the file held.
                    Assert.Equal(shown(i, swap), value);
                    // Then writes the other round's value into the control, for the save check
                    // below.
                    if (control is NumericUpDown) ((NumericUpDown)control).Value = (int)shown(i, !swap);
                    else if (control is CheckBox) ((CheckBox)control).Checked = (bool)shown(i, !swap);
                    else if (control is ComboBox) ((ComboBox)control).SelectedItem = shown(i, !swap);
                    else control.Text = (string)shown(i, !swap);
                }
                // IsDisposed shows that OK was accepted and closed the form. A failed validation
                // leaves the form open, as the ports test checks.
                Get<Button>(form, "buttonOK").PerformClick();
                Assert.True(form.IsDisposed);

                settings = new ToolSettings(_path);
                foreach (int i in Enumerable.Range(0, rows.Length))
                {
                    // Compared as text, so the test's int, bool and string values match the stored
                    // values whatever type each property has.
                    Assert.Equal(stored(i, !swap).ToString(), typeof(ToolSettings).GetProperty(rows[i].Split('=')[1]).GetValue(settings).ToString());
                }
            }
        }

        [Fact]
        public void PortsAndConnectionTypesFollowTheRules()
        {
            FormMain form = Open();
            // Giving both listeners the same port must put an error on the encoder port. OK on
            // page 0 must then leave the form open with the ports group shown.
            Get<NumericUpDown>(form, "numericEncoderPort").Value = Get<NumericUpDown>(form, "numericPlayerPort").Value;
            Assert.NotEqual("", Error(form, "numericEncoderPort"));
            Click(form, 0, "buttonOK");
            Assert.False(form.IsDisposed);
            Assert.True(Get<GroupBox>(form, "groupBoxPorts").Visible);
            // With the clash removed, turning off the plain player port leaves player connections
            // with no type, which is an error. Choosing the secure port moves that error onto the
            // secure check box. The second half makes the same kind of choice pass once a
            // thumbprint is saved.
            Get<NumericUpDown>(form, "numericEncoderPort").Value = 8000;
            Get<CheckBox>(form, "checkBoxPlayerPort").Checked = false;
            Assert.NotEqual("", Error(form, "checkBoxPlayerPort"));
            Get<CheckBox>(form, "checkBoxPlayerSecurePort").Checked = true;
            Assert.Equal("", Error(form, "checkBoxPlayerPort"));
            Assert.NotEqual("", Error(form, "checkBoxPlayerSecurePort"));
            form.Close();

            // With thumbprint "00" saved, the secure choices are accepted. Both player boxes
            // checked saves Both, and the encoder's secure box alone saves SSL.
            ToolSettings settings = new ToolSettings(_path) { CertificateThumbprint = "00" };
            settings.Save();
            form = Open();
            Get<CheckBox>(form, "checkBoxPlayerSecurePort").Checked = true;
            Get<CheckBox>(form, "checkBoxEncoderSecurePort").Checked = true;
            Get<CheckBox>(form, "checkBoxEncoderPort").Checked = false;
            Click(form, 0, "buttonOK");
            Assert.True(form.IsDisposed);
            settings = new ToolSettings(_path);
            Assert.Equal(SocketType.Both, settings.PlayerConnections);
            Assert.Equal(SocketType.SSL, settings.EncoderConnections);
        }

        [Fact]
        public void CertificatePasswordIsStoredEncrypted()
        {
            // Checks only two things: the base64 of the plain text is absent from the file, and
            // loading gives the password back.
            ToolSettings settings = new ToolSettings(_path) { CertificatePassword = "pfx secret" };
            settings.Save();
            Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("pfx secret")), File.ReadAllText(_path));
            Assert.Equal("pfx secret", new ToolSettings(_path).CertificatePassword);
        }

        [Fact]
        public void ClientApplicationDialogSavesTheList()
        {
            FormMain form = Open();
            // The whitespace-only line is dropped from the saved list. OK on page 5 writes the
            // list to the file.
            Answer(dialog => Get<TextBox>(dialog, "textBoxNames").Lines = new[] { "Player A", " ", "Player B" }, () => Click(form, 5, "buttonEditClientAppNames"));
            Click(form, 5, "buttonOK");
            Assert.Equal(new[] { "Player A", "Player B" }, new ToolSettings(_path).ClientApplicationList);
        }

        [Fact]
        public void StreamEventDialogAddsEditsAndDeletes()
        {
            FormMain form = Open();
            // Adds alice with camera 2 and then carol. Row 0 is edited to bob, and the edit keeps
            // camera 2. Row 1 is deleted through a modal answered with nothing filled. That leaves
            // a single event.
            Answer(dialog =>
            {
                Get<TextBox>(dialog, "textBoxUser").Text = "alice";
                Get<CheckBox>(dialog, "checkBoxCamera").Checked = true;
                Get<NumericUpDown>(dialog, "numericCamera").Value = 2;
            }, () => Click(form, 15, "btnStreamEventSwitchingAdd"));
            Answer(dialog => Get<TextBox>(dialog, "textBoxUser").Text = "carol", () => Click(form, 15, "btnStreamEventSwitchingAdd"));
            DataGridView grid = Get<DataGridView>(form, "dataGridViewStreamEventSwitching");
            // CurrentCell picks the row that Edit and Delete act on. The test relies on rows
            // keeping the order in which they were added.
            grid.CurrentCell = grid.Rows[0].Cells["User"];
            Answer(dialog => Get<TextBox>(dialog, "textBoxUser").Text = "bob", () => Click(form, 15, "btnStreamEventSwitchingEdit"));
            grid.CurrentCell = grid.Rows[1].Cells["User"];
            Answer(dialog => { }, () => Click(form, 15, "btnStreamEventSwitchingDelete"));
            Click(form, 15, "buttonOK");

            ToolSettings settings = new ToolSettings(_path);
            StreamEvent saved = settings.GetStreamEventList(settings.StreamEvents).Single();
            Assert.Equal("bob", saved.User);
            Assert.Equal("2", saved.CameraToSwitchToDescription);
        }

        [Fact]
        public void CertificateCreatedOrChosenIsSaved()
        {
            FormMain form = Open();
            // Creating the certificate shows its thumbprint and subject on page 2. The thumbprint
            // is read before the try block so that finally can find the certificate and remove it.
            Click(form, 2, "buttonCreateSelfSignedCert");
            string thumbprint = Get<Label>(form, "labelCertificateValue").Text;
            try
            {
                Assert.Equal(Environment.MachineName, Get<Label>(form, "labelIssuedToValue").Text);
                Click(form, 2, "buttonOK");
                Assert.Equal(thumbprint, new ToolSettings(_path).CertificateThumbprint);

                form = Open();
                CheckBox choose = Get<CheckBox>(form, "checkBoxSecureSockets");
                // Unchecking clears the chosen certificate. Checking again opens the chooser,
                // whose list items begin with the thumbprint.
                choose.Checked = false;
                Assert.Equal("", Get<Label>(form, "labelCertificateValue").Text);
                Answer(dialog =>
                {
                    ListBox list = Get<ListBox>(dialog, "listBoxCertificates");
                    list.SelectedItem = list.Items.Cast<string>().First(item => item.StartsWith(thumbprint));
                }, () => choose.Checked = true);
                Click(form, 2, "buttonOK");
                Assert.Equal(thumbprint, new ToolSettings(_path).CertificateThumbprint);

                // the server, set for SSL, finds the certificate with its private key
                Settings.Default["CertificateThumbprint"] = thumbprint;
                Settings.Default["PlayerConnections"] = SocketType.SSL;
                Assert.True(Melledor.StreamingServer.Program.InitialiseCertificate());
            }
            finally
            {
                // Runs even when an assertion fails. It resets the server settings and removes the
                // test certificate and its key from the LocalMachine My store.
                Settings.Default["CertificateThumbprint"] = "";
                Settings.Default["PlayerConnections"] = SocketType.Standard;
                X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                {
                    store.Remove(certificate);
                    // With PersistKeyInCsp false, Clear deletes the key from the container that
                    // MonoKeyContainer names for this certificate, instead of leaving it stored.
                    new RSACryptoServiceProvider(FormMain.MonoKeyContainer(certificate)) { PersistKeyInCsp = false }.Clear();
                }
                store.Close();
            }
        }
    }
}
