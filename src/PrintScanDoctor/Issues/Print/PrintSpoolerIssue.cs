/*
 * Checks that the print spooler service is set to start automatically, and sets it to automatic
 * when it is not. Diagnose reads the start type into a field and stores a readable name for it in
 * DiagnosticsData.PrintSubSystem. Fix compares that saved field rather than making a fresh read,
 * so it must follow Diagnose on the same instance. It then writes the start type, read again, into
 * finalPrintSubSystem.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    internal class PrintSpoolerIssue : Issue
    {
        private const String SpoolerServiceName = "Spooler";
        /// <summary>
        /// The start type value that Diagnose compares against and that Fix writes.
        /// </summary>
        private const UInt64 AutoStartupType = 2;

        private DiagnosticsData diagnosticsData;
        /// <summary>
        /// Set by Diagnose. It stays 0 if Diagnose never ran or returned early, and because 0
        /// differs from AutoStartupType, Fix then sets the service to start automatically.
        /// </summary>
        internal UInt64 spoolerServiceStartupType;

        public PrintSpoolerIssue(DiagnosticsData diagnosticsData, TestId testId)
        {
            testID = testId;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            try
            {
                // Update Ensure print spoolser running fix result.
                UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

                // if we failed to query the state of the service, we are not to continue on with analysis.
                if (diagnosticsData.diagnosticDataException != null)
                {
                    // Returns before reading the start type, so the field keeps its earlier value.
                    return diagnoseInfo;
                }

                spoolerServiceStartupType = ServiceUtil.GetServiceStartupType(SpoolerServiceName);
                diagnosticsData.PrintSubSystem.spoolerServiceStartUpType = ServiceStartupType.GetTypeName(spoolerServiceStartupType);
                LoggerUtil.LogInfo($"Check spooler service start type {spoolerServiceStartupType}");
                // Any value other than 2 is reported as a problem.
                if (spoolerServiceStartupType == AutoStartupType)
                {
                    // No problem.
                }
                else
                {
                    UpdateDiagnoseResultInfo(DetectedProblemId.SpoolerServiceStartupTypeNotAuto);
                }
            }
            catch (Exception exception)
            {
                SetDiagnoseFailed(exception);
            }
            LoggerUtil.LogExit();

            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();
            SetFixResult(FixResult.Success);
            try
            {
                // Update Ensure print spoolser running fix result.
                UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

                if (spoolerServiceStartupType == AutoStartupType)
                {
                    // No need to fix.
                }
                else
                {
                    // The outcome is recorded as the SetSpoolerServiceStartupTypeAuto action; a
                    // false return marks it as not fixed.
                    Boolean isSet = ServiceUtil.SetServiceStartupType(SpoolerServiceName, AutoStartupType);
                    LoggerUtil.LogInfo($"Set spooler service start type {isSet}");
                    UpdateFixResultInfo(isSet, DetectedProblemId.SpoolerServiceStartupTypeNotAuto, FixActionId.SetSpoolerServiceStartupTypeAuto);
                }
                // Reads the start type again, so it shows the change made by this fix.
                diagnosticsData.finalPrintSubSystem.spoolerServiceStartUpType = ServiceStartupType.GetTypeName(ServiceUtil.GetServiceStartupType(SpoolerServiceName));
            }
            catch (Exception exception)
            {
                // Covers exceptions from both the set call and the read that follows it.
                SetFixFailed(exception);
            }
            LoggerUtil.LogExit();

            return fixInfo;
        }
    }
}
