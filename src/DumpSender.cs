/*
 * Uploads a crash dump file as a blob into the Azure container named by the target folder, using
 * the constructor's connection string. Initialize must run first, since SendDump uses the stored
 * uploader for its path check and logging. SendDump blocks until the upload ends and returns true
 * only if it completed.
 */
using CrashUploader.Base;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CrashUploader.Base.Azure
{
    public class DumpSender : IDumpSender
    {
        private ICrashUploader _crashUploader;

        string ConnectionString;
        string TargetFolder;

        public DumpSender(string Connection, string Target)
        {
            ConnectionString = Connection;
            TargetFolder = Target;
        }

        void IDumpSender.Initialize(ICrashUploader crashUploader)
        {
            _crashUploader = crashUploader;
        }

        bool IDumpSender.SendDump(string dumpFilePath)
        {
            // An empty or one-character dump server path stops the send before any storage call.
            if (_crashUploader.GetDumpServerPath().Length < 2)
            {
                _crashUploader.LogError("Invalid dump server path.");
                return false;
            }
            _crashUploader.LogInfo("Sending crash files.");

            bool bGood = false;

            try
            {
                String fn = Path.GetFileName(dumpFilePath);

                CloudStorageAccount account = CloudStorageAccount.Parse(ConnectionString);
                CloudBlobClient client = account.CreateCloudBlobClient();
                CloudBlobContainer container = client.GetContainerReference(TargetFolder);

                // The blob name is the file name alone, so same-named dumps from different folders
                // map to one blob.
                CloudBlockBlob blob = container.GetBlockBlobReference(fn);

                // Files up to the 256 MB threshold go in one request; larger ones are split into
                // blocks sent on up to four threads.
                BlobRequestOptions brOpts = new BlobRequestOptions
                {
                    ParallelOperationThreadCount = 4,
                    SingleBlobUploadThresholdInBytes = (256 * 1024 * 1024),
                    ServerTimeout = TimeSpan.FromMinutes(30),
                    MaximumExecutionTime = TimeSpan.FromMinutes(30)
                };

                OperationContext oc = new OperationContext();

                // The if-not-exists condition makes the upload fail when the blob already exists;
                // that failure surfaces at Wait and yields false.
                Task upTask = blob.UploadFromFileAsync(dumpFilePath, AccessCondition.GenerateIfNotExistsCondition(), brOpts, oc);

                try
                {
                    upTask.Wait();
                    bGood = true;
                }
                catch (Exception ex1)
                {
                    _crashUploader.LogError("Waiting for the upload to finish is failed: " + ex1.ToString());
                    bGood = false;
                }


            }
            catch (Exception ex)
            {
                // A bad connection string or a failure while building references lands here,
                // leaving bGood false.
                _crashUploader.ShowError("Cannot send report files to server. Message: " + Environment.NewLine + ex.ToString());
            }

            Thread.Sleep(1000);
            return bGood;
        }
    }
}
