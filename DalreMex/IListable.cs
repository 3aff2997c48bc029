namespace DalreMex
{
    /// <summary>
    /// A visual kept in MainViewModel.VsiList.
    /// </summary>
    public interface IListable
    {
    }
}
