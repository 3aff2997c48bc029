/*
 * Backs up and restores the program's temporary .ini files. SaveAnalisys copies every temp-folder
 * .ini file whose name starts with "OI" into a new GUID-named subfolder of the "OI Analisys"
 * folder under the user's Personal folder. LoadAnalisys copies all files from the most recently
 * written subfolder back into the temp folder. Both swallow any exception, so a failed copy leaves
 * no trace.
 */
using System;
using System.Linq;
using System.IO;

namespace LanbeZa
{
    class AnalisysHelper
    {
        public static void SaveAnalisys()
        {
            try
            {
                var files = Directory.GetFiles(Path.GetTempPath(), "*.ini").Where(p => Path.GetFileName(p).StartsWith("OI"));
                if (files.Count() > 0)
                {
                    string dir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\OI Analisys\" + Guid.NewGuid().ToString();
                    Directory.CreateDirectory(dir);
                    // GetDirectoryName of the new GUID folder yields its parent "OI Analisys"
                    // folder, so the attribute is set on that parent, not on the GUID folder.
                    DirectoryInfo d = new DirectoryInfo(Path.GetDirectoryName(dir));
                    d.Attributes = FileAttributes.Hidden;
                    foreach (var file in files)
                    {
                        File.Copy(file, dir + @"\" + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception) { }
        }
        public static void LoadAnalisys()
        {
            try
            {
                var tmpdir = Path.GetTempPath();
                // Newest by LastWriteTimeUtc wins, so the latest SaveAnalisys is restored.
                var olddir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\OI Analisys\").GetDirectories("*", SearchOption.TopDirectoryOnly)
                    .Select(p => new { path = p.FullName, modifieddate = p.LastWriteTimeUtc }).OrderByDescending(p => p.modifieddate).FirstOrDefault();
                if (olddir != null)
                {
                    var files = Directory.GetFiles(olddir.path, "*.*");
                    foreach (var file in files)
                    {
                        File.Copy(file, tmpdir + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
