/*
 * Hosts the tray-resident control window for a fiscal-device web-socket server. The window loads
 * connection and folder settings into its text boxes, builds and starts a Core.WebServer from
 * them, and runs one-off device actions (Z report plus upload, title change, registration) on
 * button clicks. Server state lives in _webServer: StartSever replaces it with a fresh,
 * initialized instance, StopServer_Click stops it on demand, and it is disposed when the window
 * closes. Status lines, action errors and server messages are appended to the Log text box. A
 * setup or start failure instead hides the window and tray icon and opens ErrorWindow, whose
 * closing ends the application.
 */
using DallaDex;
using Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using Forms = System.Windows.Forms;
using BrameVex.Properties;

namespace BrameVex
{
    public partial class ErrorWindow : Window
    {
        /// <summary>
        /// Puts the error text into the Log box before MainWindowErrorOccurred shows the window
        /// modally.
        /// </summary>
        public ErrorWindow(String log)
        {
            InitializeComponent();
            Log.Text = log;
        }
        protected override void OnClosed(EventArgs e)
        {
            // Closing this window shuts the whole application down, so any error reported through
            // it ends the program.
            base.OnClosed(e);
            Application.Current.Shutdown();
        }

    }
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Assigning MainWindow runs the window's constructor, which loads settings and creates
            // the tray icon; nothing calls Show here.
            MainWindow = new MainWindow();

