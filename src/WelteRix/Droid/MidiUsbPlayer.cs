/*
 * Plays MIDI on a USB device attached to the phone, which acts as host, by sending raw packets
 * over a bulk OUT endpoint. playMidiFile turns the MIDIFile into timed MIDIPackage objects and
 * asks permission for the last device in the UsbManager list. When permission is granted, the
 * broadcast receiver finds the device's endpoints, hands the device back to the player and starts
 * PlayMidiUsb on a task. The send loop waits out each package's delta time in bounded slices, then
 * sends the package, so stopping only clears a flag that the loop polls. registerReceiver must run
 * before playMidiFile, because it sets the UsbManager and the permission intent that playMidiFile
 * uses.
 */
using WelteRix.midi;
using WelteRix.midiTools;
using WelteRix.utilities;
using WelteRix.environmentModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Usb;
using Android.Runtime;
using Android.Widget;
using Application = Android.App.Application;

[assembly: UsesFeature("android.hardware.usb.host")]
namespace WelteRix.Droid {
    public class MidiUsbPlayer : MidiPlayerModel {

        private UsbManager mUsbManager;

        private static int TIMEOUT;
        private PendingIntent mPermissionIntent;
        private bool playing;
        /// <summary>
        /// playMidiFile resets these three fields and the send loop advances them: the package
        /// list, the next index to send, and the milliseconds waited so far.
        /// </summary>
        private List<MIDIPackage> midiPackagesReproduccion;
        private int indexPackage;
        private long currentPlayPosition;
        private byte[] bytes;
        private MidiUsbDeviceReceiver mUsbReceiver;
        private MidiUSBPackageGenerator packageGenerator = new MidiUSBPackageGenerator();
        private UsbDevice device;

        private bool forceClaim = true;

        public MidiUsbPlayer() {
            mUsbReceiver = new MidiUsbDeviceReceiver(this);
        }

        public void playMidiFile(MIDIFile midiFile) {
            indexPackage = 0;
            midiPackagesReproduccion = packageGenerator.generateMidiPackages(midiFile);

            UsbDevice deviceFound = null;

            IDictionary<string, UsbDevice> usbDeviceList = this.mUsbManager.DeviceList;
            List<UsbDevice> deviceList = usbDeviceList.Values.ToList();
            if (deviceList.Count > 0) {
                // With several devices attached, the last entry of the dictionary's values is
                // chosen.
                deviceFound = deviceList[deviceList.Count - 1];
            }

            if (deviceFound != null) {
                // Permission is requested on every play. The answer arrives later in
                // MidiUsbDeviceReceiver.OnReceive, which starts the actual sending.
                mUsbManager.RequestPermission(deviceFound, mPermissionIntent);
                currentPlayPosition = 0;
                // playing is set before any packet is sent, so that the send loop, started later
                // by the receiver, does not stop at once.
                playing = true;
            } else {
                Toast toast = Toast.MakeText(Application.Context, "No device found", ToastLength.Long);
                toast.Show();
                playing = false;
            }
        }

        public void stopPlayback() {
            // Only clears the flag. The send loop notices it between wait slices or after its
            // current transfer, then sends note-silencing packets and closes the connection.
            playing = false;
        }

        public bool isPlaying() {
            return playing;
        }

        public long getCurrentPosition() {
            return currentPlayPosition;
        }

        public void registerReceiver(Context context) {
            this.mUsbManager = (UsbManager)context.GetSystemService("usb");
            // The broadcast carries the custom permission action, and the filter below lets
            // mUsbReceiver receive it.
            this.mPermissionIntent = PendingIntent.GetBroadcast(context, 0, new Intent(mUsbReceiver.ACTION_USB_PERMISSION), 0);
            IntentFilter filter = new IntentFilter(mUsbReceiver.ACTION_USB_PERMISSION);
            context.RegisterReceiver(mUsbReceiver, filter);
        }

        public void unregisterReceiver(Context context) {
            if (mUsbReceiver != null) {
                context.UnregisterReceiver(mUsbReceiver);
            }
        }

        public void setUsbDevice(UsbDevice device) {
            this.device = device;
        }

        /// <summary>
        /// Entry point that the receiver runs on a task; it sends to the device stored by
        /// setUsbDevice.
        /// </summary>
        public async void PlayMidiUsb() {
            this.iniciarReproduccionUSB(device);
        }

