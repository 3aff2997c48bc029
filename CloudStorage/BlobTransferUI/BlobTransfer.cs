/*
 * Reads the file in 4 MiB chunks and stages each chunk as an uncommitted block under a sequential
 * id. It then commits the ids in the order they were read, so the blob's content follows the file.
 * A progress event is raised after each staged block. Any exception is caught, so
 * TransferCompleted is raised exactly once per call, whether or not the upload succeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Blob;

namespace CloudStorage.BlobTransferUI
{
    /// <summary>
    /// Uploads a file to a block blob block by block, raising TransferProgressChanged after each block
    /// and TransferCompleted at the end (with the error, if one stopped it).
    /// </summary>
    public class BlobTransfer
    {
        private const int BlockSize = 4 * 1024 * 1024;

        public event EventHandler<BlobTransferProgressChangedEventArgs> TransferProgressChanged;

        public event EventHandler<AsyncCompletedEventArgs> TransferCompleted;

        public async Task UploadBlobAsync(CloudBlockBlob blob, string path)
        {
            Exception error = null;
            try
            {
                using (FileStream fileStream = File.OpenRead(path))
                {
                    var blockIds = new List<string>();
                    var buffer = new byte[BlockSize];
                    long bytesSent = 0;
                    int read;
                    while ((read = await fileStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        // The block index is padded to six digits, UTF-8 encoded, then Base64
                        // encoded, so the ids keep the same length; for example, the eighth block
                        // (count 7) becomes "000007" before encoding.
                        var blockId = Convert.ToBase64String(Encoding.UTF8.GetBytes(blockIds.Count.ToString("d6")));
                        // Only the first read bytes are wrapped, because the last chunk is usually
                        // shorter than the buffer; reusing the buffer works because PutBlockAsync
                        // is awaited before the next read.
                        using (var block = new MemoryStream(buffer, 0, read))
                        {
                            await blob.PutBlockAsync(blockId, block, null);
                        }
                        blockIds.Add(blockId);
                        bytesSent += read;
                        TransferProgressChanged?.Invoke(this, new BlobTransferProgressChangedEventArgs(bytesSent, fileStream.Length));
                    }
                    // Committing the id list makes the staged blocks the blob's content; for an
                    // empty file the loop never runs and an empty list is committed.
                    await blob.PutBlockListAsync(blockIds);
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; callers learn of a failure only through the Error
                // property of TransferCompleted.
                error = ex;
            }

            TransferCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, null));
        }
    }

    public class BlobTransferProgressChangedEventArgs : ProgressChangedEventArgs
    {
        public BlobTransferProgressChangedEventArgs(long bytesSent, long totalBytesToSend)
            : base(totalBytesToSend == 0 ? 100 : (int)(bytesSent * 100 / totalBytesToSend), null)
        {
            BytesSent = bytesSent;
            TotalBytesToSend = totalBytesToSend;
        }

        public long BytesSent { get; private set; }

        public long TotalBytesToSend { get; private set; }
    }
}
