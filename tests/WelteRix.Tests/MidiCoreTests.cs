using System.Collections.Generic;
using WelteRix.midi;
using WelteRix.midiTools;
using Xunit;

namespace WelteRix.Tests
{
    public class MidiCoreTests
    {
        [Fact]
        public void Placeholder()
        {
        }
    }
}
