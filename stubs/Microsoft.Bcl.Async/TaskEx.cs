// Stand-in for Microsoft.Bcl.Async's TaskEx (the .NET 4.0 back-port of Task.Run).
namespace System.Threading.Tasks
{
    public static class TaskEx
    {
        public static Task Run(Action action)
        {
            return Task.Run(action);
        }
    }
}
