// Stand-in for Mono.Android (Xamarin.Android): Android.Hardware.Usb — the USB MIDI device of WELTERIX_USB_MIDI.
// With the setting, one device is attached: a MIDI streaming interface with a bulk IN and a bulk OUT
// endpoint; what is sent to the OUT endpoint is appended to that file. Without it, no device is attached.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;

namespace Android.Hardware.Usb
{
    public enum UsbAddressing
    {
        Out = 0x00,
        In = 0x80
    }

    public sealed class UsbEndpoint : Java.Lang.Object
    {
        internal UsbEndpoint(int address)
        {
            Address = address;
        }

        public int Address { get; }

        public UsbAddressing Direction => (UsbAddressing)(Address & 0x80);
    }

    public sealed class UsbInterface : Java.Lang.Object
    {
        readonly UsbEndpoint[] endpoints = { new UsbEndpoint(0x81), new UsbEndpoint(0x01) };

        public int EndpointCount => endpoints.Length;

        public UsbEndpoint GetEndpoint(int index)
        {
            return endpoints[index];
        }
    }

    public sealed class UsbDevice : Java.Lang.Object
    {
        readonly UsbInterface midiStreaming = new UsbInterface();
        internal readonly string file;

        internal UsbDevice(string file)
        {
            this.file = file;
        }

        public string DeviceName => "/dev/bus/usb/001/002";

        public int InterfaceCount => 1;

        public UsbInterface GetInterface(int index)
        {
            if (index != 0)
                throw new IndexOutOfRangeException("interface " + index);
            return midiStreaming;
        }
    }

    public sealed class UsbDeviceConnection : Java.Lang.Object
    {
        static readonly object sending = new object();
        readonly UsbDevice device;

        internal UsbDeviceConnection(UsbDevice device)
        {
            this.device = device;
        }

        public bool ClaimInterface(UsbInterface intf, bool force)
        {
            // This always succeeds and ignores force, where Android gives false when it cannot
            // claim the interface.
            return true;
        }

        public bool ReleaseInterface(UsbInterface intf)
        {
            return true;
        }

        public void Close()
        {
        }

        // OUT: appends the bytes to the device's file and gives their count; IN: the device sends
        // nothing, so the transfer fails (-1)
        public int BulkTransfer(UsbEndpoint endpoint, byte[] buffer, int length, int timeout)
        {
            // timeout goes unused, so an IN transfer fails at once. Android waits for data until
            // the timeout passes, or without end when it is 0.
            if (endpoint.Direction == UsbAddressing.In)
                return -1;
            lock (sending)
                using (FileStream stream = new FileStream(device.file, FileMode.Append, FileAccess.Write))
                    stream.Write(buffer, 0, length);
            return length;
        }
    }

    public sealed class UsbManager : Java.Lang.Object
    {
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        public IDictionary<string, UsbDevice> DeviceList
        {
            get
            {
                Dictionary<string, UsbDevice> devices = new Dictionary<string, UsbDevice>();
                string file = Environment.GetEnvironmentVariable("WELTERIX_USB_MIDI");
                if (!string.IsNullOrEmpty(file)) {
                    UsbDevice device = new UsbDevice(file);
                    devices[device.DeviceName] = device;
                }
                return devices;
            }
        }

        // The user grants it: the pending intent is broadcast with the device and the grant.
        public void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            Intent answer = new Intent(pi.intent);
            answer.PutExtra(ExtraDevice, device);
            answer.PutExtra(ExtraPermissionGranted, true);
            Context.SendBroadcast(answer);
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device)
        {
            return new UsbDeviceConnection(device);
        }
    }
}
