namespace Dalriria.Core
{
    using System;

    [Flags]
    public enum JSApplicationState
    {
        PublicListReceived = 1,
        PersonalListReceived = 2,
        HaveConnectivity = 4,
        Uploading = 8,
        CheckForUploads = 16
    }
}