            // Launching with "autorun" as the first argument starts the server at once from the
            // loaded settings. Any exception goes to the error window, which ends the application
            // when closed.
            if (e.Args.Length > 0 && e.Args[0] == "autorun")
            {
                try
                {
                    ((MainWindow)MainWindow).StartSever();
                }
                catch (Exception i)
                {
                    ((MainWindow)MainWindow).MainWindowErrorOccurred(i.Message);
                }
            }
        }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Replaced by StartSever on each start; the instance built in the constructor has no
        /// message handler attached.
        /// </summary>
        private Core.WebServer _webServer;
        private readonly Forms.NotifyIcon _notifyIcon;
        /// <summary>
        /// Guards Dispose(bool) so the server and tray icon are released at most once.
        /// </summary>
        private bool disposed ;
        /// <summary>
        /// One message object is shared by every WebServer this window creates.
        /// </summary>
        private DorleZo100WebServerMessage _messageObject;

        public MainWindow()
        {
            try
            {
                InitializeComponent();
                // Settings load after InitializeComponent because they are written straight into
                // the named text boxes. Passing true allows one retry after missing entries are
                // created.
                InitializeFieldsFromConfig(true);
                _messageObject = new DorleZo100WebServerMessage();
                _webServer = new Core.WebServer(_messageObject);
                // Initialize is called without Start, so the server runs only after StartSever.
                _webServer.Initialize();

                Initialized += OnMainWindowInit;
                StateChanged += OnMainWindowStateChanged;

                // The tray icon is the way back to a hidden window: double-clicking it shows the
                // window again.
                _notifyIcon = new Forms.NotifyIcon
                {
                    Visible = true,
                    Icon = Properties.Resources.faye
                };
                _notifyIcon.DoubleClick += OnNotifyIconDblClick;
            }
            catch (Exception i)
            {
                // If anything above throws, _notifyIcon may still be null, which
                // MainWindowErrorOccurred checks before hiding it.
                MainWindowErrorOccurred(i.Message);
            }

        }
        //must be public to be accessed from app
        public void StartSever()
        {
                // When a folder is missing, nothing is stopped or replaced; CheckInput has already
                // written the reasons to the log.
                if (!CheckInput()) return;
                if (_webServer != null)
                {
                    // The current server is stopped before the form values are applied and a new
                    // one is built.
                    _webServer.Stop();
                }
                
                try
                {

                    var config = new ConfigurationWebSocket();
                    var fiscalDeviceConfig = new ConfigurationFiscalDevice();

                    config.Port = InputPort.Text;

                    config.LogsFolder = LogsFolder.Text;
                    fiscalDeviceConfig.FiscalDeviceFolder = FiscalDeviceFolder.Text;
                    fiscalDeviceConfig.BackUpPath = FiscalDeviceBackUpFolder.Text;
                    fiscalDeviceConfig.SerialNo = FiscalDeviceSerial.Text;
                    fiscalDeviceConfig.SetPortANDIP(FiscalDevicePort.Text, FiscalDeviceEthernet.Text);
                    fiscalDeviceConfig.Key = FiscalDeviceKey.Text;

                    // The new server is created after the configuration values are assigned. The
                    // display handler is attached before Start, so any message raised while
                    // starting is already handled.
                    _webServer = new Core.WebServer(_messageObject);
                    _webServer.Initialize();

                    _webServer.ServerDisplayMessageToScreen += OnServerMessageInterface;
                    _webServer.Start();

                    // Server settings stay locked while it runs, and StopServer_Click unlocks the
                    // same eight boxes. The upload boxes are not locked.
                    SetReadOnly(LogsFolder);
                    SetReadOnly(InputPort);
                    SetReadOnly(FiscalDeviceSerial);
                    SetReadOnly(FiscalDevicePort);
                    SetReadOnly(FiscalDeviceFolder);
                    SetReadOnly(FiscalDeviceBackUpFolder);
                    SetReadOnly(FiscalDeviceKey);
                    SetReadOnly(FiscalDeviceEthernet);
                }
                catch (Exception error)
                {
                    // A start failure goes to the error window, which ends the application when
                    // closed, rather than to the log.
                    MainWindowErrorOccurred(error.Message);
                }
        }

        public void MainWindowErrorOccurred(String message)
        {
            try
            {
                // Hiding is wrapped in try so that a failure there cannot stop the error window in
                // finally from opening.
                if (_notifyIcon != null)
                    _notifyIcon.Visible = false;
                Hide();
            }
            catch (Exception)
            {
                
            }
            finally
            {
                ErrorWindow errorWindow = new ErrorWindow(message);
                // ShowDialog blocks until the user closes the error window.
                errorWindow.ShowDialog();
            }
        }
        
        public void Dispose()
        {
            // Runs the managed clean-up and tells the garbage collector that no finalization is
            // needed for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, including the one from OnClosed after an explicit
            // Dispose.
            if (disposed)
                return;

            if (disposing)
            {
                // Free any other managed objects here.
                if (_webServer != null)
                {
                    _webServer.Dispose();
                }
                if (_notifyIcon != null)
                {
                    // The icon is hidden before disposal so that it leaves the tray at once.
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                }
            }

            disposed = true;
        }
        protected override void OnClosed(EventArgs e)
        {
            // Closing the window releases the server and the tray icon.
            Dispose();
            base.OnClosed(e);
        }

        /// <summary>
        /// Fills the text boxes from the two configuration objects. The upload boxes are loaded
        /// too, although StartSever does not read them.
        /// </summary>
        private void InitializeFieldsFromConfig(bool checkForMissingFields)
        {
            ConfigurationWebSocket config =null;
            ConfigurationFiscalDevice fiscalDeviceConfig = null;
            try
            {
                config = new ConfigurationWebSocket();
                fiscalDeviceConfig = new ConfigurationFiscalDevice();

                InputPort.Text = config.Port;

                LogsFolder.Text = config.LogsFolder;
                FiscalDeviceFolder.Text = fiscalDeviceConfig.FiscalDeviceFolder;
                FiscalDeviceBackUpFolder.Text = fiscalDeviceConfig.BackUpPath;
                FiscalDeviceSerial.Text = fiscalDeviceConfig.SerialNo;
                FiscalDevicePort.Text = fiscalDeviceConfig.Port;
                FiscalDeviceKey.Text = fiscalDeviceConfig.Key;
                FiscalDeviceEthernet.Text = fiscalDeviceConfig.IP;

                UploadKey.Text = fiscalDeviceConfig.UploadKey;
                UploadURL.Text = fiscalDeviceConfig.UploadURL;
                UploadPort.Text = fiscalDeviceConfig.UploadPort;
                UploadPass.Text = fiscalDeviceConfig.UploadPass;
            }
            catch (MissingConfigurationVariableException)
            {
                // The retry passes false, so a second missing entry is swallowed rather than
                // recursing again. Boxes filled before the exception keep their values.
                if (checkForMissingFields == true)
                {
                    DorleZo100Configurations.CreateMissingFields();
                    InitializeFieldsFromConfig(false);
                }
            }
            catch (Exception)
            {
                // Other errors propagate to the constructor, which reports them in the error
                // window.
                throw;
            }
        }

        private void StartServer_Click(object sender, RoutedEventArgs e)
        {
            StartSever();
        }
        private void StopServer_Click(object sender, RoutedEventArgs e)
        {
            // Stop is called only when the server reports the Active status; the boxes are
            // unlocked either way.
            if ((_webServer != null) && (_webServer.ServerStatus == (int)Core.WebServer.Status.Active))
            {
                _webServer.Stop();
            }
            UnsetReadOnly(LogsFolder);
            UnsetReadOnly(InputPort);
            UnsetReadOnly(FiscalDeviceSerial);
            UnsetReadOnly(FiscalDevicePort);
            UnsetReadOnly(FiscalDeviceFolder);
            UnsetReadOnly(FiscalDeviceBackUpFolder);
            UnsetReadOnly(FiscalDeviceKey);
            UnsetReadOnly(FiscalDeviceEthernet);
        }
        private void ServerInfo_Click(object sender, RoutedEventArgs e)
        {
            // Appends the server's own Info text, or a notice when there is no server, followed by
            // a separator line.
            if (_webServer != null)
                DisplayMessageToScreen(_webServer.Info() + "\n---");
            else
                DisplayMessageToScreen("Server Not Initialized\n---");
        }

        private void Z_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PegasusAction zAction;
                PegasusAction upAction;
                
                // The serial number is sent as bytes in the system default code page.
                byte[] sn = System.Text.Encoding.Default.GetBytes(FiscalDeviceSerial.Text);
                String URL = UploadURL.Text;
                // Upload settings are parsed before any device work. A blank or non-numeric upload
                // port makes Int16.Parse throw here, so no Z report is taken, and the catch writes
                // the parse error to the log.
                Int16 Port = Int16.Parse(UploadPort.Text);
                String PW = UploadPass.Text;

                if (!FiscalDevicePort.Text.Equals(""))
                {
                    zAction = new ZAction((byte)Int16.Parse(FiscalDevicePort.Text), sn);
                }
                else if (!FiscalDeviceEthernet.Text.Equals(""))
                {
                    zAction = new ZAction(System.Text.Encoding.Default.GetBytes(FiscalDeviceEthernet.Text), sn);
                }
                else
                {
                    throw new Exception(Dictionary.Get("choose_port_or_ip"));
                }

                DisplayMessageToScreen(Dictionary.Get("action_started") + zAction.Type);
                // The upload runs only after the Z action returns. If Execute throws, the upload
                // is skipped and the end message is not shown.
                zAction.Execute();

                if (!FiscalDevicePort.Text.Equals(""))
                {
                    // Same port-then-IP choice as for the Z action, with the upload URL, port and
                    // password added.
                    upAction = new UploadAADEAction((byte)Int16.Parse(FiscalDevicePort.Text), sn, URL, Port, PW);
                }
                else if (!FiscalDeviceEthernet.Text.Equals(""))
                {
                    upAction = new UploadAADEAction(System.Text.Encoding.Default.GetBytes(FiscalDeviceEthernet.Text), sn, URL, Port, PW);
                }
                else
                {
                    throw new Exception(Dictionary.Get("choose_port_or_ip"));
                }
                upAction.Execute();

                // The end message names the Z action's type even though the upload ran last.
                DisplayMessageToScreen(Dictionary.Get("action_ended") + zAction.Type);
            }
            catch (Exception error)
            {
                DisplayMessageToScreen(error.Message);
            }
        }
        private void ChangeTitles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PopUpControlAction action;

                // Same selection as in Z_Click: serial-port text first, IP text second, an error
                // if both are empty. Unlike Register_Click, no folder check is made first.
                byte[] sn = System.Text.Encoding.Default.GetBytes(FiscalDeviceSerial.Text);
                
                if (!FiscalDevicePort.Text.Equals(""))
                {
                    action = new PopUpControlAction((byte)Int16.Parse(FiscalDevicePort.Text), sn);
                }
                else if (!FiscalDeviceEthernet.Text.Equals(""))
                {
                    action = new PopUpControlAction(System.Text.Encoding.Default.GetBytes(FiscalDeviceEthernet.Text), sn);
                }
                else
                {
                    throw new Exception(Dictionary.Get("choose_port_or_ip"));
                }

                DisplayMessageToScreen(Dictionary.Get("action_started") + action.Type);
                action.Execute();

                DisplayMessageToScreen(Dictionary.Get("action_ended") + action.Type);
            }
            catch (Exception error)
            {
                DisplayMessageToScreen(error.Message);
            }
        }
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            // Registration needs the folders to exist, and CheckInput logs any that do not.
            if (!CheckInput()) return;

            try
            {
                RegisterDeviceAction action;

                byte[] sn = System.Text.Encoding.Default.GetBytes(FiscalDeviceSerial.Text);
                // The key box is sent as the initial password bytes.
                byte[] initPass = System.Text.Encoding.Default.GetBytes(FiscalDeviceKey.Text);


                if (!FiscalDevicePort.Text.Equals(""))
                {
                    action = new RegisterDeviceAction((byte)Int16.Parse(FiscalDevicePort.Text), sn, initPass);
                }
                else if (!FiscalDeviceEthernet.Text.Equals(""))
                {
                    action = new RegisterDeviceAction(System.Text.Encoding.Default.GetBytes(FiscalDeviceEthernet.Text), sn, initPass);

                }
                else
                {
                    throw new Exception(Dictionary.Get("choose_port_or_ip"));
                }

                DisplayMessageToScreen(Dictionary.Get("action_started") + action.Type);
                action.Execute();
                DisplayMessageToScreen(Dictionary.Get("action_ended") + action.Type);

                // The form values are assigned to a configuration object only after Execute
                // succeeds; a failed registration skips these assignments.
                var fiscalDeviceConfig = new ConfigurationFiscalDevice();
                fiscalDeviceConfig.SerialNo = FiscalDeviceSerial.Text;
                fiscalDeviceConfig.Key = FiscalDeviceKey.Text;
                fiscalDeviceConfig.FiscalDeviceFolder = FiscalDeviceFolder.Text;
                fiscalDeviceConfig.BackUpPath = FiscalDeviceBackUpFolder.Text;
                fiscalDeviceConfig.LogsFolder = LogsFolder.Text;
                fiscalDeviceConfig.SetPortANDIP(FiscalDevicePort.Text, FiscalDeviceEthernet.Text);
            }
            catch (Exception error)
            {
                DisplayMessageToScreen(error.Message);
            }
        }
        private void UploadRegister_Click(object sender, RoutedEventArgs e)
        {
            // These assignments run outside the try block; only the service call below reports its
            // errors to the log.
            ConfigurationFiscalDevice fiscalDeviceConfig = new ConfigurationFiscalDevice();
            fiscalDeviceConfig.UploadKey = UploadKey.Text;
            fiscalDeviceConfig.UploadURL = UploadURL.Text;
            fiscalDeviceConfig.UploadPort = UploadPort.Text;
            fiscalDeviceConfig.UploadPass = UploadPass.Text;
            try {
                DallaDex.DocMPend.AADEService s = new DallaDex.DocMPend.AADEService();
                // Registers the device serial with the upload key text.
                s.RegisterToService(FiscalDeviceSerial.Text, UploadKey.Text) ;
            } catch (System.Exception ex) { 
                DisplayMessageToScreen(ex.Message);

            }
        }
        private void UploadActivate_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFiscalDevice fiscalDeviceConfig = new ConfigurationFiscalDevice();
            fiscalDeviceConfig.UploadKey = UploadKey.Text;
            fiscalDeviceConfig.UploadURL = UploadURL.Text;
            fiscalDeviceConfig.UploadPort = UploadPort.Text;
            fiscalDeviceConfig.UploadPass = UploadPass.Text;

            try
            {
                DallaDex.DocMPend.AADEService s = new DallaDex.DocMPend.AADEService();
                // The signature folder is built by plain concatenation: "C:\fd" gives
                // "C:\fd\signatures\".
                string signaturDirectory = FiscalDeviceFolder.Text + "\\signatures\\";
                // The upload port is passed as text here, whereas Z_Click parses it to Int16.
                s.StartService(signaturDirectory, UploadURL.Text, UploadPort.Text, UploadPass.Text, FiscalDeviceSerial.Text);
            }
            catch (System.Exception ex)
            {
                DisplayMessageToScreen(ex.Message);
            }
        }
        private void UploadDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DallaDex.DocMPend.AADEService s = new DallaDex.DocMPend.AADEService();
                // A fresh service object is created just to call StopService.
                s.StopService();
            }
            catch (System.Exception ex)
            {
                DisplayMessageToScreen(ex.Message);

            }
        }
        private Boolean CheckInput()
        {
            // Every check runs even after one fails, so each missing folder is reported in one
            // pass.
            Boolean retValue = true;

            if (!System.IO.Directory.Exists(LogsFolder.Text))
            {
                DisplayMessageToScreen("Logs Folder: " + Dictionary.Get("folder_not_exists"));
                retValue = false;
            }
            if (!System.IO.Directory.Exists(this.FiscalDeviceFolder.Text))
            {
                DisplayMessageToScreen("Fiscal Device Folder: " + Dictionary.Get("folder_not_exists"));
                retValue = false;
            }
            // The backup folder is optional: an empty box skips its existence check.
            if (!this.FiscalDeviceBackUpFolder.Text.Equals(""))
            {
                if (!System.IO.Directory.Exists(this.FiscalDeviceBackUpFolder.Text))
                {
                    DisplayMessageToScreen("Fiscal Device BackUp Folder: " + Dictionary.Get("folder_not_exists"));
                    retValue = false;
                }
            }
            // A separator line follows the messages only when something failed.
            if (!retValue)
            {
                DisplayMessageToScreen("---");
            }
            return retValue;
        }

        private void OnServerMessageInterface(object source, MessageEventArgs args)
        {
            // Dispatcher.Invoke runs the append on the window's thread, which WPF requires when
            // the event is raised from another thread. Invoke waits until the append has finished.
            this.Dispatcher.Invoke(() => { DisplayMessageToScreen(" Server Message: " + args.Message + "\n---"); });
        }

        private void OnNotifyIconDblClick(object sender, EventArgs e)
        {
            Show();
            Activate();
            // The window stays out of the taskbar, leaving the tray icon as its entry point.
            ShowInTaskbar = false;
        }
        private void OnMainWindowInit(object sender, EventArgs e)
        {
            ShowInTaskbar = false;
            // The window starts hidden, and the tray icon is how the user opens it.
            Hide();
        }
        private void OnMainWindowStateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case System.Windows.WindowState.Minimized:
                    {
                        // Restoring Normal before hiding means the window reappears unminimized
                        // when the tray icon shows it again.
                        WindowState = System.Windows.WindowState.Normal;
                        Hide();
                        break;
                    }
                default:
                    break;
            }
        }
        private void Log_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void DisplayMessageToScreen(String text)
        {
            // Text is only ever appended to the log; nothing here trims or clears it.
            Log.Text += text + "\n";
        }
        private void SetReadOnly(TextBox inpuTextBox)
        {
            inpuTextBox.IsReadOnly = true;
            // The grey background marks boxes that are locked while the server runs.
            inpuTextBox.Background = System.Windows.Media.Brushes.WhiteSmoke;

        }
        private void UnsetReadOnly(TextBox inpuTextBox)
        {
            inpuTextBox.IsReadOnly = false;
            // Clearing the background lets the box fall back to its default styling.
            inpuTextBox.Background = null;
        }
    }
}
