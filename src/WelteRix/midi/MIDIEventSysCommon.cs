using System;
using System.Collections.Generic;

namespace WelteRix.midi
{
    public class MIDIEventSysCommon : MIDIEvent
    {
        private byte? param1 = null;
        private byte? param2 = null;

        public MIDIEventSysCommon()
        {
        }

        /**
         * This parameter depends of eventType setup <br/>
         * Time Code Quarter Frame Message => Message Type and Value <br/>
         * Song Position Pointer => LSB of 14-bit value <br/>
         * Song Select => Song Number <br/>
         * 
         * @return
         */
        public byte? getParam1()
        {
            return param1;
        }

        public void setParam1(byte? param1)
        {
            this.param1 = param1;
        }

        /**
         * Song Position Pointer => MSB of 14-bit value
         * 
         * @return
         */
        public byte? getParam2()
        {
            return param2;
        }

        public void setParam2(byte? param2)
        {
            this.param2 = param2;
        }

        public override int getCount()
        {
            int count = base.getCount();
            if (param1 != null)
            {
                count++;
            }
            if (param2 != null)
            {
                count++;
            }
            return count;
        }

        public override void write(List<byte> stream)
        {
            base.write(stream);
            if (param1 != null)
            {
                stream.Add(param1.Value);
            }
            if (param2 != null)
            {
                stream.Add(param2.Value);
            }
        }
    }
}