        private async void iniciarReproduccionUSB(UsbDevice device) {
            // Nothing is sent unless getEndPoints found an OUT endpoint and an interface.
            if (mUsbReceiver.endpointSalida != null && mUsbReceiver.intf != null) {
                UsbDeviceConnection connection = mUsbManager.OpenDevice(device);
                // forceClaim set to true lets the claim detach a kernel driver that is bound to
                // the interface.
                connection.ClaimInterface(mUsbReceiver.intf, forceClaim);
                // vamos a cada packete y lo enviamos
                for (int i = indexPackage; i < midiPackagesReproduccion.Count; i++) {
                    MIDIPackage curPackage = midiPackagesReproduccion[i];
                    long espera = curPackage.getDeltaTime();
                    // en caso de que quede tiempo de espera esperamos.
                    // si ya se ha parado la reproduccion no reproducimos mas
                    // si es muy largo el tiempo divido en trozos para que el boton de parar responda
                    while (espera > 0 && playing) {
                        // Each wait is capped so that a stop is noticed quickly. For a 2500 ms
                        // delta and a 1000 ms cap, the loop waits 1000, 1000 and 500, adding each
                        // slice to currentPlayPosition.
                        long currentTimeSleep = Math.Min(espera, Constants.MAX_TIME_MIDI_PACKG);
                        await Task.Delay((int)currentTimeSleep);
                        currentPlayPosition += currentTimeSleep;
                        espera -= currentTimeSleep;
                    }
                    // el packete midi tiene que tener ya el delta de tiempo a 0
                    if (playing) connection.BulkTransfer(mUsbReceiver.endpointSalida, curPackage.getData(), curPackage.getData().Length, MidiUsbPlayer.TIMEOUT);
                    // se guarda el siguiente packete a reproducir por si se para la reproduccion
                    indexPackage = i + 1;
                    if (!playing) {
                        // desactivar todas las notas
                        List<MIDIPackage> packetsSilenciaNotas = packageGenerator.crearPaquetesSilenciaNotas();
                        foreach (MIDIPackage packgSilencia in packetsSilenciaNotas) {
                            connection.BulkTransfer(mUsbReceiver.endpointSalida, packgSilencia.getData(), packgSilencia.getData().Length, MidiUsbPlayer.TIMEOUT);
                        }
                        break;
                    }
                }
                // Reached after the last package and also after a stop; releasing the interface
                // and clearing playing makes isPlaying report false.
                connection.ReleaseInterface(mUsbReceiver.intf);
                connection.Close();
                playing = false;
            }
        }

        public void setScorePartWise(scorepartwise scorePartwise) {
        }
    }


    /// <summary>
    /// Declared for the attach and detach actions, but OnReceive acts only on the permission
    /// action. The player registers its own instance for that action at run time.
    /// </summary>
    [BroadcastReceiver, IntentFilter(new String[] { "android.hardware.usb.action.USB_DEVICE_ATTACHED", "android.hardware.usb.action.USB_DEVICE_DETACHED" })]
    public class MidiUsbDeviceReceiver : BroadcastReceiver {
        // Action string for the permission broadcast; the player builds both its PendingIntent and
        // its IntentFilter from this field.
        public String ACTION_USB_PERMISSION = "com.android.example.USB_PERMISSION";
        public UsbInterface intf;
        public UsbEndpoint endpointEntrada;
        public UsbEndpoint endpointSalida;
        public MidiUsbPlayer midiUsbPlayer;

        public MidiUsbDeviceReceiver() {
        }

        public MidiUsbDeviceReceiver(MidiUsbPlayer midiUsbPlayer) {
            this.midiUsbPlayer = midiUsbPlayer;
        }

        public override void OnReceive(Context context, Intent intent) {
            String action = intent.Action;
            // The lock keeps permission broadcasts on this receiver from overlapping while the
            // endpoint fields are rewritten.
            if (ACTION_USB_PERMISSION.Equals(action)) {
                lock (this) {
                    UsbDevice device = (UsbDevice)intent.GetParcelableExtra(UsbManager.ExtraDevice);

                    // Nothing starts when permission is denied or the intent carries no device.
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false)) {
                        if (device != null) {
                            // Obtenemos los endpoints del dispositivo
                            getEndPoints(device);

                            midiUsbPlayer.setUsbDevice(device);
                            // PlayMidiUsb runs on a thread-pool task rather than on the broadcast
                            // thread.
                            Task task = new System.Threading.Tasks.Task(midiUsbPlayer.PlayMidiUsb);

                            task.Start();
                        }
                    }
                }
            }
        }

        // Obtenemos los endpoints del dispositivo (recorremos interfaces)
        private void getEndPoints(UsbDevice device) {
            this.intf = null;
            this.endpointEntrada = null;
            this.endpointSalida = null;

            for (int i = 0; i < device.InterfaceCount; i++) {
                UsbInterface usbInterface = device.GetInterface(i);

                for (int j = 0; j < usbInterface.EndpointCount; j++) {
                    UsbEndpoint endpoint = usbInterface.GetEndpoint(j);

                    // Entrada
                    if (endpoint.Direction == UsbAddressing.In) {
                        this.intf = usbInterface;
                        this.endpointEntrada = endpoint;
                    }

                    // Salida
                    if (endpoint.Direction == UsbAddressing.Out) {
                        this.intf = usbInterface;
                        this.endpointSalida = endpoint;
                    }
                }
            }
        }
    }
}
