namespace DalreMex
{
    /// <summary>
    /// A visual whose hit raises GalronexViewPort.VisualSelected.
    /// </summary>
    public interface IClickable
    {
    }
}
