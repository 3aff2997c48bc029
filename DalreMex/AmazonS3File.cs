using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

namespace DalreMex
{
    /// <summary>
    /// Files of a case on Amazon S3 (cloud revisions, bracket positions). The bucket and region are settings.
    /// </summary>
    public static class AmazonS3File
    {
        /// <summary>
        /// Each call builds a new client from the region setting; every caller disposes it.
        /// </summary>
        private static AmazonS3Client CreateClient()
        {
            return new AmazonS3Client(RegionEndpoint.GetBySystemName(Properties.Settings.Default.AmazonS3Region));
        }

        private static string BucketName
        {
            get { return Properties.Settings.Default.AmazonS3BucketName; }
        }

        /// <summary>
        /// Deletes the object <paramref name="key"/>; with <paramref name="withChildren"/> also every object stored under it.
        /// </summary>
        public static async Task DeleteFile(string key, bool withChildren)
        {
            using (var client = CreateClient())
            {
                // The key itself goes first, then everything under it. Each object is deleted with
                // its own sequential request.
                var keys = new List<string> { key };
                if (withChildren)
                {
                    keys.AddRange(await ListKeys(client, key));
                }

                foreach (var item in keys)
                {
                    await client.DeleteObjectAsync(new DeleteObjectRequest { BucketName = BucketName, Key = item });
                }
            }
        }

        /// <summary>
        /// Downloads every object stored under <paramref name="cloudId"/>; each one's text and size go to
        /// <paramref name="loaded"/>, the progress to <paramref name="status"/>. Returns the keys downloaded.
        /// </summary>
        public static async Task<List<string>> DownloadFileAsync(string cloudId, Action<string, long> loaded, Action<string> status)
        {
            using (var client = CreateClient())
            {
                var keys = await ListKeys(client, cloudId);
                // The position in the status text counts from 1 for display.
                for (int i = 0; i < keys.Count; i++)
                {
                    status?.Invoke(String.Format("Downloading {0} ({1}/{2})", Path.GetFileName(keys[i]), i + 1, keys.Count));
                    using (var response = await client.GetObjectAsync(BucketName, keys[i]))
                    using (var reader = new StreamReader(response.ResponseStream))
                    {
                        // Each object is read whole as text. ContentLength is its size in bytes,
                        // which can differ from the string length.
                        loaded(await reader.ReadToEndAsync(), response.ContentLength);
                    }
                }

                return keys;
            }
        }

        // The keys stored under parentKey ("12/…", not "120/…").
        private static async Task<List<string>> ListKeys(AmazonS3Client client, string parentKey)
        {
            var keys = new List<string>();
            // Trimming first avoids a double slash when the key already ends in '/'.
            var request = new ListObjectsV2Request { BucketName = BucketName, Prefix = parentKey.TrimEnd('/') + "/" };
            ListObjectsV2Response response;
            // A listing returns one page at a time; the continuation token is followed until
            // IsTruncated is no longer true. A null value counts as the last page.
            do
            {
                response = await client.ListObjectsV2Async(request);
                foreach (var item in response.S3Objects)
                {
                    keys.Add(item.Key);
                }
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated == true);

            return keys;
        }
    }
}
