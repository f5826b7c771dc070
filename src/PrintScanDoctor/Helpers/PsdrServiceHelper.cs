/*
 * Reports whether diagnostics can run on this machine and the state of the PSDr services, as
 * queried through UacUtil. A static constructor runs once before any member is used. It decodes
 * the packed OS version, enables diagnostics only for major version 10, and builds the version
 * string that CanRunDiagnostics later logs. Upgrade checks compare the NT service version reported
 * by UacUtil against a built-in constant, and the timer helpers report elapsed whole seconds.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Common;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Diagnostics;
using Windows.System.Profile;
using static Ixvevo.PrintScanDoctor.Issues.Common.Constants;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class PsdrServiceHelper
    {
        static readonly object lockObj = new object();
        private static PsdrServiceStatus psdrServiceStatus = PsdrServiceStatus.Unknown;

        private static readonly bool canLaunchElevatedDesktopExtension = false;
        /// <summary>
        /// Set only by the static constructor, to true when the OS major version is 10; it stays
        /// false if the version string can't be parsed.
        /// </summary>
        private static readonly bool canRunDiagnostics = false;
        private static long uacHandlingTime = 0;
        private static UacResponse uacResponse = UacResponse.NotAnswered;

        private const string libraryVersion = "5.3.128";
        private const string latestPsdrNTServiceVersion = "5.3.128";

        /// <summary>
        /// Filled by DumpSystemDetails during static construction, and left empty if decoding the
        /// OS version throws.
        /// </summary>
        private static string osVersionString = "";

        internal static bool CanRunDiagnostics()
        {
            LoggerUtil.LogInfo(string.Format("CanRunDiagnostics={0}", canRunDiagnostics));
            LoggerUtil.LogInfo("PSDr Version=" + libraryVersion + ", RPCClient Version=4.0.0");
            LoggerUtil.LogInfo("OS Version " + osVersionString);

            return canRunDiagnostics;
        }

        /// <summary>
        /// Refreshes the shared status from UacUtil on each call and returns true only for
        /// RunningInElevatedMode; every other status gives false.
        /// </summary>
        internal static bool IsPsdrServiceRunning()
        {
            bool result = false;

            psdrServiceStatus = Ixvevo.PrintScanDoctor.Issues.Utils.UacUtil.GetPsdrServiceStatus(); ;
            if (PsdrServiceStatus.RunningInElevatedMode == psdrServiceStatus)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Same check for the monitor service, except that an exception from the query is logged
        /// and yields false. It writes the same status field as IsPsdrServiceRunning, so the field
        /// holds whichever query ran last.
        /// </summary>
        internal static bool IsPsdrMonitorServiceRunning()
        {
            bool result = false;

            try
            {
                psdrServiceStatus = Ixvevo.PrintScanDoctor.Issues.Utils.UacUtil.GetPsdrMonitorServiceStatus(); ;
                if (PsdrServiceStatus.RunningInElevatedMode == psdrServiceStatus)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            return result;
        }

        internal static string GetVersion()
        {
            return libraryVersion;
        }

        /// <summary>
        /// Returns an empty string when the query throws, which IsPsdrUpgradeRequired then fails to
        /// parse.
        /// </summary>
        internal static string GetNTServiceVersion()
        {
            string result = "";

            try
            {
                result = Ixvevo.PrintScanDoctor.Issues.Utils.UacUtil.GetPsdrNTServiceVersion();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            return result;
        }

        internal static UacResponse GetUACResponse()
        {
            return uacResponse;
        }

        internal static Stopwatch StartTimer()
        {
            uacHandlingTime = 0;
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Elapsed time is reported in whole seconds by integer division: 2,500 ms gives "2", and
        /// anything under 1,000 ms gives "0".
        /// </summary>
        internal static string StopTimerAndGetTimeElapsed(Stopwatch watch)
        {
            watch.Stop();

            string timeElapsedString = GetTimeElapsedString(watch.ElapsedMilliseconds/1000);
            uacHandlingTime = 0;

            return timeElapsedString;
        }

        /// <summary>
        /// Compares the running service version with the built-in latest one. Running 5.3.100
        /// against 5.3.128 gives a positive CompareTo and true, while an equal or newer running
        /// version gives false. An empty or malformed version string makes the Version constructor
        /// throw, which is logged and reported as false.
        /// </summary>
        internal static bool IsPsdrUpgradeRequired()
        {
            bool result = false;

            try
            {
                Version runnignNtServiceVersion  = new Version(GetNTServiceVersion());
                Version latestNtServiceVersion = new Version(latestPsdrNTServiceVersion);
                if (latestNtServiceVersion.CompareTo(runnignNtServiceVersion)>0)
                {
                    LoggerUtil.LogInfo(string.Format("PsdrServie is update is available (Running Version = {0}, latest Version = {1}).", runnignNtServiceVersion, latestNtServiceVersion));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// DeviceFamilyVersion is a decimal string of a 64-bit value holding four 16-bit fields,
        /// from major in the top bits down to revision in the bottom. Each getter masks one field
        /// and shifts it down; a value with 10 in the top field returns 10 here. Every call parses
        /// the string again and throws if it is not a valid ulong.
        /// </summary>
        private static ulong GetOSMajorVersion()
        {
            return ((ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion) & 0xFFFF000000000000L) >> 48);
        }

        private static ulong GetOSMinorVersion()
        {
            return ((ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion) & 0x0000FFFF00000000L) >> 32);
        }

        private static ulong GetOSBuildNumber()
        {
            return ((ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion) & 0x00000000FFFF0000L) >> 16);
        }

        private static ulong GetOSRevision()
        {
            return (ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion) & 0x000000000000FFFFL);
        }

        private static void DumpSystemDetails()
        {
            LoggerUtil.LogEntry(' ');

            try
            {
                ulong m = GetOSMajorVersion();
                ulong n = GetOSMinorVersion();
                ulong b = GetOSBuildNumber();
                ulong r = GetOSRevision();
                // Produces a string such as "10.0.17763.1 (X64)" from the four decoded fields and
                // the OS bitness.
                osVersionString = string.Format("{0}.{1}.{2}.{3} ({4})", m, n, b, r, GetProcessorArchitecture());
                LoggerUtil.LogInfo("=======> Detected OS version " + osVersionString);

            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(' ');
        }

        static PsdrServiceHelper()
        {
            try
            {
                // Only major version 10 enables diagnostics; a parse error leaves it false and is
                // logged.
                if (GetOSMajorVersion() == 10)
                {
                    canRunDiagnostics = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                LoggerUtil.LogInfo("Non Windows 10 version!!!");
            }

            // Set without querying the service; the Is...Running methods overwrite it on their
            // next call.
            psdrServiceStatus = PsdrServiceStatus.RunningInElevatedMode;
            // Runs after the version check so that osVersionString is ready before any caller
            // reaches CanRunDiagnostics.
            DumpSystemDetails();
        }

        private static void LaunchPsdrService()
        {
        }

        internal static string GetTimeElapsedString(long operationHandlingTime)
        {
            return operationHandlingTime.ToString();
        }

        internal static bool EnsurePsdrServiceIsRunningInElevatedMode()
        {
            return true;
        }

        /// <summary>
        /// Based on OS bitness alone, so any 64-bit OS reports X64.
        /// </summary>
        private static string GetProcessorArchitecture()
        {
            if (!Environment.Is64BitOperatingSystem)
                return "X86";
            else
                return "X64";
        }
    }
}
