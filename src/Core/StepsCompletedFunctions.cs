namespace Dalriria.Core
{
    public enum StepsCompletedFunctions
    {
        FilesDropped
    }
}
