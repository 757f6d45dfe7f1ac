// Stand-in for java.util.logging as the app's Java Sound port uses it: a named Logger writing its warnings to stderr.
using System;

namespace java.util.logging
{
    public class Logger
    {
        private readonly string name;

        private Logger(string name)
        {
            this.name = name;
        }

        public static Logger getLogger(string name)
        {
            return new Logger(name);
        }

        public void warning(string msg)
        {
            Console.Error.WriteLine("WARNING: " + name + ": " + msg);
        }
    }
}
