namespace Dalriria
{
    using Dalriria.Core.Messenger;
    using System;
    using System.Windows;

    internal static class App
    {
        [STAThread]
        public static void Main()
        {
            // The tray icon is the whole user interface of this part, so the application runs
            // until it is told to shut down.
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            var notifyManager = new NotifyManager();
            notifyManager.ListenTo = new[]
            {
                JSMessageNames.ApplicationState,
                JSMessageNames.UploadProgress,
                JSMessageNames.UploadComplete,
                JSMessageNames.LoadList
            };
            MessageManager.Shared.AddListener(notifyManager);

            application.Exit += (sender, e) => notifyManager.Dispose();
            application.Run();
        }
    }
}
