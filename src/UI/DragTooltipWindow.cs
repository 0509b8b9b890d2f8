namespace Dalriria.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The line shown beside the tray icon while something is dragged over it. NotifyManager
    /// places and shows it.
    /// </summary>
    public class DragTooltipWindow : Window
    {
        public DragTooltipWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new TextBlock { Text = "Drop here to share", Margin = new Thickness(6, 3, 6, 3) };
        }
    }
}
