namespace Dalriria.UI.Helpers
{
    using System.Windows.Forms;

    public static class WindowPositioning
    {
        public enum TaskBarAlignment
        {
            Bottom,
            Left,
            Top,
            Right
        }

        public class TaskBarInfo
        {
            public TaskBarAlignment Alignment { get; set; }
        }

        /// <summary>
        /// The taskbar holds the edge of the primary screen where the working area stops short of
        /// the screen's bounds.
        /// </summary>
        public static TaskBarInfo GetTaskBarInfo()
        {
            var bounds = Screen.PrimaryScreen.Bounds;
            var workingArea = Screen.PrimaryScreen.WorkingArea;
            var info = new TaskBarInfo { Alignment = TaskBarAlignment.Bottom };

            if (workingArea.Left > bounds.Left)
            {
                info.Alignment = TaskBarAlignment.Left;
            }
            else if (workingArea.Top > bounds.Top)
            {
                info.Alignment = TaskBarAlignment.Top;
            }
            else if (workingArea.Right < bounds.Right)
            {
                info.Alignment = TaskBarAlignment.Right;
            }

            return info;
        }
    }
}
