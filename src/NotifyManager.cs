/*
 * Runs a tray icon that reflects the application's state and accepts dragged files, text and
 * images for upload. Incoming messages from the shared MessageManager set the stored state flags,
 * the upload progress frame and the team selection. SetIconForAppState turns these into the icon
 * and tooltip text. Drag events over the icon position and show a tooltip window, and a drop is
 * turned into an upload message. A timer shows a done icon for a short time before the state icon
 * comes back, and Dispose raises closing, stops the mouse hook and releases the icon.
 */
namespace Dalriria
{
    using Dalriria.Core;
    using Dalriria.Core.Helpers;
    using Dalriria.Core.Messenger;
    using Dalriria.CustomNotifyIcon;
    using Dalriria.MouseHookLibrary;
    using Dalriria.UI;
    using Dalriria.UI.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Timer = System.Timers.Timer;
    using DataFormats = System.Windows.Forms.DataFormats;
    using DragDropEffects = System.Windows.DragDropEffects;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

    /// <summary>
    /// Receives state messages and sends user actions back through the same shared message manager.
    /// </summary>
    internal class NotifyManager : IMessageListener, IDisposable
    {
        /// <summary>
        /// Raised once from Dispose on the dispatcher thread; Dispose(bool) then removes every
        /// subscriber.
        /// </summary>
        public event EventHandler closing;

        private MessageManager _messageManager = MessageManager.Shared;

        private JSNotifyIcon notifyIcon;

        private bool _disposed;

        private DragTooltipWindow _dragTooltip;

        private JSApplicationState _appState;

        /// <summary>
        /// Static prefix of embedded resource names; the constructor may rewrite it to a "big" or
        /// Windows 7 folder, and that change applies to every later icon load.
        /// </summary>
        private static string iconPathFolder = "Dalriria.Resources.Icons.small.";
        private string iconPathPersonal = "Kangroo.ico";
        private string iconPathTeam = "business.ico";
        private string iconPathUpload = "upload.ico";
        /// <summary>
        /// Format string whose {0} takes a two-digit frame number, so frame 3 gives
        /// "uploading.uploading_03.ico".
        /// </summary>
        private string iconPathUploading = "uploading.uploading_{0}.ico";
        private string iconPathUploadingDone = "uploading.uploading_done.ico";

        private Dispatcher _dispatcher;

        /// <summary>
        /// Starts from the saved setting; a LoadList message with a bool replaces it.
        /// </summary>
        private bool teamSelected = UserSettings.Default.TeamSelected;

        private string versionApp = "";

        /// <summary>
        /// Non-null while the done icon is showing; ReceiveMessage skips state icon updates until
        /// timer_Tick clears it.
        /// </summary>
        private Timer doneIconTimer;

        /// <summary>
        /// Last upload frame shown, so a repeated progress value is not reloaded; 0 when not
        /// uploading or after completion.
        /// </summary>
        private int uploadingIconNumber;

        /// <summary>
        /// False selects the personal icon and true selects the team icon.
        /// </summary>
        private string getNormalIconPath()
        {
            if (!teamSelected)
            {
                return iconPathPersonal;
            }

            return iconPathTeam;
        }

        public NotifyManager()
        {
            // The notifier has to exist before it is announced, because the message carries the
            // icon instance.
            SetupNotifier();

            // SetupNotifier runs before the folder adjustments below, so the first icon it loaded
            // used the folder as it stood then.
            _messageManager.SendMessage(new JSMessage(JSMessageNames.SetupNotifier, notifyIcon));

            _dispatcher = Dispatcher.CurrentDispatcher;
             
            // Reads the non-public static DpiX property of WPF's SystemParameters; any value other
            // than 96 switches to the big icon set.
            if ((int)typeof(SystemParameters).GetProperty("DpiX",BindingFlags.NonPublic | BindingFlags.Static).GetValue(null, null) 
                != 96)
            {
                iconPathFolder = iconPathFolder.Replace("small", "big");
            }
            // Version 6.1 is Windows 7, which takes icons from the IconsWin7 folder.
            if(Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                iconPathFolder = iconPathFolder.Replace("Icons", "IconsWin7");
            }
        }

