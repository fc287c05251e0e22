/*
 * Declares a parameterless void delegate that FdtStatusBarViewModel queues on its dispatcher.
 */
namespace DTM1500.Ui
{
    internal delegate void InvokeDelegate();
}
