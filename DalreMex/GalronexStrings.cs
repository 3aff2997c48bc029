namespace DalreMex
{
    /// <summary>
    /// Texts, file-name parts and table names used when the setup and the wire points are saved.
    /// </summary>
    public static class GalronexStrings
    {
        public const string Align = ".align";
        public const string BakExtension = ".bak";
        public const string ErrorTitle = "Error";
        public const string Extension = ".alb";
        public const string In = "_in";
        public const string Lower = " Lower";
        public const string Mm = "_mm";
        public const string Revision = "Revision ";
        public const string SaveFailed = "The setup could not be saved.";
        public const string SaveSuccess = "The setup was saved.";
        public const string Setup = "Setup ";
        /// <summary>
        /// One backslash character; the C# escape is two in the source.
        /// </summary>
        public const string Slash = "\\";
        public const string Space = " ";
        public const string SuccessTitle = "Saved";
        public const string WirePoints = "WirePoints";
    }

    public enum GalronexFolderTypes
    {
        /// <summary>
        /// Only member; code that switches on this type sees no other value.
        /// </summary>
        AVieerTempCaseFilesFolder
    }

    /// <summary>
    /// Table names of the BigData web API.
    /// </summary>
    public enum BigDataApiEnum
    {
        /// <summary>
        /// The class summary calls these table names, so renaming a member may change which table
        /// is meant.
        /// </summary>
        BracketPositions,
        ToothAxis
    }

    public enum BracketButtons
    {
        YesNo
    }

    public enum MessageBracketIcon
    {
        Information
    }

    /// <summary>
    /// Module type of the OrthoCad export.
    /// </summary>
    public enum ModelType
    {
        Aligner
    }
}