        public string[] ListenTo { get; set; }

        public void ReceiveMessage(JSMessage msg)
        {
            // Messages that arrive before the icon exists are ignored.
            if (notifyIcon == null)
            {
                return;
            }

            if (msg.Name == JSMessageNames.ApplicationState)
            {
                // Stores the flags for later use by SetIconForAppState and the drag handlers.
                _appState = (JSApplicationState)msg.Data;

                if (!_appState.HasFlag(JSApplicationState.Uploading))
                {
                    uploadingIconNumber = 0;
                }
                // While the done timer is pending, the done icon is left in place; the new state
                // is still stored and applied when the timer fires.
                if(doneIconTimer == null)
                {
                    try
                    {
                        SetIconForAppState();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (msg.Name == JSMessageNames.UploadProgress)
            {
                try
                {
                    // The payload is the frame index; for 12 the icon loaded is
                    // "uploading.uploading_12.ico" under the current folder.
                    int number = (int)msg.Data;

                    if (number == uploadingIconNumber)
                    {
                        return;
                    }

                    uploadingIconNumber = number;

                    notifyIcon.Icon = GetNotifyIcon(string.Format(iconPathUploading, uploadingIconNumber.ToString("00")));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            else if (msg.Name == JSMessageNames.UploadComplete)
            {
                // Shows the "done" icon for 4000 ms and then restores the state icon in
                // timer_Tick. The timer is a System.Timers.Timer, so Elapsed runs on a thread-pool
                // thread, not the UI thread.
                // An earlier timer that has not fired yet is stopped, so that it does not go on
                // firing every 4000 ms once the field no longer holds it.
                if (doneIconTimer != null)
                {
                    doneIconTimer.Stop();
                }
                doneIconTimer = new Timer();
                doneIconTimer.Elapsed += timer_Tick;
                doneIconTimer.Interval = 4000;
                notifyIcon.Icon = GetNotifyIcon(iconPathUploadingDone);
                uploadingIconNumber = 0;
                doneIconTimer.Start();
            }
            else if (msg.Name == JSMessageNames.LoadList && msg.Data is bool)
            {
                teamSelected = (bool)msg.Data;

                SetIconForAppState();
            }
        }

        public JSNotifyIcon NotifyIcon
        {
            get
            {
                return notifyIcon;
            }
        }

        /// <summary>
        /// Creates the tooltip window on first access, so reading this property always gives a
        /// window.
        /// </summary>
        public DragTooltipWindow DragTooltip
        {
            get
            {
                if (_dragTooltip == null)
                {
                    _dragTooltip = new DragTooltipWindow();
                }
                return _dragTooltip;
            }
            set
            {
                _dragTooltip = value;
            }
        }

        /// <summary>
        /// timer_Tick and Dispose marshal their work through this dispatcher, so replacing it
        /// changes the thread those callbacks run on.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
            set
            {
                _dispatcher = value;
            }
        }

        private string VersionApp {
            get
            {
                if (versionApp.Equals(""))
                {
                    versionApp = Assembly.GetEntryAssembly().GetName().Version.Major + "." + 
                        Assembly.GetEntryAssembly().GetName().Version.Minor + "." + 
                        Assembly.GetEntryAssembly().GetName().Version.Build;
                }
                return versionApp;
            }
        }

        /// <summary>
        /// Always sets the personal or team icon first, then applies the first matching rule for
        /// the tooltip text; if no rule matches, the text stays as it was. With no flags set, the
        /// fourth rule matches and the text reads "No Internet connectivity". Only the last rule
        /// changes the icon again.
        /// </summary>
        private void SetIconForAppState()
        {
            notifyIcon.Icon = GetNotifyIcon(getNormalIconPath());

            // Idle and fully connected: both lists received, connectivity present, and neither
            // uploading nor checking for uploads.
            if (_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                 _appState.HasFlag(JSApplicationState.PersonalListReceived) &&
                 _appState.HasFlag(JSApplicationState.HaveConnectivity) &&
                 !_appState.HasFlag(JSApplicationState.Uploading) &&
                 !_appState.HasFlag(JSApplicationState.CheckForUploads))
            {
                notifyIcon.Text = "Dalriria " + VersionApp + "\nDrag files here to share";
                return;
            }
            if (_appState.HasFlag(JSApplicationState.PersonalListReceived) &&
                !_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                _appState.HasFlag(JSApplicationState.HaveConnectivity))
            {
                notifyIcon.Text = "Dalriria " + VersionApp + "\nCannot reach Dalriria. Please check your Internet connection";
                return;
            }
            // Reached when the public list has been received but connectivity has since been lost.
            if (_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                !_appState.HasFlag(JSApplicationState.HaveConnectivity))
            {
                notifyIcon.Text = "Dalriria " + VersionApp;
                return;
            }
            if (!_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                !_appState.HasFlag(JSApplicationState.HaveConnectivity))
            {
                notifyIcon.Text = "Dalriria " + VersionApp + "\nNo Internet connectivity";
                return;
            }
            // With all three readiness flags set and Uploading also set, the first rule fails and
            // this one shows the current upload frame instead of the normal icon.
            if (_appState.HasFlag(JSApplicationState.Uploading) &&
                 _appState.HasFlag(JSApplicationState.PersonalListReceived) &&
                 _appState.HasFlag(JSApplicationState.PublicListReceived) &&
                 _appState.HasFlag(JSApplicationState.HaveConnectivity))
            {
                notifyIcon.Icon = GetNotifyIcon(string.Format(iconPathUploading, uploadingIconNumber.ToString("00")));
                notifyIcon.Text = "Dalriria " + VersionApp + "\nUploading...";
            }
        }

        /// <summary>
        /// The dispatcher callback restores the icon if a drag tooltip exists and is hidden, then
        /// stops the pending done-icon timer and restores the icon for the stored state.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            _dispatcher.BeginInvoke(new Action(() => {
                // Checking the field first keeps the DragTooltip getter from creating a window
                // just for this test; the icon is only restored here while the tooltip is hidden.
                if (_dragTooltip != null && DragTooltip.Visibility != Visibility.Visible)
                {
                    SetIconForAppState();
                }

                // This block runs on the dispatcher too, so the timer field and the icon are only
                // touched on the UI thread.
                if (doneIconTimer != null)
                {
                    doneIconTimer.Stop();
                    doneIconTimer = null;
                    SetIconForAppState();
                }
            }));
        }

