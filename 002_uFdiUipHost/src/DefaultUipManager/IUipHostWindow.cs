namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// A window that shows one UIP on a UI thread of its own.
    /// </summary>
    public interface IUipHostWindow
    {
        /// <summary>
        /// Closes the window from any thread; does nothing once it is closed.
        /// </summary>
        void Close();
    }
}
