using System.IO;
using Ionic.Zip;

namespace DalreMex
{
    /// <summary>
    /// The offline copy of a case: %TEMP%\AViewer\&lt;caseid&gt;.zip holds the case folder %TEMP%\AViewer\&lt;caseid&gt;.
    /// </summary>
    public class CasesZipper
    {
        public void UnZipCase(int caseId)
        {
            var root = Path.Combine(Path.GetTempPath(), "AViewer");
            var caseFolder = Path.Combine(root, caseId.ToString());
            Directory.CreateDirectory(caseFolder);

            // ZipFile.Read throws when the zip is missing. Files already in the case folder are
            // overwritten by the archive's copies.
            using (ZipFile zip = ZipFile.Read(Path.Combine(root, caseId + ".zip")))
            {
                zip.ExtractAll(caseFolder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
