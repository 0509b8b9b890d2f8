namespace Dalriria.Core
{
    public enum JSPostUploadAction
    {
        CopyURLAfterUpload,
        OpenURLAfterUpload
    }
}
