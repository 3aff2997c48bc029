/*
 * Runs an OpenSCAD script from the Scripts folder beside the assembly with variable overrides,
 * exports it to a temporary STL file and loads that file as a WPF 3D model group. ImportFile kills
 * running openscad processes and finds the executable through the uninstall registry key. It then
 * builds the command line with ParamsToString and EscapeValue, waits for OpenSCAD to exit and
 * reads the output with HelixToolkit's STL reader. It returns null when OpenSCAD isn't registered
 * or no output file appears.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;

namespace OpenSCADImporter
{
    public class Importer
    {
        public Importer() { }

        public Model3DGroup ImportFile(string script, Dictionary<string, string> parameters)
        {
            // Any running openscad instance is killed first, and a failed kill is ignored.
            Process[] pName = Process.GetProcessesByName("openscad");
            foreach (Process p in pName)
            {
                try
                {
                    p.Kill();
                }
                catch (Exception ex)
                {
                    // If you don't have rights we will discard the exception
                }                
            }

            // The 64-bit registry view is checked first, and the 32-bit view is only a fallback.
            RegistryKey openScadKey64 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\OpenSCAD");
            RegistryKey  openScadKey32 = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\OpenSCAD");
            RegistryKey openScadKey = openScadKey64;
            if (openScadKey == null)
            {
                openScadKey = openScadKey32;
            }

            if (openScadKey != null)
            {
                // The executable is assumed to sit in the same directory as the uninstaller.
                string openScadDir = Path.GetDirectoryName(openScadKey.GetValue("UninstallString").ToString()) + @"\openscad.exe";
                // GetTempFileName creates its own empty file, so the appended suffix gives a new
                // path, and File.Exists below only sees OpenSCAD's output.
                string fileName = Path.GetTempFileName() + ".stl";
                string scriptsDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Scripts"));
                string scriptPath = Path.GetFullPath(Path.Combine(scriptsDir, script + ".scad"));
                // The trailing separator keeps a sibling such as "ScriptsOld" from passing, and a
                // name like "..\x" resolves above Scripts and throws.
                if (!scriptPath.StartsWith(scriptsDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("Script must be located in the Scripts folder.", "script");

                // For {"w":"5"} this builds -o "tmp.stl" -D "w=\"5\";" "script.scad".
                string argParams = "-o \"";
                argParams += fileName;
                argParams += "\" -D \"";
                argParams += ParamsToString(parameters);
                argParams += "\" \"";
                argParams += scriptPath;
                argParams += "\"";
                Process exporter = Process.Start(openScadDir, argParams);

                // Polls every 100 ms until OpenSCAD exits, with no timeout.
                while (exporter != null && !exporter.WaitForExit(100))  
                { 
                    /* Wait until OpenSCAD has exported the STL file */
                }

                HelixToolkit.Wpf.StLReader stlReader = new HelixToolkit.Wpf.StLReader();

                if (File.Exists(fileName))
                    return stlReader.Read(fileName);
                else
                    return null;
            }
            else
                return null;
        }     
        
        private string ParamsToString(Dictionary<string, string> parameters)
        {
            string param = "";
            foreach (KeyValuePair<string, string> entry in parameters)
            {
                // Keys must be identifiers with an optional leading $, so "$fn" passes and "a b"
                // throws.
                if (entry.Key == null || !Regex.IsMatch(entry.Key, @"^\$?[A-Za-z0-9_]+\z"))
                    throw new ArgumentException("Invalid parameter name: " + entry.Key, "parameters");
                param += entry.Key;
                param += @"=\""";
                param += EscapeValue(entry.Value);
                param += @"\""";
                param += ";";
            }
            return param;
        }

        private string EscapeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            // Backslashes are doubled and quotes escaped so that OpenSCAD reads a string literal.
            // Runs of backslashes before a quote or at the end are then doubled for command-line
            // parsing. For example, a"b becomes a\"b and then a\\\"b, which the command line turns
            // back into a\"b.
            string scadValue = value.Replace("\\", "\\\\").Replace("\"", "\\\"");
            return Regex.Replace(scadValue, @"(\\*)(""|$)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value.Length > 0 ? "\\\"" : ""));
        }

        /// <summary>
        /// Returns InstallLocation of the first subkey whose DisplayName matches. Subkeys missing
        /// either value are skipped by the catch, and "" means no match.
        /// </summary>
        private string FindByDisplayName(RegistryKey parentKey, string name)
        {
            string[] nameList = parentKey.GetSubKeyNames();
            for (int i = 0; i < nameList.Length; i++)
            {
                RegistryKey regKey = parentKey.OpenSubKey(nameList[i]);

                try
                {
                    if (regKey.GetValue("DisplayName").ToString() == name)
                        return regKey.GetValue("InstallLocation").ToString();
                }
                catch
                {
                }   
            }
            return "";
        }
    }
}
