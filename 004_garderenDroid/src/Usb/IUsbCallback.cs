/*
 * Callbacks for USB device attach and detach, and for a granted or denied USB permission.
 */
using Android.Hardware.Usb;

namespace garderen.Droid.Usb {
    public interface IUsbCallback {
        void OnDeviceDetached(UsbDevice device);
        void OnDeviceAttached(UsbDevice device);
        void OnPermissionGranted(UsbDevice device);
        void OnPermissionDenied(UsbDevice device);
    }
} 
