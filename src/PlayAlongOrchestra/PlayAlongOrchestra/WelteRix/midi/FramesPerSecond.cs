/*
 * Holds a frame rate and a ticks-per-frame count as two private bytes, each set and read through
 * its own getter and setter with no range check.
 */
using System;


namespace WelteRix.midi
{
    public class FramesPerSecond
    {
        /// <summary>
        /// Both fields stay zero until their setters are called.
        /// </summary>
        private Byte frameRate;
        private Byte ticksPerFrame;
        public Byte getFrameRate()
        {
            return this.frameRate;
        }
        public void setFrameRate(Byte frameRate)
        {
            this.frameRate = frameRate;
        }
        public Byte getTicksPerFrame()
        {
            return this.ticksPerFrame;
        }
        public void setTicksPerFrame(Byte ticksPerFrame)
        {
            this.ticksPerFrame = ticksPerFrame;
        }
    }
}
