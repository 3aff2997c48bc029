/*
 * Recovers saved revisions from a crash file under the temp "AViewer" folder, cleans up the case's
 * temp files, and fits root meshes to the teeth of each arch. ReplaceWithRoots pairs each tooth
 * with a temporary root by mesh vertex count. GetMyRoot then finds the real root under that
 * temporary root with a +Z ray. The tooth's transform is copied onto both roots, and the long
 * roots are cut with a plane offset from each arch's index-0 root. The other members step through
 * TeethIDs using CurrentToothIdIndex, load tooth numbers from a JSON file, compress text as
 * length-prefixed gzip in Base64, and refresh gum data on every base.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using DalreMex.Modeling;
using DalreMex.Models;
using DalreMex.Extensions;
using DigitalRune.Geometry.Meshes;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using DalreMex.Helpers;
using System.Windows.Media;
using System.Windows.Controls;
using Ionic.Zip;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3 = System.Windows.Media.Media3D.Vector3D;
using System.Xml.Serialization;
using Ionic.Zlib;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Security.Policy;

namespace DalreMex
{
    public partial class MainViewModel : Observable
    {
        /// <summary>
        /// Reads the crash file named after CaseID, parses it with ReadRevisions and opens the
        /// result. StreamReader throws if the file is missing, and the method returns true whenever
        /// nothing throws. The file is deleted only after OpenRevision returns, so a failure while
        /// reading, parsing or opening leaves the crash file in place.
        /// </summary>
        public bool LoadRevisionsFromCrash()
        {
            string originFilePath = Path.Combine(Path.GetTempPath(), "AViewer", "Crash", CaseID + ".rev");
            string text = "";
            using (StreamReader sr = new StreamReader(originFilePath))
            {
                text = sr.ReadToEnd();
            }
            IDictionary<string, CloudRevision> cloudRevisions = ReadRevisions(text);
            CloudRevisions = cloudRevisions;
            OpenRevision();
            DeleteCrashFile();
            return true;
        }

        public void DeleteCrashFile()
        {
            // This path must match the one built in LoadRevisionsFromCrash. Any error while
            // deleting is swallowed, so the call never fails because of the crash file.
            string originFilePath = Path.Combine(Path.GetTempPath(), "AViewer", "Crash", CaseID + ".rev");
            if (File.Exists(originFilePath))
            {
                try
                {
                    File.Delete(originFilePath);
                }

                catch (Exception) { }
            }
        }

        /// <summary>
        /// Deletes the case's local files: the downloaded models and the crash file.
        /// </summary>
        public void DeleteAllTemp()
        {
            // The crash file sits in the shared "Crash" folder rather than in the case folder, so
            // it is deleted separately. The recursive directory delete below has no catch, so its
            // errors reach the caller.
            DeleteCrashFile();
            string casePath = Path.Combine(Path.GetTempPath(), "AViewer", CaseID.ToString());
            if (Directory.Exists(casePath))
            {
                Directory.Delete(casePath, true);
            }
        }

        async Task<bool> SaveRevisionsToCloud()
        {
            return true;
        }
        /// <summary>
        /// Clears BracketPointsFromCloud on every bracket revision. A revision may already be a
        /// CloudBracketRevision, or it may be an untyped object whose text contains that property
        /// name, in which case it is deserialized from that text. The cleared typed object is
        /// stored back, so afterwards the item holds a CloudBracketRevision. If deserialization
        /// fails, a message box is shown and the item is left unchanged.
        /// </summary>
        private void CleanBracketPoints(IDictionary<string, CloudRevision> cloudRevisions)
        {
            foreach (var cr in cloudRevisions)
            {
                foreach (var crr in cr.Value.CloudItemRevisions)
                {
                    CloudBracketRevision cloudBracketRevision = null;
                    if (crr.Revision is CloudBracketRevision)
                        cloudBracketRevision = (CloudBracketRevision)crr.Revision;
                    else if (crr.Revision.ToString().Contains("BracketPointsFromCloud"))
                    {
                        try
                        {
                            cloudBracketRevision = JsonConvert.DeserializeObject<CloudBracketRevision>(crr.Revision.ToString());

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                    if (cloudBracketRevision != null)
                    {
                        cloudBracketRevision.BracketPointsFromCloud = null;
                        crr.Revision = cloudBracketRevision;
                    }
                }
            }
        }
        /// <summary>
        /// Revisions keyed by string; LoadRevisionsFromCrash sets this before calling OpenRevision.
        /// </summary>
        public IDictionary<string, CloudRevision> CloudRevisions { get; set; }
        /// <summary>
        /// Casts a ray along +Z from the temporary root's center and keeps hits on real roots of
        /// the same arch. It returns the nearest of those hits, or null when the ray hits no such
        /// root.
        /// </summary>
        public RootGalronexVisual3D GetMyRoot(TemporaryRootGalronexVisual3D tr)
        {
            IEnumerable<HelixToolkit.Wpf.Viewport3DHelper.HitResult> hitResults = Model.FindRayHits(tr.Center,
                    new Vector3D(0, 0, 1)).Where(p => p.Visual is RootGalronexVisual3D && (p.Visual as RootGalronexVisual3D).ParentTheModel.Arch == tr.ParentTheModel.Arch);

            var hitVisuals = hitResults.OrderBy(p => p.Distance).Select(p => p.Visual as RootGalronexVisual3D);
            return hitVisuals.FirstOrDefault();
        }

        /// <summary>
        /// The area the visuals cover in the view plane (X, Y) under the given transform; empty when there is none.
        /// </summary>
        public Rect FindViewPortBounds(IEnumerable<Visual3D> visuals, Transform3D transform)
        {
            var bounds = Rect3D.Empty;
            foreach (var visual in visuals.Where(p => p != null))
            {
                bounds.Union(Visual3DHelper.FindBounds(visual, transform));
            }
            // Null visuals were skipped above, and the Z extent is dropped here. For example, a
            // box from X 1 to 3 and Y 2 to 5 gives Rect(1, 2, 2, 3).
            return bounds.IsEmpty ? Rect.Empty : new Rect(bounds.X, bounds.Y, bounds.SizeX, bounds.SizeY);
        }
        /// <summary>
        /// Output is Base64 of a 4-byte original UTF-8 length, in BitConverter's byte order,
        /// followed by the gzip data. Null or empty text yields an empty string.
        /// </summary>
        static String Compress(String text)
        {
            if (String.IsNullOrEmpty(text))
                return String.Empty;
            var inputBytes = Encoding.UTF8.GetBytes(text);
            var outputStream = new MemoryStream();
            // The gzip stream must be disposed before reading so its trailer is written; leaveOpen
            // keeps the memory stream usable afterwards.
            using (var gZipStream = new GZipStream(outputStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(inputBytes, 0, inputBytes.Length);
            }
            outputStream.Position = 0;
            var outStream = new MemoryStream();
            var outputbytes = new byte[outputStream.Length];
            outputStream.Read(outputbytes, 0, outputbytes.Length);
            var buffer = new byte[outputbytes.Length + 4];
            Buffer.BlockCopy(outputbytes, 0, buffer, 4, outputbytes.Length);
            // The length prefix lets Decompress size its buffer. For example, "abc" is 3 bytes, so
            // the prefix holds 3.
            Buffer.BlockCopy(BitConverter.GetBytes(inputBytes.Length), 0, buffer, 0, 4);
            return Convert.ToBase64String(buffer);
        }
        /// <summary>
        /// Reverses Compress: it reads the 4-byte length, then inflates the remaining bytes into a
        /// buffer of exactly that size.
        /// </summary>
        static String Decompress(String compressedText)
        {
            if (String.IsNullOrEmpty(compressedText))
                return String.Empty;
            var gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                var dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);
                var buffer = new byte[dataLength];
                // Rewinds the stream so the gzip reader starts at the first compressed byte rather
                // than at the end left by Write.
                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    gZipStream.Read(buffer, 0, buffer.Length);
                }
                return Encoding.UTF8.GetString(buffer);
            }
        }
        /// <summary>
        /// upper and lower are the Y offsets of the root cut plane from each arch's index-0 root
        /// center.
        /// </summary>
        public void ReplaceWithRoots(double upper = 2, double lower = 2)
        {
            foreach (var tooth in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == TheModel.Arches.Upper))
            {
                // A tooth is paired with the temporary root whose mesh has the same vertex count.
                // In this upper loop, First throws if no such root exists.
                var toothPointsCount = tooth.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count;
                var tempToothRootVisual3D = AllVisuals.OfType<TemporaryRootGalronexVisual3D>().First(p =>
                    p.ParentTheModel.Arch == TheModel.Arches.Upper &&
                    p.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count == toothPointsCount);
                var toothRootVisual3D = GetMyRoot(tempToothRootVisual3D);
                if (toothRootVisual3D != null)
                {
                    toothRootVisual3D.MyTooth = tooth;
                    // The same transform goes on both roots so the real root moves with its tooth.
                    var transform = tempToothRootVisual3D.GetTransform3D(tooth);
                    tempToothRootVisual3D.Transform = transform;
                    toothRootVisual3D.Transform = transform;
                }
            }
            foreach (var tooth in AllVisuals.OfType<ToothGalronexVisual3D>().Where(p => p.ParentTheModel.Arch == TheModel.Arches.Lower))
            {
                // Unlike in the upper loop, any failure here, including a missing temporary root,
                // just skips that tooth.
                try
                {
                    var toothPointsCount = tooth.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count;
                    var tempToothRootVisual3D = AllVisuals.OfType<TemporaryRootGalronexVisual3D>().First(p =>
                        p.ParentTheModel.Arch == TheModel.Arches.Lower &&
                        p.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D().Positions.Count == toothPointsCount);
                    var toothRootVisual3D = GetMyRoot(tempToothRootVisual3D);
                    if (toothRootVisual3D != null)
                    {
                        toothRootVisual3D.MyTooth = tooth;
                        var transform = tempToothRootVisual3D.GetTransform3D(tooth);
                        tempToothRootVisual3D.Transform = transform;
                        toothRootVisual3D.Transform = transform;
                    }
                }
                catch (Exception) { }

            }
            
            // First throws if either arch has no root with index 0.
            var upperRoot = AllVisuals.OfType<RootGalronexVisual3D>().First(p => p.ParentTheModel.Arch == TheModel.Arches.Upper && p.Index == 0);
            var lowerRoot = AllVisuals.OfType<RootGalronexVisual3D>().First(p => p.ParentTheModel.Arch == TheModel.Arches.Lower && p.Index == 0);
            // Only roots with more than 1000 positions are cut.
            foreach (var tooth in AllVisuals.OfType<RootGalronexVisual3D>().Where(p => p.PositionsCount > 1000))
            {
                try
                {
                    // The mesh positions are in the root's local space, so the world cut point and
                    // normal are mapped back through the inverse transform.
                    var localToRoot = (Transform3D) tooth.Transform.Inverse;
                    // The normal is -Y for the upper arch and +Y for the lower. For example, an
                    // upper center at Y 10 with upper 2 gives a plane at Y 12 with normal
                    // (0,-1,0). A lower center at Y -10 with lower 2 gives Y -12 with normal +Y.
                    var baseCutVector = -1;
                    var baseCutPoint = upperRoot.Center;
                    if (tooth.ParentTheModel.Arch == TheModel.Arches.Lower)
                    {
                        baseCutPoint = lowerRoot.Center;
                        baseCutVector = 1;
                        baseCutPoint.Y -= lower;
                    }
                    else
                    {
                        baseCutPoint.Y += upper;
                    }
                    baseCutPoint = localToRoot.Transform(baseCutPoint);
                    var cutMesh = MeshGeometryHelper.Cut(tooth.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D(),
                        baseCutPoint,
                        localToRoot.Transform(new Vector3D(0, baseCutVector, 0)));
                    var cutMesh2 = GalronexHelpers.MeshPlaneCut(cutMesh, tooth.Content.ToGeometryModel3D().Geometry.ToMeshGeometry3D(), new Plane3D(baseCutPoint, localToRoot.Transform(new Vector3D(0, baseCutVector, 0))));
                    var rootCutCollection = new Point3DCollection();
                    // The cut positions are mapped back through the root transform before being
                    // written out.
                    foreach (var crp in cutMesh2.Positions)
                    {
                        rootCutCollection.Add(tooth.Transform.Transform(crp));
                    }
                    // This replaces the geometry of the tooth linked as MyTooth in the loops
                    // above. A root without a linked tooth throws here, and the catch swallows it.
                    tooth.MyTooth.Content.ToGeometryModel3D().Geometry = new MeshGeometry3D()
                    {
                        Positions = rootCutCollection,
                        Normals = cutMesh2.Normals,
                        TextureCoordinates = cutMesh2.TextureCoordinates,
                        TriangleIndices = cutMesh2.TriangleIndices
                    };
                }
                catch (Exception) { }
            }
        }

        public void CurrentToothIdNext()
        {
            // Wraps around: with 4 IDs, index 3 goes to 0. If TeethIDs is empty, the lookup below
            // throws.
            if (CurrentToothIdIndex + 1 > TeethIDs.Count - 1)
            {
                CurrentToothIdIndex = 0;
            }
            else
            {
                CurrentToothIdIndex++;
            }
            CurrentToothID = TeethIDs[CurrentToothIdIndex];
        }

        public int CurrentToothIdIndex { get; set; }

        /// <summary>
        /// Rebuilt on every access; it includes only teeth that have an ID, sorted by ToothIdIndex.
        /// </summary>
        public List<ToothGalronexVisual3D> Tooths
        {
            get
            {
                return
                    AllVisuals.OfType<ToothGalronexVisual3D>()
                        .Where(p => p.ToothId != null)
                        .OrderBy(p => p.ToothIdIndex)
                        .ToList();
            }
        }

        public List<BaseGalronexVisual3D> Bases
        {
            get
            {
                return AllVisuals.OfType<BaseGalronexVisual3D>().ToList();
            }
        }

        public IEnumerable<BracketGalronexVisual3D> Brackets
        {
            get
            {
                // Lazy; each enumeration rebuilds Tooths and takes only the teeth that have a
                // bracket.
                return Tooths.Where(p => p.MyBracket != null).Select(p => p.MyBracket);
            }
        }

        public List<EdgePoint> EdgePoints { get; set; }

        public void CurrentToothIdPrevious()
        {
            // Unlike CurrentToothIdNext, this clamps at 0 instead of wrapping.
            if (CurrentToothIdIndex - 1 < 0)
            {
                CurrentToothIdIndex = 0;
            }
            else
            {
                CurrentToothIdIndex--;
            }
            CurrentToothID = TeethIDs[CurrentToothIdIndex];
        }

        public void LoadGum()
        {
            foreach (var ab in Bases)
            {
                ab.LoadGumPointsFromFile();
            }
        }

        public void LoadTeethNumbers()
        {
            // Reads from the folder of mainWindow.caseid, not CaseID. When the file is missing,
            // tooth IDs stay as they are.
            string cpath = Path.GetTempPath() + @"\AViewer\" + mainWindow.caseid + @"\ToothNumbers.txt";
            if (!File.Exists(cpath))
                return;
            StreamReader sr = new StreamReader(cpath);
            var list = JsonConvert.DeserializeObject<List<ToothAxisData>>(sr.ReadToEnd());
            sr.Close();
            sr.Dispose();
            foreach (var item in list)
            {
                // Teeth are matched by their TotalPoints and DistinctPoints counts. The first
                // match wins, and entries that match no tooth are ignored.
                var ctoo = AllVisuals.OfType<ToothGalronexVisual3D>().FirstOrDefault(p => p.TotalPoints == item.TotalPoints && p.DistinctPoints == item.DistinctPoints);
                if (ctoo != null)
                {
                    ctoo.ToothIdIndex = item.ToothIdIndex;
                    // The ID is taken from TeethIDs at the stored index, so that index must lie
                    // within TeethIDs.
                    ctoo.ToothId = TeethIDs[ctoo.ToothIdIndex];
                }
            }
        }

        /// <summary>
        /// A null section is passed on to every base unchanged.
        /// </summary>
        public void RefreshGum(int? section = null, bool updateVisual = false)
        {
            {
                foreach (var ab in Bases)
                {
                    ab.UpdateGum(section, updateVisual);
                }
            }

        }

        public void RefreshGum(bool allSections)
        {
            // When allSections is true, it refreshes each slider tick, returns to the saved
            // section, and then resets each base's last refreshed section to -1 before
            // RefreshGumSection runs.
            if (!allSections)
                RefreshGum();
            else
            {
                //You need to save current used section
                var curSec = ModelStatus.Section;
                foreach (int sec in mainWindow.SectionsSlider.Ticks)
                {
                    RefreshGum(sec);
                }
                // And at last return into current used section
                MoveTo(curSec);
                foreach (var ab in Bases)
                {
                    ab.LastGumSectionRefreshed = -1;
                    ab.RefreshGumSection();
                }
            }
        }
    }
}
