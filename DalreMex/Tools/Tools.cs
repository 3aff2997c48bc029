using System.Windows.Threading;

namespace DalreMex.Tools
{
    /// <summary>
    /// Helpers of the tools in this namespace (GumCalculator waits on a task with DoEvents).
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Lets the dispatcher process the pending work (rendering, input, bindings) before it returns.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            // At Background priority the callback runs only after higher-priority work such as
            // rendering and input. It ends the nested frame, so PushFrame returns.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f =>
                {
                    ((DispatcherFrame)f).Continue = false;
                    return null;
                }), frame);
            // Other handlers may run inside this call, so callers must tolerate reentrancy.
            Dispatcher.PushFrame(frame);
        }
    }
}
