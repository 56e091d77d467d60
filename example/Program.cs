/*
 * Uploads one dump file to an Azure blob container from the command line: args[0] is the storage
 * connection string, args[1] the container name, args[2] the dump path.
 */
#:project ../src/CrashUploader.Base.Azure.csproj
using CrashUploader.Base;
using CrashUploader.Base.Azure;
using Microsoft.WindowsAzure.Storage;
using System;

// Creates the container first if it is absent, so the send has a place to write.
CloudStorageAccount.Parse(args[0]).CreateCloudBlobClient().GetContainerReference(args[1]).CreateIfNotExistsAsync().Wait();
IDumpSender sender = new DumpSender(args[0], args[1]);
sender.Initialize(new Host(args[0]));
// Exit code is 0 when the send succeeds and 1 when it fails.
return sender.SendDump(args[2]) ? 0 : 1;

/// <summary>
/// Sends info to stdout and both error kinds to stderr; the server path it reports is the same
/// connection string.
/// </summary>
class Host(string serverPath) : ICrashUploader
{
    public string GetDumpServerPath() => serverPath;
    public void LogInfo(string message) => Console.WriteLine(message);
    public void LogError(string message) => Console.Error.WriteLine(message);
    public void ShowError(string message) => Console.Error.WriteLine(message);
}
