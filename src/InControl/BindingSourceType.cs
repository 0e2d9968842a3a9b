/*
 * Kinds of binding source: none, device, key, mouse or unknown device.
 */
namespace InControl
{
    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
        UnknownDeviceBindingSource,
    }
}
