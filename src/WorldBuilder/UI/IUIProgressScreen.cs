using Daltavio.Processes;

namespace WorldBuilder.UI
{

    /// <summary>
    /// Show takes the Process whose progress the screen displays.
    /// </summary>
    public interface IUIProgressScreen
    {
        /// <summary>
        /// Show the progress screen with the progress of the given process.
        /// </summary>
        /// <param name="process"></param>
        void Show(Process process);
    }
}
