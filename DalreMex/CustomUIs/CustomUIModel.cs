namespace DalreMex.CustomUIs
{
    /// <summary>
    /// The branding of the viewer window, passed encrypted on the command line.
    /// </summary>
    public class CustomUIModel
    {
        public string Title { get; set; }
        public string TitleBarLogo { get; set; }
    }
}
