/*
 * Contract to reset a listener, then listen for a binding source on a device.
 */
namespace InControl
{
    public interface BindingSourceListener
    {
        void Reset();
        BindingSource Listen(BindingListenOptions listenOptions, InputDevice device);
    }
}
