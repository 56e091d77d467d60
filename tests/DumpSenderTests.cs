/*
 * Tests the Azure dump sender against the local storage emulator, with the test class itself as
 * host so every callback message lands in _log with its kind as a prefix. Each test instance gets
 * a fresh container and a temp file holding the text "dump", and each send goes through Send.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace CrashUploader.Base.Azure.Tests
{
    public class DumpSenderTests : ICrashUploader
    {
        const string Storage = "UseDevelopmentStorage=true";

        readonly List<string> _log = new List<string>();
        readonly string _dump = Path.GetTempFileName();
        /// <summary>
        /// A GUID name keeps each instance's container apart from every other.
        /// </summary>
        readonly CloudBlobContainer _container = CloudStorageAccount.Parse(Storage).CreateCloudBlobClient().GetContainerReference(Guid.NewGuid().ToString());
        string _serverPath = Storage;

        public DumpSenderTests()
        {
            _container.CreateAsync().Wait();
            File.WriteAllText(_dump, "dump");
        }

        /// <summary>
        /// The blob should be named after the temp file's name alone, not its full path.
        /// </summary>
        CloudBlockBlob Blob => _container.GetBlockBlobReference(Path.GetFileName(_dump));

        string ICrashUploader.GetDumpServerPath() => _serverPath;
        void ICrashUploader.LogInfo(string message) => _log.Add("info: " + message);
        void ICrashUploader.LogError(string message) => _log.Add("error: " + message);
        void ICrashUploader.ShowError(string message) => _log.Add("show: " + message);

        bool Send(string connection)
        {
            IDumpSender sender = new DumpSender(connection, _container.Name);
            sender.Initialize(this);
            return sender.SendDump(_dump);
        }

        [Fact]
        public async Task SendsDumpOnlyWhereNoBlobOfItsNameExists()
        {
            Assert.True(Send(Storage));
            Assert.Equal("dump", await Blob.DownloadTextAsync());

            // A second send of the same file fails because that blob name is now taken, and the
            // third log entry records the error.
            Assert.False(Send(Storage));
            Assert.Matches("^error: Waiting.*The specified blob already exists", _log[2]);
        }

        [Fact]
        public async Task ShortServerPathOrBadConnectionStringSendsNothing()
        {
            // A one-letter server path is rejected before any upload; that error is the only log
            // entry.
            _serverPath = "x";
            Assert.False(Send(Storage));
            Assert.Equal(new[] { "error: Invalid dump server path." }, _log);
            Assert.False(await Blob.ExistsAsync());

            _serverPath = Storage;
            // The server path is valid again, but the sender's own connection string cannot be
            // parsed, so the failure is shown to the user.
            Assert.False(Send("not a connection string"));
            Assert.StartsWith("show: Cannot send", _log[2]);
        }
    }
}