        /// <summary>
        /// Returns null on any failure, including a resource name that does not exist in the
        /// executing assembly; callers assign the result to the icon as it is.
        /// </summary>
        private static Icon GetNotifyIcon(string iconResourcePath)
        {
            Icon icon = null;
            try
            {
                // The resource name is the folder prefix plus the file name. For example, upload
                // progress 7 resolves to
                // "Dalriria.Resources.Icons.small.uploading.uploading_07.ico".
                using (Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(iconPathFolder + iconResourcePath))
                {
                    // Asks for the 32 by 32 image in the icon file.
                    icon = new Icon(iconStream, 32, 32);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return icon;
        }

        public void SetupNotifier()
        {
            // The icon is created only once, but the handlers below are attached each time this
            // runs; the constructor calls it once.
            if (notifyIcon == null)
            {
                notifyIcon = new JSNotifyIcon(GetNotifyIcon(getNormalIconPath()));
            }

            notifyIcon.InitDragAndDrop();
            notifyIcon.window.Drop += NotifyIcon_DragDrop;
            notifyIcon.window.DragEnter += NotifyIcon_DragEnter;
            notifyIcon.window.DragLeave += NotifyIcon_DragLeave;
            notifyIcon.notifyicon.MouseUp += NotifyIcon_MouseUp;
            
            notifyIcon.Text = "Dalriria " + VersionApp + "\nDrag files here to share";
            
            // Forwards global mouse hook events to the icon, which the drag handling uses
            // alongside the window events.
            MouseHook.MouseMove += notifyIcon.MouseMove;
            MouseHook.MouseDown += notifyIcon.MouseDown;
            MouseHook.MouseUp += notifyIcon.MouseUp;

            // The queued callback waits 5000 ms on the dispatcher thread and only then starts the
            // global mouse hook.
            Dispatcher.CurrentDispatcher.BeginInvoke( new Action(() =>
            {
                Thread.Sleep(5000);
                MouseHook.Start();
            }));
        }

        /// <summary>
        /// Starts JSNotificationManager.exe from the entry assembly's folder with no window,
        /// passing this application's domain name as its argument.
        /// </summary>
        private static void ShowNotifyIcon()
        {
            Process process = new Process();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = "JSNotificationManager.exe";
            process.StartInfo.Arguments = AppDomain.CurrentDomain.FriendlyName; 

            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            process.Start();
        }

        private void NotifyIcon_MouseUp(object sender, MouseEventArgs e)
        {
            // A left click with either Ctrl key held toggles print screen; any other left click
            // and every right click toggle the main window. Other buttons do nothing.
            if (e.Button == MouseButtons.Left)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    _messageManager.SendMessage(new JSMessage(JSMessageNames.TogglePrintScreen));
                }
                else
                {
                    _messageManager.SendMessage(new JSMessage(JSMessageNames.ToggleWindowVisibility));
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                _messageManager.SendMessage(new JSMessage(JSMessageNames.ToggleWindowVisibility));
            }
        }

        private void NotifyIcon_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            // Uses the same readiness check as DragEnter, so a tooltip shown there is hidden here.
            if (_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                _appState.HasFlag(JSApplicationState.HaveConnectivity) &&
                _appState.HasFlag(JSApplicationState.PersonalListReceived))
            {
                DragTooltip.Visibility = Visibility.Hidden;
                SetIconForAppState();
            }
        }

