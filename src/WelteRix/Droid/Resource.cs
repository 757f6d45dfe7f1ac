// Written by hand in place of Resource.designer.cs, which the Android build generates from Resources/:
// only the layout ids MainActivity reads.
namespace WelteRix.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            /// <summary>
            /// Each id must be the one the resource build assigns to that layout.
            /// </summary>
            public const int Tabbar = 0x7f0b0001;
            public const int Toolbar = 0x7f0b0002;
        }
    }
}
