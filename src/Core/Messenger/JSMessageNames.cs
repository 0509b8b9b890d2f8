namespace Dalriria.Core.Messenger
{
    public static class JSMessageNames
    {
        public const string SetupNotifier = "SetupNotifier";
        public const string ApplicationState = "ApplicationState";
        public const string UploadProgress = "UploadProgress";
        public const string UploadComplete = "UploadComplete";
        public const string LoadList = "LoadList";
        public const string TogglePrintScreen = "TogglePrintScreen";
        public const string ToggleWindowVisibility = "ToggleWindowVisibility";
        public const string OnBoardFunction = "OnBoardFunction";
        public const string FilesReceivedForUpload = "FilesReceivedForUpload";
        public const string UploadFileAndDelete = "UploadFileAndDelete";
    }
}
