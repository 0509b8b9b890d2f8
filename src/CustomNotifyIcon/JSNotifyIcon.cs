namespace Dalriria.CustomNotifyIcon
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Forms = System.Windows.Forms;

    /// <summary>
    /// The tray icon, made able to take drops: while a button pressed off the icon is held over
    /// it, a window that is almost transparent is laid over it, so that a drag lands on that window.
    /// </summary>
    public class JSNotifyIcon : IDisposable
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        public Forms.NotifyIcon notifyicon;

        public Window window;

        public RECT iconPositionRect;

        private bool _followingDrag;

        private DispatcherTimer _hideTimer;

        public JSNotifyIcon(Icon icon)
        {
            notifyicon = new Forms.NotifyIcon { Icon = icon, Visible = true };
        }

        public Icon Icon
        {
            set
            {
                // The shell keeps its own copy, so the icon that is replaced can be released.
                Icon previous = notifyicon.Icon;
                notifyicon.Icon = value;
                if (previous != null)
                {
                    previous.Dispose();
                }
            }
        }

        /// <summary>
        /// NotifyIcon.Text refuses more than 63 characters while the shell shows up to 127, so the
        /// text is put in NotifyIcon's own field and the icon in the tray updated from it.
        /// </summary>
        public string Text
        {
            set
            {
                typeof(Forms.NotifyIcon).GetField("text", Hidden).SetValue(notifyicon, value);
                if ((bool)typeof(Forms.NotifyIcon).GetField("added", Hidden).GetValue(notifyicon))
                {
                    typeof(Forms.NotifyIcon).GetMethod("UpdateIcon", Hidden).Invoke(notifyicon, new object[] { true });
                }
            }
        }

        public void InitDragAndDrop()
        {
            window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                // A fully transparent background takes no drop.
                Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 255, 255, 255)),
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                AllowDrop = true
            };

            // The hook sees the button go up before the drop reaches the window, so the window is
            // hidden a little later.
            _hideTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _hideTimer.Tick += (sender, e) =>
            {
                _hideTimer.Stop();
                window.Hide();
            };
        }

        // Only a press off the icon can start a drag onto it; a press on the icon is a click.
        public void MouseDown(object sender, Forms.MouseEventArgs e)
        {
            UpdateIconPosition();
            _followingDrag = !IsOverIcon(e);
        }

        public void MouseMove(object sender, Forms.MouseEventArgs e)
        {
            if (!_followingDrag)
            {
                return;
            }

            UpdateIconPosition();
            if (IsOverIcon(e))
            {
                if (!window.IsVisible)
                {
                    // The shell gives pixels and WPF places windows in 1/96 inch units.
                    double scale;
                    using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        scale = 96 / graphics.DpiX;
                    }

                    window.Left = iconPositionRect.Left * scale;
                    window.Top = iconPositionRect.Top * scale;
                    window.Width = (iconPositionRect.Right - iconPositionRect.Left) * scale;
                    window.Height = (iconPositionRect.Bottom - iconPositionRect.Top) * scale;
                    window.Show();
                }
            }
            else if (window.IsVisible)
            {
                window.Hide();
            }
        }

        public void MouseUp(object sender, Forms.MouseEventArgs e)
        {
            _followingDrag = false;
            if (window.IsVisible)
            {
                _hideTimer.Start();
            }
        }

        public void Dispose()
        {
            notifyicon.Visible = false;
            notifyicon.Dispose();
            _hideTimer.Stop();
            window.Close();
        }

        private bool IsOverIcon(Forms.MouseEventArgs e)
        {
            return e.X >= iconPositionRect.Left && e.X < iconPositionRect.Right &&
                e.Y >= iconPositionRect.Top && e.Y < iconPositionRect.Bottom;
        }

        // Asks the shell where the icon is, by the window and id that NotifyIcon registered it
        // under.
        private void UpdateIconPosition()
        {
            var identifier = new NOTIFYICONIDENTIFIER();
            identifier.cbSize = Marshal.SizeOf(identifier);
            identifier.hWnd = ((Forms.NativeWindow)typeof(Forms.NotifyIcon).GetField("window", Hidden).GetValue(notifyicon)).Handle;
            identifier.uID = (int)typeof(Forms.NotifyIcon).GetField("id", Hidden).GetValue(notifyicon);
            Shell_NotifyIconGetRect(ref identifier, out iconPositionRect);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NOTIFYICONIDENTIFIER
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uID;
            public Guid guidItem;
        }

        [DllImport("shell32.dll")]
        private static extern int Shell_NotifyIconGetRect(ref NOTIFYICONIDENTIFIER identifier, out RECT iconLocation);
    }
}