        private void NotifyIcon_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // Drags are only accepted when both lists have been received and connectivity is
            // present; otherwise the effects are left as they came.
            if (_appState.HasFlag(JSApplicationState.PublicListReceived) &&
                _appState.HasFlag(JSApplicationState.HaveConnectivity) &&
                _appState.HasFlag(JSApplicationState.PersonalListReceived))
            {
                // Formats are checked in order: files first, then text, then bitmap. Anything else
                // is refused, and the icon and tooltip stay unchanged.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.All;
                }
                else if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent(DataFormats.Bitmap))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                notifyIcon.Icon = GetNotifyIcon(iconPathUpload);

                try{
                    // The tooltip is placed next to the icon according to the taskbar edge. For
                    // example, on a bottom taskbar with the icon at Left 1800 and Top 1040, the
                    // tooltip goes to Left 1650 and Top 1020.
                    var tbInfo = WindowPositioning.GetTaskBarInfo();

                    if(tbInfo.Alignment == WindowPositioning.TaskBarAlignment.Bottom){
                        DragTooltip.Left = notifyIcon.iconPositionRect.Left-150;
                        DragTooltip.Top = notifyIcon.iconPositionRect.Top-20;
                    }else if(tbInfo.Alignment == WindowPositioning.TaskBarAlignment.Left){
                        DragTooltip.Left = notifyIcon.iconPositionRect.Left+25;
                        DragTooltip.Top = notifyIcon.iconPositionRect.Top;
                    }else if(tbInfo.Alignment == WindowPositioning.TaskBarAlignment.Top){
                        DragTooltip.Left = notifyIcon.iconPositionRect.Left+5;
                        DragTooltip.Top = notifyIcon.iconPositionRect.Bottom+5;
                    }else if(tbInfo.Alignment == WindowPositioning.TaskBarAlignment.Right){
                        DragTooltip.Left = notifyIcon.iconPositionRect.Left+5;
                        DragTooltip.Top = notifyIcon.iconPositionRect.Top-20;
                    }
                }catch{
                    DragTooltip.Visibility = Visibility.Hidden;
                    return;
                }

