/*
 * Reports the host platform as a fixed name string, chosen from the operating system and, on Linux
 * only, from the process architecture.
 */
using System.Runtime.InteropServices;

namespace iIDservice.Helpers
{
    /// <summary>
    /// Provides functionality to determine the platform that the service is currently running on.
    /// </summary>
    public class PlatformInfo
    {
        /// <summary>
        /// Returns a name describing the platform that the service is currently running on.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentPlatformName()
        {
            string platformName;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                platformName = "Windows";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                platformName = "OSX";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux the name depends only on the process architecture: for example, an
                // Arm64 process gets "RaspberryPi4" and an X64 process gets "Linux64".
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case Architecture.Arm:
                        platformName = "RaspberryPi3";
                        break;
                    case Architecture.Arm64:
                        platformName = "RaspberryPi4";
                        break;
                    case Architecture.X86:
                        platformName = "Linux32";
                        break;
                    case Architecture.X64:
                        platformName = "Linux64";
                        break;
                    // Any Linux architecture not listed here gets the same "NoOSPlatform" name as
                    // an unrecognised operating system.
                    default:
                        platformName = "NoOSPlatform";
                        break;
                }
            }
            else
            {
                platformName = "NoOSPlatform";
            }

            return platformName;
        }
    }
}
