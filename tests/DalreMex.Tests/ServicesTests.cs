/*
 * Checks that CasesZipper.UnZipCase, given only a case id, finds <id>.zip under the temp AViewer
 * folder and unpacks it into the folder named by the id. The extracted files must replace the
 * existing ones and keep the zip's subfolders.
 */
using System;
using System.IO;
using DalreMex;
using Ionic.Zip;
using Xunit;

namespace DalreMex.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void UnZipCase_ExtractsTheCaseZipIntoTheCaseFolder_OverwritingOldFiles()
        {
            // Random.Next leaves out its upper bound, so the id is a nine-digit value from
            // 900000000 to 999999998.
            int caseId = new Random().Next(900000000, 999999999);
            var root = Path.Combine(Path.GetTempPath(), "AViewer");
            var caseFolder = Path.Combine(root, caseId.ToString());
            var zipPath = Path.Combine(root, caseId + ".zip");
            Directory.CreateDirectory(caseFolder);
            // The file already holds "old", so reading "new" afterwards shows extraction overwrote
            // it.
            File.WriteAllText(Path.Combine(caseFolder, "1 T U 0.ver1.arc"), "old");
            try
            {
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("1 T U 0.ver1.arc", "new");
                    zip.AddEntry("viewer/gum.json", "{}");
                    zip.Save(zipPath);
                }

                new CasesZipper().UnZipCase(caseId);

                Assert.Equal("new", File.ReadAllText(Path.Combine(caseFolder, "1 T U 0.ver1.arc")));
                Assert.Equal("{}", File.ReadAllText(Path.Combine(caseFolder, "viewer", "gum.json")));
            }
            finally
            {
                // Runs even when an assert fails; the recursive delete is needed because
                // extraction adds the viewer subfolder.
                File.Delete(zipPath);
                Directory.Delete(caseFolder, true);
            }
        }
    }
}
