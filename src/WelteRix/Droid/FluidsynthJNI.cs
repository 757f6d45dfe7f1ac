/*
 * Thin C# bridge to the static methods of the Java class sf2Tools/FluidsynthJNI, reached through
 * raw JNI calls. Each wrapper looks up its static method by name and JNI signature on every call,
 * then invokes it on the class reference resolved once for the type. MidiPlayerFluidsynth drives
 * the calls in this order: setSoundfonts before nativeInit, then loadSong, then position and
 * isPlaying queries while a song runs, and nativeQuit to shut the synth down.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Android.Widget;
using Java.Lang;
using Args = System.EventArgs;
using Object = Java.Lang.Object;

namespace WelteRix.Droid {
    class FluidsynthJNI {
        /// <summary>
        /// Looked up once, when FluidsynthJNI is first used, and shared by every wrapper below.
        /// </summary>
        static IntPtr class_ref = JNIEnv.FindClass("sf2Tools/FluidsynthJNI");

        public IntPtr initFluidsynth() {
            // The signature ()Ljava/lang/String; means no arguments and a Java String result,
            // which comes back as a raw JNI reference (IntPtr), not as a C# string.
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "initFluidsynth", "()Ljava/lang/String;");

            return JNIEnv.CallStaticObjectMethod(class_ref, methodID);
        }

        public int loadSong(string songPath, int miliseconds) {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "loadSong", "(Ljava/lang/String;I)I");

            return JNIEnv.CallStaticIntMethod(class_ref, methodID, new JValue(new Java.Lang.String(songPath)), new JValue(miliseconds));
        }

        public int isPlaying() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "isPlaying", "()I");

            return JNIEnv.CallStaticIntMethod(class_ref, methodID);
        }

        public void pauseAudio() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "pauseAudio", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        public void resumeAudio() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "resumeAudio", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        public void stopAudio() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "stopAudio", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        // usado para asignar los soundfonts antes de iniciarse el sinte (se llama antes de nativeInit)
        public void setSoundfonts(string cfgPath) {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "setSoundfonts", "(Ljava/lang/String;)V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID, new JValue(new Java.Lang.String(cfgPath)));
        }

        public void nativeInit() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "nativeInit", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        public void nativeQuit() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "nativeQuit", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        public void nativeRunAudioThread() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "nativeRunAudioThread", "()V");
            JNIEnv.CallStaticVoidMethod(class_ref, methodID);
        }

        // cambia el tiempo actual al valor dado
        public void setCurrentPosition(long currentPosition) {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "setCurrentPosition", "(J)V");
            // J in the signature is a Java long, so the C# long maps to it directly.
            JNIEnv.CallStaticVoidMethod(class_ref, methodID, new JValue(currentPosition));
        }

        public double getCurrentPosition() {
            IntPtr methodID = JNIEnv.GetStaticMethodID(class_ref, "getCurrentPosition", "()D");
            // The Java side returns a double; MidiPlayerFluidsynth casts it to long, which drops
            // the fraction.
            return JNIEnv.CallStaticDoubleMethod(class_ref, methodID);
        }
    }
}