                // For an alignment outside the four handled cases, the tooltip keeps its previous
                // position but is still shown.
                DragTooltip.Visibility = Visibility.Visible;
            }
        }

        private void NotifyIcon_DragDrop(object sender, System.Windows.DragEventArgs e)
        {
            DragTooltip.Visibility = Visibility.Hidden;
            // A drop is ignored only when an access token exists and the account is not verified;
            // with an empty token the drop goes ahead.
            if (UserData.GetAccessToken().Length != 0 && !(bool)UserData.GetUserSettingsForKey("Verified"))
            {
                return;
            }

            MessageManager.Shared.SendMessage(new JSMessage(JSMessageNames.OnBoardFunction, StepsCompletedFunctions.FilesDropped));
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] filePaths = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                
                var keepSettingOnce = false;
                // Holding Alt swaps the copy-URL and open-URL actions for this drop only; any
                // other action is used unchanged and the saved setting is not modified.
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    keepSettingOnce = true;
                }

                var action = (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction");
                if (keepSettingOnce)
                {
                    if (action == JSPostUploadAction.CopyURLAfterUpload)
                    {
                        action = JSPostUploadAction.OpenURLAfterUpload;
                    }
                    else if (action == JSPostUploadAction.OpenURLAfterUpload)
                    {
                        action = JSPostUploadAction.CopyURLAfterUpload;
                    }
                }

                // File drops always go to "My Uploads"; URL drops below carry no Destination key.
                var dic = new Dictionary<string, object>()
                {
                    {"FileList", filePaths},
                    {"PostAction", action},
                    {"Destination", "My Uploads"}
                };

                var msg = new JSMessage(JSMessageNames.FilesReceivedForUpload, dic);
                _messageManager.SendMessage(msg);
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                e.Effects = DragDropEffects.Copy;
                // The note file name is taken even when the text turns out to be a URL and no file
                // is written.
                string noteName = JSHelperFuncs.GetNoteFileName();
                var droptext = (string)e.Data.GetData(DataFormats.Text, false);

                // A text drop that validates as a URL is sent as a URL upload; any other text is
                // saved as a UTF-16 note and uploaded, and the upload message also asks for that
                // file to be deleted.
                if (JSHelperFuncs.ValidateUrl(droptext))
                {
                    var action = (JSPostUploadAction)UserData.GetSettingsForKey("UploadAction");

                    var dic = new Dictionary<string,object>()
                    {
                        {"URL",droptext},
                        {"PostAction",action}
                    };

                    var msg = new JSMessage(JSMessageNames.FilesReceivedForUpload, dic);
                    _messageManager.SendMessage(msg);
                }
                else
                {
                    File.WriteAllText(noteName, droptext, System.Text.Encoding.Unicode);

                    var msg = new JSMessage(JSMessageNames.UploadFileAndDelete, noteName);
                    _messageManager.SendMessage(msg);   
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Bitmap))
            {
                e.Effects = DragDropEffects.Copy;
                // The screenshot name is used as the target file, and UploadFileAndDelete asks for
                // the file to be removed after upload.
                string fileName = JSHelperFuncs.GetScreenshotName(true);
                // WPF hands a dropped bitmap on as a BitmapSource, so it is written with WPF's PNG
                // encoder.
                var image = (BitmapSource)e.Data.GetData(DataFormats.Bitmap);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                using (Stream stream = File.Create(fileName))
                {
                    encoder.Save(stream);
                }

                var msg = new JSMessage(JSMessageNames.UploadFileAndDelete, fileName);
                _messageManager.SendMessage(msg);
            }
        }

        public void Dispose()
        {
            // Invoke runs the shutdown synchronously on the dispatcher thread, so closing handlers
            // and the hook stop happen on the same thread as the icon updates.
            Dispatcher.Invoke(new Action(() => {
                if (closing != null)
                {
                    // Subscribers are notified before Dispose(bool) removes them, so each one sees
                    // exactly one closing call.
                    closing(this, new EventArgs());
                }

                MouseHook.Stop();
                Dispose(true);
                GC.SuppressFinalize(this); 
            }));
        }

        protected virtual void Dispose(bool disposeManagedResources)
        {
            // The flag makes repeated calls do nothing, so the icon is disposed and the handlers
            // are removed only once.
            if (!_disposed)
            {
                if (disposeManagedResources)
                {
                    notifyIcon.Dispose();

                    if (closing != null)
                    {
                        // GetInvocationList returns a copy, so removing handlers inside the loop
                        // does not disturb the iteration.
                        foreach (EventHandler handler in closing.GetInvocationList())
                        {
                            closing -= handler;
                        }
                    }
                }

                _disposed = true;
            }
        }
    }
}
