/*
 * Host callbacks a dump sender uses: its server path and message reporting.
 */
namespace CrashUploader.Base
{
    public interface ICrashUploader
    {
        string GetDumpServerPath();

        void LogInfo(string message);

        void LogError(string message);

        void ShowError(string message);
    }
}
