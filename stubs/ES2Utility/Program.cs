// Stands in for ES2Utility.exe, the scanner vendor's device-change utility the start window runs
// with "/SKIPPREFDEV 1 /CHGDEVONLY 1 /PARENT <hwnd>". Its screen lets the user pick which scanner
// the driver uses; the stand-in has one device (StandInScanner.ini), so the choice stands as it
// is and the utility closes at once.
namespace ES2Utility
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            return 0;
        }
    }
}
