/*
 * Downloads a case's 3D model blobs from Azure blob storage into a per-case temp folder and
 * uploads edited files back in zipped form. The public DownloadBlobs(string) first unpacks any
 * local case archive, then starts a worker thread. That thread lists the "viewer" folder through
 * ListContainer, which turns blob names into TheModel entries, renumbers versions in
 * GetVersionedModel, applies saved transformations and raises CloudBlobListDownloaded. Models not
 * flagged as downloaded are grouped by DownloadOrder and fetched, cached, unpacked from .arcz to
 * .arc and reported one by one through CloudBlockBlobDownloaded on the dispatcher. Uploads zip the
 * file, upload it under a GUID-suffixed name, copy that blob over the target name, delete the
 * temporary blob and post the case id to a queue; all of these calls share Client and
 * CloudAccount, which ListContainer may replace.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DalreMex.Extensions;
using System.Security.Cryptography;
using Ionic.Zip;
using Newtonsoft.Json;
using Mindscape.Raygun4Net;
using System.Threading;
using Microsoft.WindowsAzure.Storage.Queue;
using Microsoft.WindowsAzure.Storage.Blob.Protocol;
using Microsoft.WindowsAzure.Storage.Core;
using Microsoft.WindowsAzure.Storage.File;
using Microsoft.WindowsAzure.Storage.Shared.Protocol;
using Microsoft.WindowsAzure.Storage.Queue.Protocol;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using DynamicProperty;
using System.Windows.Input;
using System.Reflection;
using Modeling;

namespace DalreMex
{
    /// <summary>
    /// Holds one blob client for a case viewer window and reads the case id, the view model and the
    /// progress bar through the MainWindow passed in.
    /// </summary>
    public class CloudHelper
    {
        /// <summary>
        /// CloudStorageAccount.Parse throws on a malformed connection string, so construction fails
        /// before any client exists.
        /// </summary>
        public CloudHelper(string connectionString, MainWindow mainWindow)
        {
            this.ConnectionString = connectionString;
            this.MainWindow = mainWindow;
            this.CloudAccount = CloudStorageAccount.Parse(ConnectionString);
            this.Client = this.CloudAccount.CreateCloudBlobClient(); 
        }

        /// <summary>
        /// Raised once per model after its file is on disk, through Dispatcher.Invoke; it is
        /// invoked directly, so a handler must be attached before any download starts.
        /// </summary>
        public event CloudBlockBlobDownloadedHandler CloudBlockBlobDownloaded;
        /// <summary>
        /// Raised at the end of ListContainer with the finished list, on whatever thread runs the
        /// listing rather than on the dispatcher; it also needs a handler attached beforehand.
        /// </summary>
        public event CloudBlobListDownloadedHandler CloudBlobListDownloaded;

        private string ConnectionString { get; set; }

        /// <summary>
        /// Public and replaceable: ListContainer can swap it for a client on another account, and
        /// every later call on this instance then uses that one.
        /// </summary>
        public CloudBlobClient Client { get; set; }

        private CloudStorageAccount CloudAccount { get; set; }

        private MainWindow MainWindow { get; set; }


        /// <summary>
        /// Pairs a model with a name and an order; Order starts at 1000, the same value
        /// GetVersionedModel gives models that get no section-based order.
        /// </summary>
        class DownloadOrderList
        {
            public TheModel Blob { get; set; }
            public string Name { get; set; }
            public int Order { get; set; }

            public DownloadOrderList()
            {
                Order = 1000;
            }
        }
        

        /// <summary>
        /// Thread entry point; the container name arrives as object from Thread.Start. Models
        /// already flagged Downloaded are skipped and the rest are grouped by DownloadOrder in
        /// ascending order, so with orders 1, 3 and 1000 the group for section 0 starts first. Each
        /// group's download is async void, so groups are started one after another without waiting,
        /// while models inside a group download in sequence.
        /// </summary>
        async void DownloadBlobs(object container)
        {
            try
            {
                var files = await ListContainer(container.ToString(), "viewer");

                foreach (var blockblob in files.Models.Where(p => p.Downloaded == false).GroupBy(p => p.DownloadOrder).OrderBy(g => g.Key))
                {
                    FileList ctl = new FileList();
                    foreach (TheModel l in blockblob )
                    {
                        ctl.Models.Add(l);
                    }
                    DownloadBlob(ctl);
                }
            }
            catch (Exception ex)
            {
                // Runs on the worker thread, so any listing error, including a failed Int32.Parse
                // of the container or of version metadata, ends up in this message box.
                MessageBox.Show(ex.Message);
            }

        }
        
        /// <summary>
        /// Looks for a usable local copy in a fixed order: unpacked .arc, then .stl, then the path
        /// itself, and returns null when none exists. For "...\5 T U 2.ver3.arcz" it first checks
        /// "...\5 T U 2.ver3.arc". Replace changes every ".arcz" in the path, and a path without
        /// ".arcz" makes all three checks test the same file.
        /// </summary>
        public string IsDownloaded(string path)
        {
            string returnStr = null;
            if (File.Exists(path.Replace(".arcz", ".arc")))
            {

                returnStr = path.Replace(".arcz", ".arc");

            }
            else if (File.Exists(path.Replace(".arcz", ".stl")))
            {

                returnStr = path.Replace(".arcz", ".stl");

            }
            else if (File.Exists(path))
            {
                returnStr = path;

            }
            return returnStr;
        }

        /// <summary>
        /// Unpacks the first entry of the archive at model.Path into
        /// "&lt;Name&gt;.ver&lt;Version&gt;.arc" beside it, deletes the archive and returns the
        /// .arc path; on any error it shows the message and returns null. Upload archives carry a
        /// single entry at their root, so the first entry is the model file.
        /// </summary>
        public static string ExtractZip(TheModel model)
        {

            try
            {

                using (ZipFile zip = ZipFile.Read(model.Path))
                {
                    foreach (ZipEntry e in zip)
                    {

                        if (!File.Exists(Path.Combine(Path.GetDirectoryName(model.Path), e.FileName)))
                        {
                            // Extracting into a fresh GUID-named folder keeps the entry's own name
                            // from clashing with files in the case folder before it is moved to
                            // its versioned name.
                            var tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                            Directory.CreateDirectory(tempDir);
                            e.Extract(tempDir, ExtractExistingFileAction.OverwriteSilently); // overwrite == true              

                            File.Move(Path.Combine(tempDir, e.FileName), Path.Combine(Path.GetDirectoryName(model.Path), model.Name + ".ver" + model.Version.ToString()) + ".arc");
                            Directory.Delete(tempDir);
                        }
                        // Leaves the loop after the first entry, so any further entries are never
                        // extracted.
                        break;
                    }
                }

                // Removing the archive means the next IsDownloaded call finds the .arc file
                // instead of fetching or unpacking again.
                File.Delete(model.Path);
                // Built the same way as the move target above; with Name "5 T U 2" and Version 3
                // this gives "5 T U 2.ver3.arc".
                return Path.Combine(Path.GetDirectoryName(model.Path), model.Name + ".ver" + model.Version.ToString() + ".arc");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }


            return null;

        }


        public delegate void CloudBlockBlobDownloadedHandler(TheModel blob);

        public delegate void CloudBlobListDownloadedHandler(FileList list);




        /// <summary>
        /// Fetches one model into the per-case cache unless a fresh local copy exists, unpacks it
        /// and raises CloudBlockBlobDownloaded. Any failure shows a message and ends the whole
        /// process.
        /// </summary>
        async Task DownloadBlob(TheModel model)
        {
            try
            {
                var tempmodel = model;
                // Cache folder is keyed by the case number parsed from the container name, so all
                // models of one case share it.
                String downloadPath = Path.GetTempPath() + "\\AViewer\\" + model.Number + "\\";


                if (!Directory.Exists(downloadPath))
                {
                    Directory.CreateDirectory(downloadPath);
                }

                // With Name "5 T U 2" and Version 3 the download target is "...\AViewer\1234\5 T U
                // 2.ver3.arcz" for case 1234; Version here is the renumbered one from
                // GetVersionedModel.
                String path = downloadPath + Path.GetFileNameWithoutExtension(tempmodel.Name) + ".ver" + model.Version + ".arcz";



                var downloadedPath = IsDownloaded(path);

                // A local copy whose last write time is older than the blob's LastModified is
                // deleted so the blob is fetched again; the .Value access assumes the listing
                // filled ModifiedDate.
                if (downloadedPath != null && new FileInfo(downloadedPath).LastWriteTimeUtc < model.ModifiedDate.Value.UtcDateTime)
                {
                    File.Delete(downloadedPath);
                    downloadedPath = null;
                }



                if (downloadedPath == null)
                {



                    // The blob is always written under the .arcz name, so the extension check
                    // below treats every fresh download as an archive to unpack.
                    using (FileStream fileStream = File.Create(path))
                    {
                        await CustomDownloadToStreamAsync(tempmodel.Blob, fileStream);
                        fileStream.Close();
                    }
                    model.Path = path;


                }
                else
                {

                    // Reuses whatever IsDownloaded found, which can be an .arc, an .stl or a
                    // still-packed .arcz.
                    model.Path = IsDownloaded(path);
                }

                // Only a packed file is unpacked; the new .arc gets the current time as its write
                // time, so the freshness check above later compares the blob's change time with
                // the local unpack time.
                if (Path.GetExtension(model.Path) == ".arcz")
                {

                    string outputPath;

                    outputPath = ExtractZip(model);
                    File.SetCreationTimeUtc(outputPath, DateTime.UtcNow);
                    File.SetLastWriteTimeUtc(outputPath, DateTime.UtcNow);
                    model.Path = outputPath;
                }

                // Dispatcher.Invoke blocks this download until the UI thread has run the handler,
                // so models are reported in the order they finish.
                App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action( () =>
                {
                    CloudBlockBlobDownloaded(model);
                }));

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Environment.Exit(0);

            }
        }


        /// <summary>
        /// Entry point with the case number as container name. A "&lt;case&gt;.zip" left in the
        /// AViewer temp folder is unpacked first through CasesZipper; Int32.Parse throws here for a
        /// non-numeric name. The listing and downloads then run on a new thread.
        /// </summary>
        public void DownloadBlobs(string container)
        {

            CasesZipper casesZipper = new CasesZipper();
            string sourcePath = System.IO.Path.GetTempPath() + "\\AViewer\\" + container;

            if (File.Exists(sourcePath + ".zip"))
            {
                casesZipper.UnZipCase(Int32.Parse(container));
            }


            // new Thread(DownloadBlobs) binds to the object overload, since only that one matches
            // ParameterizedThreadStart.
            Thread t = new Thread(DownloadBlobs);

            t.Start(container);

        }

        /// <summary>
        /// Synchronous single download: the blob URI is built from the client's base URI and
        /// fileName, and the token is used as shared access signature credentials. The file is
        /// saved under its last name segment in the current case folder and overwrites an existing
        /// copy.
        /// </summary>
        public string Download(string fileName, string token)
        {
            var blob = new CloudBlockBlob(new Uri(Client.BaseUri, fileName), new Microsoft.WindowsAzure.Storage.Auth.StorageCredentials(token));
            String downloadPath = Path.GetTempPath() + "\\AViewer\\" + MainWindow.caseid + "\\";
            if (!Directory.Exists(downloadPath))
            {
                Directory.CreateDirectory(downloadPath);
            }

            String path = downloadPath + Path.GetFileName(fileName);
            blob.DownloadToFile(path, FileMode.Create);
            return path;
        }

        /// <summary>
        /// Deletes every block blob under the subfolder at any depth, except those whose last name
        /// segment is in exceptList; a null list deletes them all. The container name is lowercased
        /// because storage container names must be lowercase.
        /// </summary>
        public void RemoveAllModelsFromCloud(string containerName, string subFolder, List<string> exceptList = null)
        {
            var blobContainer = Client.GetContainerReference(containerName.ToLower());
            var objects = blobContainer.GetDirectoryReference(subFolder).ListBlobs(true);
            foreach (var blobItem in objects)
            {
                if (!(blobItem is CloudBlockBlob)) continue;

                CloudBlockBlob blob = (CloudBlockBlob)blobItem;
                if (exceptList == null || !exceptList.Contains(Path.GetFileName(blob.Name)))
                {
                    blob.DeleteIfExists();
                }

            }
        }

        /// <summary>
        /// Builds the model list for a case folder. In report mode (onlyReports) it keeps only
        /// blobs that are not model files and flags them IsReport; otherwise it parses each model
        /// file name into setup, type, arch and section, renumbers versions, applies saved
        /// transformations and checks bracket positions. CloudBlobListDownloaded is raised before
        /// the list is returned.
        /// </summary>
        async Task<FileList> ListContainer(string containerName, string subfolder = null, bool onlyReports = false)
        {
            FileList list = new FileList();
            containerName = containerName.ToLower();
            var container = Client.GetContainerReference(containerName);

            // When the subfolder has nothing at its top level, the helper switches to the account
            // below; ConnectionString, CloudAccount and Client stay replaced for every later call
            // on this instance, including uploads and queue notices.
            if (!container.GetDirectoryReference(subfolder).ListBlobs(false).Any())
            {


                ConnectionString = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>";

                CloudAccount = CloudStorageAccount.Parse(ConnectionString);
                Client = this.CloudAccount.CreateCloudBlobClient();
                container = Client.GetContainerReference(containerName);
            }
            // Flat listing (true) returns blobs in nested folders too, skipping folder entries,
            // which the type check below filters in any case.
            var objects = container.GetDirectoryReference(subfolder).ListBlobs(true);
            foreach (var blobItem in objects)
            {





                if (!(blobItem is CloudBlockBlob)) continue;

                CloudBlockBlob blob = (CloudBlockBlob)blobItem;
                // The test matches "100" anywhere in the blob name, folder part included.
                if (blob.Name.Contains("100")) continue; //except for post models
                // Plain substring checks, so a name only has to contain one of these extensions
                // somewhere, not end with it.
                if (!onlyReports && !blob.Name.ToLower().Contains(".stl") && !blob.Name.ToLower().Contains(".3dxml") && !blob.Name.ToLower().Contains(".json") && !blob.Name.ToLower().Contains(".alb")) continue;
                // FetchAttributes fills the metadata, LastModified and ContentMD5 that are copied
                // into the model here and used later for freshness and the regional MD5 check.
                blob.FetchAttributes();

                // Strips two extensions: "/1234/viewer/5 T U 2.ver3.stl" gives "5 T U 2".
                // Int32.Parse of the container name throws for a non-numeric case.
                TheModel m = new TheModel { Number = Int32.Parse(containerName), Name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(blobItem.Uri.LocalPath)), URI = blobItem.Uri, Blob = blob, Metadata = blob.Metadata, ModifiedDate = blob.Properties.LastModified };

                // In report mode every model-format name is skipped, so only the remaining files
                // become report entries.
                if (onlyReports && (blob.Name.ToLower().Contains(".stl") || blob.Name.ToLower().Contains(".3dxml") || blob.Name.ToLower().Contains(".arc") || blob.Name.ToLower().Contains(".json") || blob.Name.ToLower().Contains(".alb"))) continue;



                if (onlyReports)
                {
                    m.IsReport = true;
                    list.Models.Add(m);
                    continue;
                }



                // A last extension longer than five characters, such as a GUID suffix, gets a
                // third segment stripped: "5 T U 2.ver3.stl.<guid>" ends as "5 T U 2".
                if (Path.GetExtension(blobItem.Uri.LocalPath).Length > 5)
                {
                    m.Name = Path.GetFileNameWithoutExtension(m.Name);
                }


                // The "version" metadata is parsed strictly, so a non-numeric value aborts the
                // whole listing.
                if (blob.Metadata.ContainsKey("version"))
                {
                    m.Version = Int32.Parse(blob.Metadata["version"]);
                }

                int intvalue;
                // Names follow "<setup> <type> <arch> <section>"; for "5 T U 2" the setup is 5,
                // and a non-numeric first token falls back to setup 1.
                if (m.Name != null && Int32.TryParse(m.Name.Split(' ')[0], out intvalue))
                    m.SetupNumber = intvalue;
                else
                    m.SetupNumber = 1;

                // The fourth token gives the section, so "5 T U 2" is section 2; a missing or
                // non-numeric token gives section 0.
                if (m.Name != null && m.Name.Split(' ').Count() >= 4 && int.TryParse(m.Name.Split(new char[] { ' ' })[3], out intvalue))
                {
                    m.Section = intvalue;

                } else {
                    m.Section = 0;
                }

                // Any name containing "post" is forced to section 100 and flagged as downloaded,
                // so DownloadBlobs never fetches it.
                if (m.Name != null && m.Name.ToLower().Contains("post")) {
                    m.Section = 100;
                    m.Downloaded = true;
                }

                // The third token sets the arch; the "upper" and "lower" substring checks below
                // override it, and "lower" wins when both appear.
                if (m.Name != null && m.Name.Split(new char[] { ' ' }).Count() >= 3)
                {
                    var datasec = m.Name.Split(new char[] { ' ' })[2].ToLower();
                    switch (datasec)
                    {
                        case "u":
                            m.Arch = TheModel.Arches.Upper;
                            break;
                        case "l":
                            m.Arch = TheModel.Arches.Lower;
                            break;
                    }
                }



                if (m.Name != null && m.Name.ToLower().Contains("upper"))
                {
                    m.Arch = TheModel.Arches.Upper;
                }
                if (m.Name != null && m.Name.ToLower().Contains("lower"))
                {
                    m.Arch = TheModel.Arches.Lower;
                }
                // The second token picks the model type from a single letter; unknown letters
                // leave the type unchanged.
                if (m.Name != null && m.Name.Split(new char[] { ' ' }).Count() >= 2)
                {
                    var datamodel = m.Name.Split(new char[] { ' ' })[1].ToLower();
                    switch (datamodel)
                    {
                        case "b":
                            m.ModelType = TheModel.ModelTypes.Bracket;

                            break;
                        case "t":
                            m.ModelType = TheModel.ModelTypes.Tooth;
                            break;
                        case "d":
                            m.ModelType = TheModel.ModelTypes.Base;

                            break;
                        case "j":
                            m.ModelType = TheModel.ModelTypes.Jig;

                            break;
                        case "r":
                            m.ModelType = TheModel.ModelTypes.Root;

                            break;
                        case "m":
                            m.ModelType = TheModel.ModelTypes.TemporaryRoot;

                            break;
                        case "p":
                            m.ModelType = TheModel.ModelTypes.Print;
                            // Print models are skipped unless left Shift is held or EXPORTPOST.log
                            // sits beside the executable. The keyboard is read through the
                            // dispatcher because this code runs on the worker thread.
                            App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                            {
                                if (!Keyboard.IsKeyDown(Key.LeftShift) && !File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "EXPORTPOST.log"))) m.Downloaded = true;
                            }));

                            break;
                        case "g":
                            m.ModelType = TheModel.ModelTypes.Gum;

                            break; 
                        case "a":
                            m.ModelType = TheModel.ModelTypes.Alb;

                            break;
                    }
                }

              // These substring and last-letter checks run after the token parse and override its
              // type, so "1 B U 3t" ends up a Tooth.
              if (m.Name != null && m.Name.ToLower().Contains("dsm"))
              {
                m.ModelType = TheModel.ModelTypes.Base;
              }

              if (m.Name.ToLower().EndsWith("t"))
              {
                m.ModelType = TheModel.ModelTypes.Tooth;
              }  
              if (m.Name.ToLower().EndsWith("j"))
              {
                m.ModelType = TheModel.ModelTypes.Jig;
              }  
              if (m.Name.ToLower().EndsWith("m"))
              {
                m.ModelType = TheModel.ModelTypes.TemporaryRoot;
              }

                list.Models.Add(m);
            }
            // Renumbering happens before the transformation match below, so saved file names are
            // compared with the canonical names and versions.
            if (!onlyReports) list = GetVersionedModel(list);

            // Each saved entry names a file as "<Name>.ver<Version>.arc"; its type and arch,
            // together with each stored section and revision, pick the model that receives the
            // transform. A missing key, parse error or unmatched model abandons only that entry.
            if (MainWindow.MainViewModel.Transformations != null)
            {
                foreach (DataProperty item in MainWindow.MainViewModel.Transformations.ExtendedProperties)
                {
                    try
                    {
                        var file = list.Models.First(p => String.Format("{0}.ver{1}.arc",p.Name, p.Version) == item.ExtendedProperties["Filename"].Value);
                        var newindex = Int32.Parse(item.ExtendedProperties["Index"].Value);
                        foreach (DataProperty t in item.ExtendedProperties["TransformationsCollection"].ExtendedProperties)
                        {
                            var section = Int32.Parse(t.ExtendedProperties["Section"].Value);
                            var revision = Int32.Parse(t.ExtendedProperties["Revision"].Value);
                            var tr = t.ExtendedProperties["Transformation"].ExtendedProperties.ToTransform3D();
                            var model = list.Models.FirstOrDefault(p => (p.Section == section &&
                                                                        p.Version == revision && p.ModelType == file.ModelType && p.Arch == file.Arch));
                            model.Transformation = tr;

                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
            }

            // When bracket models exist, saved positions count only if every one exists in the
            // temp folder, and each bracket model's ModifiedDate must match some position's parent
            // model; otherwise the positions are cleared.
            if (list.Models.Any(p => p.ModelType == TheModel.ModelTypes.Bracket))
            {

                var useTempBracket = true;
                var bracketPositions = await MainWindow.MainViewModel.ReadBracketPositions();

                if (bracketPositions != null)
                {
                    foreach (var pos in bracketPositions)
                    {
                        if (pos.ExistInTemp()) continue;
                        useTempBracket = false;
                    }
                }
                else
                {
                    useTempBracket = false;
                }


                if (useTempBracket)
                {
                    foreach (var item in list.Models.Where(p => p.ModelType == TheModel.ModelTypes.Bracket))
                    {
                        var any = bracketPositions.Any(p =>
                        {
                            if (p.ParentTheModel.ModifiedDate == item.ModifiedDate) return true;
                            return false;
                        });
                        if (any == false)
                        {
                            MainWindow.MainViewModel.BracketPositions = null;
                            break;

                        }
                    }


                }
                else
                {
                    MainWindow.MainViewModel.BracketPositions = null;
                }

                // With no positions left, every bracket model is flagged for download again, which
                // also covers brackets in older versions ordered 1000.
                if (MainWindow.MainViewModel.BracketPositions == null)
                {
                    foreach (var item in list.Models.Where(p => p.ModelType == TheModel.ModelTypes.Bracket))
                    {
                        item.Downloaded = false;
                    }
                }

            }

            // The view model's bracket positions are cleared on every path before the list is
            // published.
            MainWindow.MainViewModel.BracketPositions = null;

            CloudBlobListDownloaded(list);

            return list;
        }

        /// <summary>
        /// Rebuilds the canonical name "&lt;setup&gt; &lt;type letter&gt; &lt;arch letter&gt;
        /// &lt;section&gt;", e.g. setup 5, Tooth, Upper, section 2 gives "5 T U 2". An unset arch
        /// or an unlisted type adds no token.
        /// </summary>
        static string GetNamebyModelDetails(TheModel model)
        {
            string name = "";
            name = name + model.SetupNumber.ToString() + " ";

            switch (model.ModelType)
            {
                case TheModel.ModelTypes.Bracket:
                    name = name + "B ";
                    break;
                case TheModel.ModelTypes.Tooth:
                    name = name + "T ";
                    break;
                case TheModel.ModelTypes.Base:
                    name = name + "D ";
                    break;
                case TheModel.ModelTypes.Jig:
                    name = name + "J ";
                    break;
                case TheModel.ModelTypes.Root:
                    name = name + "R ";
                    break;
                case TheModel.ModelTypes.TemporaryRoot:
                    name = name + "M ";
                    break;
                case TheModel.ModelTypes.Gum:
                    name = name + "G ";
                    break;
                case TheModel.ModelTypes.Alb:
                    name = name + "A ";
                    break;
                    case TheModel.ModelTypes.Print:
                    name = name + "P ";
                    break;
            }

            switch (model.Arch)
            {
                case TheModel.Arches.Upper:
                    name = name + "U ";
                    break;
                case TheModel.Arches.Lower:
                    name = name + "L ";
                    break;
            }
            name = name + model.Section.ToString();
            return name;
        }

        /// <summary>
        /// Renumbers versions per (section, arch, type, setup) group and assigns download order.
        /// Items are sorted by version, then modification time, both newest first, before grouping,
        /// so the first item holds the highest metadata version if any is set. Versions count down
        /// from that value, or from the group size when all are 0: three unversioned items become
        /// 3, 2, 1 by date, and a group led by version 5 becomes 5, 4, 3. Every model is then
        /// renamed canonically.
        /// </summary>
        public FileList GetVersionedModel(FileList modellist)
        {
            var finallist = new List<List<TheModel>>();
            var temp = from p in modellist.Models
                orderby p.Version descending, p.ModifiedDate descending
                group p by new {p.Section, p.Arch, p.ModelType, p.SetupNumber}
                into g
                select g.ToList();

            var tem2 = modellist.Models.Select(p => p.Section).Distinct().OrderBy(p => p);

            foreach (var item in temp)
            {
                int? lastRevision = new int?();
                foreach (var m in item)
                {

                    if (lastRevision == null && m.Version != 0)
                    {
                        lastRevision = m.Version;
                    }
                    else if (lastRevision == null)
                    {
                        lastRevision = item.Count;
                    }

                    m.Version = (lastRevision--).Value;
                    m.Name = GetNamebyModelDetails(m);


                }
            }



            // Only the newest version in each group gets DownloadOrder = section + 1, so section 0
            // downloads first with order 1 and section 2 gets 3.
            foreach (var section in tem2)
            {
              var query = modellist.Models.Where(p=>p.Section == section);


              foreach (var item in query)
              {
                var file = modellist.Models.Where(p => p.ModelType == item.ModelType)
                  .Where(p => p.SetupNumber == item.SetupNumber).Where(p => p.Arch == item.Arch)
                  .Where(p => p.Section == item.Section).OrderByDescending(p => p.Version).FirstOrDefault();


                file.DownloadOrder = section + 1;

              }
              


            }

            // Models left at order 0, the older versions, get 1000 and form the last download
            // group.
            foreach (var files in modellist.Models.Where(p=>p.DownloadOrder ==0))
            {
              files.DownloadOrder = 1000;
            }






            return modellist;
        }
        public async Task<bool> UploadFileToCloud(string path, string cloudFolder = "viewer")
        {
            try
            {
                // A leftover zip of the same name is removed first, so a new archive is always
                // written.
                string zipPath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(path) + ".zip";
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                var zip = new ZipFile(zipPath);
                // The empty directory path stores the file at the archive root as its only entry,
                // which ExtractZip later takes as the first entry.
                zip.AddFile(path, "");
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                zip.Save();


                // Container is the numeric case id and is created if missing, so the first upload
                // of a case also creates its container.
                CloudBlobContainer container = Client.GetContainerReference(MainWindow.caseid.ToString());
                container.CreateIfNotExists();

                var guid = Guid.NewGuid();

                CloudBlockBlob existingBlockBlob = container.GetBlockBlobReference(cloudFolder + "/" + Path.GetFileName(path));
                CloudBlockBlob blockBlob = container.GetBlockBlobReference(cloudFolder + "/" + Path.GetFileName(path) + "." + guid);

                using (FileStream fileStream = File.OpenRead(zipPath))
                {
                    blockBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);
                    blockBlob.UploadFromStream(fileStream);
                    existingBlockBlob.StartCopy(blockBlob);
                    blockBlob.Delete();
                    NotifyQueue(MainWindow.caseid);
                }

                File.Delete(zipPath);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same upload as UploadFileToCloud, but the transfer runs through BlobTransfer with
        /// progress on the main window's bar. The returned task completes in the completion
        /// handler, or faults when a step before the transfer throws.
        /// </summary>
        public Task<bool> UploadFileToCloud2(string path, string cloudFolder = "viewer")
        {
            var tsc = new TaskCompletionSource<bool>();
            try
            {
                string zipPath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(path) + ".zip";
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                var zip = new ZipFile(zipPath);
                zip.AddFile(path, "");
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                zip.Save();


                CloudBlobContainer container = Client.GetContainerReference(MainWindow.caseid.ToString());
                container.CreateIfNotExists();

                var guid = Guid.NewGuid();
                CloudBlockBlob existingBlockBlob = container.GetBlockBlobReference(cloudFolder + "/" + Path.GetFileName(path));
                CloudBlockBlob blockBlob = container.GetBlockBlobReference(cloudFolder + "/" + Path.GetFileName(path) + "." + guid);

                blockBlob.DeleteIfExists(DeleteSnapshotsOption.IncludeSnapshots);

                CloudStorage.BlobTransferUI.BlobTransfer transfer = new CloudStorage.BlobTransferUI.BlobTransfer();


                // Progress events are marshalled through the window's dispatcher before the bar is
                // touched; the maximum is reset to the byte total on each update.
                transfer.TransferProgressChanged +=
                    (s, e) => MainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        MainWindow.LoadingProgressBar.Visibility = Visibility.Visible;
                        MainWindow.LoadingProgressBar.Maximum = e.TotalBytesToSend;
                        MainWindow.LoadingProgressBar.Value = e.BytesSent;
                    }));

                // Copy, cleanup and queue notice run only after the transfer reports completion,
                // on the UI thread; the task's result is set before the queue message is sent.
                transfer.TransferCompleted += (s, e) => MainWindow.Dispatcher.Invoke(new Action(() =>
                {
                    existingBlockBlob.StartCopy(blockBlob);
                    blockBlob.Delete();
                    File.Delete(zipPath);
                    MainWindow.LoadingProgressBar.Visibility = Visibility.Collapsed;
                    tsc.SetResult(true);
                    NotifyQueue(MainWindow.caseid);
                }));

                transfer.UploadBlobAsync(blockBlob, zipPath);




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                tsc.SetException(ex);
            }


            return tsc.Task;
        }

        /// <summary>
        /// Posts the case id as text to "savedqueue", creating the queue if needed; it uses
        /// whichever account CloudAccount holds at the time.
        /// </summary>
        private void NotifyQueue(int container)
        {
            var queueClient = CloudAccount.CreateCloudQueueClient();
            var queue = queueClient.GetQueueReference("savedqueue");
            queue.CreateIfNotExists();

            var message = new CloudQueueMessage(container.ToString());
            queue.AddMessage(message);
        }

        /// <summary>
        /// With the Australia flag set, it first tries the blob with the same name in the case
        /// container of a regional account. That copy is used only if it exists and its ContentMD5
        /// equals the source's; Exists also loads the regional blob's properties for this
        /// comparison.
        /// </summary>
        async Task CustomDownloadToStreamAsync(CloudBlockBlob blob, FileStream fileStream)
        {
            if (MainWindow.Australia)
            {
                CloudStorageAccount account = CloudStorageAccount.Parse("DefaultEndpointsProtocol=https;AccountName=<regional-storage-account-name>;AccountKey=<regional-storage-account-key>;EndpointSuffix=core.windows.net");
                var _client = account.CreateCloudBlobClient();
                var _container = _client.GetContainerReference(MainWindow.caseid.ToString());
                CloudBlockBlob existingBlockBlob = _container.GetBlockBlobReference(blob.Name);

                if (existingBlockBlob.Exists() && existingBlockBlob.Properties.ContentMD5 == blob.Properties.ContentMD5)
                {
                    try
                    {
                        await existingBlockBlob.DownloadToStreamAsync(fileStream);
                        return;
                    }
                    catch (Exception)
                    {
                        // A failed regional download may have written partial data, so the stream
                        // is emptied and rewound before the main blob is downloaded into it.
                        fileStream.SetLength(0);
                        fileStream.Position = 0;
                        
                    }
                }


            }
           

            // Default path, also the fallback when the regional copy is missing, differs in MD5 or
            // fails.
            await blob.DownloadToStreamAsync(fileStream);
        }
        /// <summary>
        /// Downloads one DownloadOrder group model by model; being async void, its caller does not
        /// wait for it, and each model's own errors are handled inside DownloadBlob(TheModel).
        /// </summary>
        async void DownloadBlob(FileList blockblob)
        {
            foreach (TheModel item in blockblob.Models)
            {
                await DownloadBlob(item);

            }
        }

    }


}
