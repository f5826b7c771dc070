// Stands in for the Windows platform API (WinRT projection): Windows.System.Profile, answered from
// the stand-in PC file's "windowsVersion".
using Windows.StandIn;

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo
        {
            get { return new AnalyticsVersionInfo(); }
        }
    }

    public sealed class AnalyticsVersionInfo
    {
        internal AnalyticsVersionInfo()
        {
        }

        /// <summary>
        /// The version "major.minor.build.revision" as the decimal of one 64-bit number, 16 bits
        /// each, major in the top bits.
        /// </summary>
        public string DeviceFamilyVersion
        {
            get
            {
                string[] parts = ((string)StandInPc.Load()["windowsVersion"]).Split('.');
                ulong packed = 0;
                for (int i = 0; i < 4; i++)
                {
                    packed = (packed << 16) | (i < parts.Length ? ushort.Parse(parts[i]) : 0UL);
                }
                return packed.ToString();
            }
        }
    }
}
