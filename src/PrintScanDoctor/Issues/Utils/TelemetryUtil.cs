/*
 * Gathers diagnosis, installation and deletion results for print queues and passes them to
 * CDMDataHandler as JSON strings. Responses from single diagnosis tests build up in a shared
 * static list. Once a response exists for every TestId except DriverCheck, the list is merged into
 * one record, sent, and reset to null. Every send runs in the same order: build driver, queue or
 * device data, call InitializeCDMDataHandler, fill a schema, then call FinishDataCollection.
 * IsTelemetrySendingAllowed gates sending by opt-in, a printer model list and a day-based
 * frequency, and it stores a success count for each queue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.DataCollection;
using Ixvevo.CDMDataEventHandler;
using System.Net.Sockets;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// All state is static, so every caller in the process shares one list of diagnosis responses.
    /// Methods that read the list treat null as nothing collected yet.
    /// </summary>
    internal static class TelemetryUtil
    {
        /// <summary>
        /// Holds responses from single-test diagnosis calls, appended by
        /// ValidateDiagnoseTestCollectionRequest. The list is created on the first response and set
        /// back to null once the set is sent. IsAllTestsCompletedForThePrintQueue and
        /// IsAnyTestIdFails read it filtered by queue name, while
        /// IsDiagnoseCompletedForCurrentQueue matches on test id only.
        /// </summary>
        static List<PsdrTestResponse> diagnoseResultList = null;
        /// <summary>
        /// Queue name of the most recently added response. It is cleared to empty together with the
        /// list whenever the list is sent or rejected.
        /// </summary>
        static string currentDiagnosedQueue = string.Empty;

        /// <summary>
        /// Passed as the application instance id to CDMDataHandler.InitializeDataCollection on
        /// every send, so it needs to be set before any Collect method runs. Until then null is
        /// passed.
        /// </summary>
        internal static string HPSmartAppInstanceId { get; set; }

        #region Methods to control Telemetry Sending
        /// <summary>
        /// Decides whether a finished diagnosis for one queue may be reported. As side effects, it
        /// stores the threshold flag on the response's queue data and saves the queue's success
        /// counter through PrintUtil. The checks run in a fixed order: opt-in, test completion,
        /// threshold, model list, failures, then the once-per-day rule. Any exception is logged and
        /// the value reached so far is returned.
        /// </summary>
        internal static bool IsTelemetrySendingAllowed(PsdrTestResponse response, List<string> telemetryEnabledPrinterList, bool HPSmartUserOptInValue, int telemetrySendingFrequency)
        {
            LoggerUtil.LogEntry();
            bool isTelemetrySendingAllowed = false;

            // Opting out returns before the shared list or the response is touched, so a null
            // response causes no error on this path.
            if(!HPSmartUserOptInValue)
            {
                LoggerUtil.LogEntry("Opt-In value is False and hence returning isTelemetrySendingAllowed = False");
                return isTelemetrySendingAllowed;
            }

            try
            {
                // This if block will make sure that Telemetry sending will happen only after all possible tests for a print queue is completed
                // If any one of the test actions is pending telemetry sending will not happen
                if (!IsAllTestsCompletedForThePrintQueue(response))
                {
                    LoggerUtil.LogEntry("All tests for the print queue are not yet completed");
                    isTelemetrySendingAllowed = true;
                    return isTelemetrySendingAllowed;
                }
                
                //Read Current Print queue
                PrintQueue printQueue = response.diagnosticsData.PrintQueueData;

                //If the value of telemetrySendingFrequency is 1, then the threshold is reached for all diagnoses calls
                if (telemetrySendingFrequency == 1)
                {
                    // A frequency of 1 skips the day calculation entirely, so the modulo in
                    // IsTelemetrySendingThresholdReached never runs with that value.
                    printQueue.IsTelemetrySendingThresholdReached = true;
                }
                else
                {
                    // Any other frequency is checked against the day count from TaskSchedulerUtil.
                    // For example, with a frequency of 7, day 14 reaches the threshold and day 10
                    // does not. A frequency of 0 makes the modulo throw; that helper catches the
                    // exception and reports the threshold as not reached.
                    int numberofDaysElapsed = TaskSchedulerUtil.GetNumberOfDaysElapsed();
                    // The flag is written to the response's own queue object, so it later travels
                    // into the sent record as isTelemetrySendingThresholdReached.
                    printQueue.IsTelemetrySendingThresholdReached = IsTelemetrySendingThresholdReached(numberofDaysElapsed, telemetrySendingFrequency);
                }

                //Telemetry sending will be attempted only for the printers that are part of the Telemetry sending enabled list
                if (telemetryEnabledPrinterList != null)
                {
                    // A null list means no model filter at all. A non-null list, even an empty
                    // one, must contain a match or the method returns false.
                    bool isTelemetryEnabled = false;
                    foreach (string eachModelname in telemetryEnabledPrinterList)
                    {
                        // Matching is a case-insensitive substring test: an entry "abc" matches a
                        // model "ABC 123". Null entries are skipped. A null ModelName on the queue
                        // throws, and the exception ends up in the catch below.
                        if (eachModelname != null && printQueue.ModelName.ToLower().Contains(eachModelname.ToLower()))
                        {
                            LoggerUtil.LogEntry("[" + eachModelname + "] matches with [" + printQueue.ModelName + "] ");
                            isTelemetryEnabled = true;
                            break;
                        }
                    }

                    if (!isTelemetryEnabled)
                    {
                        LoggerUtil.LogEntry(printQueue.ModelName + " is not in the telemetry enabled list");
                        // A model outside the list discards everything collected so far for all
                        // queues, not just this one, because the shared list holds responses for
                        // every queue.
                        diagnoseResultList.Clear();
                        currentDiagnosedQueue = string.Empty;
                        return isTelemetrySendingAllowed;
                    }
                }

                //Telemetry sending won't happen if any of the test actions are failed
                if (IsAnyTestIdFails(response))
                {
                    LoggerUtil.LogEntry(" Few tests failed for the Print queue = " + printQueue.QueueName + " failed");
                    isTelemetrySendingAllowed = true;
                    return isTelemetrySendingAllowed;
                }

                // Compares against the queue's stored last-success time. The increment below only
                // changes the in-memory count, which reaches storage through one of the two
                // PrintUtil calls that follow.
                bool isTelemetryAlreadyUploadedForCurrentDay = TaskSchedulerUtil.IsSameDay(printQueue.diagonoseAndFixSuccessLastUpdateTime);
                // The count goes up on every pass that reaches this point. Storage is reset to 0
                // when sending is allowed and saved with the new value otherwise, so it counts
                // successful runs since the last send. Example: a count of 2 on the queue data
                // becomes 3 and is saved when the day does not qualify.
                printQueue.diagonoseAndFixSuccessCount++;

                // Telemetry sending Success counter will be incremented if
                // Everything is success and current day is not same as the last upload day.
                if (printQueue.IsTelemetrySendingThresholdReached && !isTelemetryAlreadyUploadedForCurrentDay)
                {
                    LoggerUtil.LogEntry("TelemetrySendingThreshold reached.");
                    // Storage is reset to 0, but the in-memory count keeps its incremented value,
                    // so the response's queue data still carries the higher number.
                    PrintUtil.SetPrinterDiagonoseAndFixSuccessInfo(printQueue.QueueName, 0);
                    isTelemetrySendingAllowed = true;
                }
                else
                {
                    LoggerUtil.LogEntry("TelemetryAlreadyUploadedForCurrentDay = " + isTelemetryAlreadyUploadedForCurrentDay);
                    LoggerUtil.LogEntry("IsTelemetrySendingThresholdReached = " + printQueue.IsTelemetrySendingThresholdReached);
                    LoggerUtil.LogEntry("++++++++Telemetry Sending is not allowed for the current day.");
                    isTelemetrySendingAllowed = false;
                    // Rejection clears the shared list, so the responses gathered for the current
                    // diagnosis run are discarded and not sent later.
                    diagnoseResultList.Clear();
                    currentDiagnosedQueue = string.Empty;
                    PrintUtil.SetPrinterDiagonoseAndFixSuccessInfo(printQueue.QueueName, printQueue.diagonoseAndFixSuccessCount);
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit("isTelemetrySendingAllowed = " + isTelemetrySendingAllowed.ToString());
            return isTelemetrySendingAllowed;
        }
        #endregion

        #region Set & Send Telemetry data for Diagnose Test
        /// <summary>
        /// Entry point for one test's response. When the user opted in and the response exists, the
        /// response is added to the shared list. Once the set is complete, it is sent on the
        /// calling thread.
        /// </summary>
        public static void CollectDiagnoseTelemetry(PsdrTestResponse response, bool HPSmartUserOptInValue)
        {
            LoggerUtil.LogEntry();
            try
            {              
                if (HPSmartUserOptInValue && response != null)
                {
                    ValidateDiagnoseTestCollectionRequest(response);
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Sends a whole batch at once as one merged diagnosis record. This path does not touch the
        /// shared list or IsTelemetrySendingAllowed.
        /// </summary>
        public static void CollectDiagnoseTelemetry(IList<PsdrTestResponse> responseList, bool HPSmartUserOptInValue)
        {
            LoggerUtil.LogEntry();
            try
            {
                if (HPSmartUserOptInValue && (responseList != null && responseList.Count > 0))
                {
                    List<PsdrTestResponse> diagnoseTestsResponses = new List<PsdrTestResponse>();
                    // The batch is copied so the worker has its own list. The response objects
                    // themselves are shared, so the merge step still modifies the first response
                    // the caller holds.
                    diagnoseTestsResponses.InsertRange(0, responseList);

                    // The task is started and waited on at once, so the caller blocks until
                    // sending ends. An exception escaping the task would surface from Wait as an
                    // AggregateException and be logged by the catch below.
                    Task diagResultTask = new Task(() =>
                    {
                        CollectAndSendTelemetryDataForDiagnoseTest(diagnoseTestsResponses);
                    });
                    diagResultTask.Start();
                    diagResultTask.Wait();
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }
        #endregion

        #region Set & Send Telemetry data for other scenarios
        /// <summary>
        /// Records installation results. It converts the elapsed-time text into an integer, then,
        /// if the user opted in, sends driver and device data with the given queue type.
        /// </summary>
        public static void CollectTelemetryDataForInstallation(PsdrInstallPrinterResponse response, string queueType, bool HPSmartUserOptInValue)
        {
            LoggerUtil.LogEntry();
            try
            {
                // TimeElapsed holds a prefix, an underscore and a number, and everything after the
                // first underscore is parsed. Example: "abc_12" gives 12. If the text after the
                // underscore is not an integer, Convert.ToInt32 throws, and because the send is in
                // the same try block, nothing is sent. A null TimeElapsed throws the same way.
                if (response != null && response.TimeElapsed.Contains("_"))
                {
                    String stringToSplit = response.TimeElapsed;
                    String splittedData = stringToSplit.Substring(stringToSplit.IndexOf("_") + 1);
                    response.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(splittedData);
                }

                // Unlike the diagnose path, a null response still reaches the task.
                // CollectAndSendTelemetryDataForInstallation then returns without sending.
                if (HPSmartUserOptInValue)
                {
                    Task installResultTask = new Task(() =>
                    {
                        CollectAndSendTelemetryDataForInstallation(response, queueType);
                    });
                    // As in the diagnose batch path, the task is waited on at once, so the caller
                    // blocks until the send completes.
                    installResultTask.Start();
                    installResultTask.Wait();
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Reports a queue deletion with the queue type fixed to "MS Queue". The driver data that
        /// is sent carries only that type, and the device info is empty.
        /// </summary>
        public static void CollectTelemetryDataForDeletion(string printQueueName, bool HPSmartUserOptInValue)
        {
            LoggerUtil.LogEntry();
            try
            {
                if (HPSmartUserOptInValue)
                {
                    Task deleteResultTask = new Task(() =>
                    {
                        CollectAndSendTelemetryDataForDeletion(printQueueName, "MS Queue");
                    });
                    deleteResultTask.Start();
                    deleteResultTask.Wait();
                } 
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Uses the same elapsed-time parsing as the installation path, for a metadata install
        /// response. The queue type is always "Roam Queue".
        /// </summary>
        public static void CollectTelemetryDataForInstallMetaData(PsdrInstallDXPResponse response, bool HPSmartUserOptInValue)
        {
            LoggerUtil.LogEntry();
            try
            {
                if (response != null && response.TimeElapsed.Contains("_"))
                {
                    String stringToSplit = response.TimeElapsed;
                    String splittedData = stringToSplit.Substring(stringToSplit.IndexOf("_") + 1);
                    response.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(splittedData);
                }

                // Here a null response is stopped before the task is created; the parsing step
                // above checks for null on its own.
                if (HPSmartUserOptInValue && response != null)
                {
                    Task installMetaDataResultTask = new Task(() =>
                    {
                        CollectAndSendTelemetryDataForInstallMetaData(response, "Roam Queue");
                    });
                    installMetaDataResultTask.Start();
                    installMetaDataResultTask.Wait();
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Checks whether the shared list holds, for the response's queue, an entry for every
        /// TestId name except DriverCheck and except the response's own test, which need not be in
        /// the list yet. Example: if TestId held DriverCheck plus tests P, Q and R and the response
        /// were P, the list would need Q and R with the same queue name. A null list gives false,
        /// and a logged exception also gives false.
        /// </summary>
        static bool IsAllTestsCompletedForThePrintQueue(PsdrTestResponse response)
        {
            LoggerUtil.LogEntry();
            bool isDiagnoseCompletedForCurrentQueue = false;
            try
            {
                if (diagnoseResultList != null)
                {
                    // Names come from the enum definition, so adding a TestId value raises the
                    // number of responses needed before this returns true.
                    List<string> testIdList = Enum.GetNames(typeof(TestId)).ToList();
                    testIdList.Remove(TestId.DriverCheck.ToString());
                    testIdList.Remove(response.Id.ToString());

                    // Test ids are compared as enum name strings, and queue names must match
                    // exactly, including case. Duplicate responses for one test count once.
                    isDiagnoseCompletedForCurrentQueue = testIdList.All(testId => diagnoseResultList.Any(eachResponse => testId == eachResponse.Id.ToString() && response.diagnosticsData.PrintQueueData.QueueName == eachResponse.diagnosticsData.PrintQueueData.QueueName));
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit("Result = " + isDiagnoseCompletedForCurrentQueue );
            return isDiagnoseCompletedForCurrentQueue;
        }

        /// <summary>
        /// Reports whether any collected response for the same queue, or the response itself, has a
        /// diagnose result other than NoProblemFound and other than the enum's zero value. A null
        /// shared list returns false without looking at the response.
        /// </summary>
        static bool IsAnyTestIdFails(PsdrTestResponse response)
        {
            LoggerUtil.LogEntry();
            bool isAnyTestFails = false;
            try
            {
                if (diagnoseResultList != null)
                {
                    List<PsdrTestResponse> diagnoseResultListTemp = new List<PsdrTestResponse>();
                    diagnoseResultListTemp.InsertRange(0, diagnoseResultList);

                    //Remove DriverCheck failure from consideration as we don't have a Fix action OEM flow for DriverCheck Fix failure
                    // Only the first DriverCheck entry is removed; a second DriverCheck response
                    // in the list would still be checked. The removal happens on the copy, so the
                    // shared list keeps its DriverCheck entries.
                    diagnoseResultListTemp.Remove(diagnoseResultListTemp.Find(eachResponse =>  eachResponse.Id == TestId.DriverCheck));

                    // The current response is added in case it is not yet in the shared list. If
                    // it already is, it is simply checked twice, which does not change the result.
                    diagnoseResultListTemp.Add(response);
                    // A result equal to the enum's zero value counts as not failing, the same as
                    // NoProblemFound. Every other value for the matching queue counts as a
                    // failure.
                    isAnyTestFails = diagnoseResultListTemp.Any(eachResponse => ((eachResponse.DiagnoseInfo.Result != DiagnoseResult.NoProblemFound && eachResponse.DiagnoseInfo.Result != default(DiagnoseResult))
                    && response.diagnosticsData.PrintQueueData.QueueName == eachResponse.diagnosticsData.PrintQueueData.QueueName));
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit("Result = " + isAnyTestFails);
            return isAnyTestFails;
        }

        /// <summary>
        /// Returns true when the day count is an exact multiple of the frequency, so sending falls
        /// on every Nth day. Example: a frequency of 3 gives true on days 0, 3 and 6, and false on
        /// days 1, 2 and 4. A zero frequency throws DivideByZeroException, which is logged and
        /// gives false.
        /// </summary>
        static bool IsTelemetrySendingThresholdReached(int numberofDaysElapsed, int telemetrySendingFrequency)
        {
            LoggerUtil.LogEntry();
            bool telemetrySendingThresholdReached = false;
            try
            {
                if (numberofDaysElapsed % telemetrySendingFrequency == 0)
                {
                    telemetrySendingThresholdReached = true;
                }

            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit("telemetrySendingThresholdReached = " + telemetrySendingThresholdReached);

            return telemetrySendingThresholdReached;
        }

        /// <summary>
        /// Appends one response to the shared list. Once IsDiagnoseCompletedForCurrentQueue sees
        /// every test id, it sends the whole list on the calling thread and resets the shared
        /// state. The completion test matches on test id alone, so responses from different queues
        /// count together.
        /// </summary>
        static void ValidateDiagnoseTestCollectionRequest(PsdrTestResponse response)
        {
            LoggerUtil.LogEntry();
          
            try
            {
                if (response != null)
                {
                    // The list is created here if it does not exist. After a send it is null
                    // again, so the next response starts a new set.
                    diagnoseResultList = diagnoseResultList ?? new List<PsdrTestResponse>();
                    diagnoseResultList.Add(response);
                   
                    // The null-conditional access leaves the field null, not empty, if any part of
                    // the path is missing.
                    currentDiagnosedQueue = response?.diagnosticsData?.PrintQueueData?.QueueName;

                    LoggerUtil.LogInfo("TestCount = " + diagnoseResultList.Count);

                    if (IsDiagnoseCompletedForCurrentQueue())
                    {
                        List<PsdrTestResponse> diagnoseTestsResponses = new List<PsdrTestResponse>();
                        // CollectAndSendTelemetryDataForDiagnoseTest catches its own exceptions,
                        // so the reset below runs even when sending fails, and the set is not sent
                        // again.
                        diagnoseTestsResponses.InsertRange(0, diagnoseResultList);
                        CollectAndSendTelemetryDataForDiagnoseTest(diagnoseTestsResponses);

                        diagnoseResultList = null;
                        currentDiagnosedQueue = string.Empty;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }
        #endregion

        #region Telemetry Code - Collection & Sending
        /// <summary>
        /// Merges a set of test responses into one diagnosis record and sends it. The first
        /// non-null response carries the result: its initial and final print subsystem and print
        /// queue data are replaced with values merged across all responses, and its final health
        /// monitor data with the last response's. Each response also adds one TelemetryDiagnoseData
        /// entry. Null entries are skipped, and a list with no non-null entry sends nothing.
        /// </summary>
        static void CollectAndSendTelemetryDataForDiagnoseTest(IList<PsdrTestResponse> responseList)
        {
            LoggerUtil.LogEntry();
            bool isFirstResponse = false;
            try
            {
                if (responseList != null && responseList.Count > 0)
                {
                    PsdrTestResponse firstResponse = null;
                    PsdrTestResponse lastResponse = null;
                    // The new merge targets start with every field at its default, and the loop
                    // fills them field by field from the responses in order.
                    PrintSubSystem UpdatedinitialPrintSSResponse = new PrintSubSystem();
                    PrintSubSystem UpdatedfinalPrintSSResponse = new PrintSubSystem();
                    PrintQueue UpdatedinitialPQDataResponse = new PrintQueue();
                    PrintQueue UpdatedfinalPQDataResponse = new PrintQueue();
                    List<TelemetryDiagnoseData> TelemetryDiagnoseDataCollection = new List<TelemetryDiagnoseData>();
                    
                    foreach (PsdrTestResponse response in responseList)
                    {
                        if (response != null)
                        {
                            //collect common schema based on first response
                            if (!isFirstResponse)
                            {
                                firstResponse = response;
                                isFirstResponse = true;
                            }

                            // Each per-test entry is built from the response as it is, before the
                            // first response is overwritten below.
                            TelemetryDiagnoseData telemetryDiagnoseData = CollectDiagnoseDetails(response);
                            TelemetryDiagnoseDataCollection.Add(telemetryDiagnoseData);

                            //update printsubsystem
                            UpdatedinitialPrintSSResponse = GetUpdatedPrintSubSystemState(UpdatedinitialPrintSSResponse, response.diagnosticsData.PrintSubSystem);
                            // For both the initial and final snapshots, a later response's
                            // non-empty field overwrites an earlier one, so the last response that
                            // reported a field wins. Example: if the first response reported a
                            // spooler state and the second left it empty, the first value stays.
                            UpdatedfinalPrintSSResponse = GetUpdatedPrintSubSystemState(UpdatedfinalPrintSSResponse, response.diagnosticsData.finalPrintSubSystem);

                            //Update Printqueue
                            UpdatedinitialPQDataResponse = GetUpdatedPrintQueueInfo(UpdatedinitialPQDataResponse, response.diagnosticsData.PrintQueueData);
                            UpdatedfinalPQDataResponse = GetUpdatedPrintQueueInfo(UpdatedfinalPQDataResponse, response.diagnosticsData.finalPrintQueueData);
                                 

                            // Tracks the last non-null response. Its final health monitor data is
                            // sent whole, without any merging.
                            lastResponse = response;
                        }
                    }
                        // firstResponse and lastResponse are set in the same loop pass, so when
                        // this check passes, lastResponse is non-null too.
                        if(firstResponse != null)
                        {
                            //update printsubsystem
                            firstResponse.diagnosticsData.PrintSubSystem = UpdatedinitialPrintSSResponse;
                            // The first response is modified in place. Any list holding the same
                            // response object, including the caller's original batch, sees the
                            // merged values afterwards.
                            firstResponse.diagnosticsData.finalPrintSubSystem = UpdatedfinalPrintSSResponse;

                            //Update Printqueue
                            firstResponse.diagnosticsData.PrintQueueData = UpdatedinitialPQDataResponse.ShallowCopy();
                            firstResponse.diagnosticsData.finalPrintQueueData = UpdatedfinalPQDataResponse.ShallowCopy();

                            //Update printHealthMonitor
                            firstResponse.diagnosticsData.finalPrintHealthMonitorData = lastResponse.diagnosticsData.finalPrintHealthMonitorData;

                            List<TelemetryPrintQueueData> printQueueDataList;
                            List<PrintSubSystem> printSubSystemDataList;
                            List<PrintHealthMonitorData> printPHMDataList;

                            // Turns the merged data into initial and final pairs for the queue,
                            // subsystem and health monitor sections. The subsystem and health
                            // monitor helpers also write the state labels into those objects.
                            GetTelemetryDetailsForDiagnoseTestStates(out printQueueDataList,
                                                                       out printSubSystemDataList,
                                                                       out printPHMDataList,
                                                                       firstResponse);

                            // Device details come from the merged final queue data. If its address
                            // answers a ping, this queries the printer over the network.
                            TelemetryDeviceInfoData telemetryDeviceInfoData = GetDeviceInfoValuesUsingPrintQ(firstResponse.diagnosticsData.finalPrintQueueData.ShallowCopy());

                            // The handler is initialized right before the fill call and finished
                            // right after it, the same order every send in this class uses. Each
                            // argument is passed as a JSON string.
                            InitializeCDMDataHandler();
                            CDMDataHandler.ValidateAndFillDiagnoseInfoSchema(JsonConvert.SerializeObject(printQueueDataList),
                                                                                JsonConvert.SerializeObject(printSubSystemDataList),
                                                                                JsonConvert.SerializeObject(printPHMDataList),
                                                                                JsonConvert.SerializeObject(TelemetryDiagnoseDataCollection),
                                                                                JsonConvert.SerializeObject(telemetryDeviceInfoData));
                        
                            CDMDataHandler.FinishDataCollection();
                        }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Sends the driver data already stored on a metadata install response, after writing the
        /// queue type into it. Device info is sent as a new empty object, so no printer is queried.
        /// </summary>
        static void CollectAndSendTelemetryDataForInstallMetaData(PsdrInstallDXPResponse installResponse, string printQueueType)
        {
            LoggerUtil.LogEntry();
            try
            {
                if (installResponse != null)
                {
                    // This writes into the response itself, so the caller's object keeps the queue
                    // type after the call.
                    installResponse.TelemetryDriverData.printQueueType = printQueueType;
                    TelemetryDeviceInfoData telemetryDeviceInfoData = new TelemetryDeviceInfoData();

                    InitializeCDMDataHandler();
                    CDMDataHandler.FillDriverInfoSchema(JsonConvert.SerializeObject(installResponse.TelemetryDriverData), JsonConvert.SerializeObject(telemetryDeviceInfoData));
                    CDMDataHandler.FinishDataCollection();
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// Builds a new driver record from an install response and sets its queue type. It gathers
        /// device info by querying the printer only when the printer answers a ping, then sends
        /// both.
        /// </summary>
        static void CollectAndSendTelemetryDataForInstallation(PsdrInstallPrinterResponse installResponse, string printQueueType)
        {
            LoggerUtil.LogEntry();
            try
            {
                if (installResponse != null)
                {
                    TelemetryDriverData driverData = GetInstallDriverData(installResponse);
                    driverData.printQueueType = printQueueType;

                    TelemetryDeviceInfoData telemetryDeviceInfoData = GetDeviceInfoValuesFromInstallResponse(installResponse);

                    InitializeCDMDataHandler();
                    CDMDataHandler.FillDriverInfoSchema(JsonConvert.SerializeObject(driverData), JsonConvert.SerializeObject(telemetryDeviceInfoData));
                    CDMDataHandler.FinishDataCollection();
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Collects identity values for a send: the fixed application name, the application and
        /// background service versions, the system UUID, the OS name and HPSmartAppInstanceId. It
        /// runs before every fill call, so these values are read again on each send.
        /// </summary>
        static void InitializeCDMDataHandler()
        {
            string hpSmartName = "ModernPSDR";
            string hpSmartVersion = PrintScanDoctor.GetVersion();
            string hpSmartBackgroundServiceVersion = PrintScanDoctor.GetNTServiceVersion();
            string uuid = CommonUtil.ReadSystemUUID();
            string osName = CommonUtil.ReadSystemOSName();

            CDMDataHandler.InitializeDataCollection(hpSmartName, hpSmartVersion, HPSmartAppInstanceId,
                                                       hpSmartBackgroundServiceVersion, uuid, osName);
        }

        /// <summary>
        /// Sends a deletion record whose driver data carries only the queue type and whose device
        /// info is empty. A failure is logged, and the method ends without a LogExit entry.
        /// </summary>
        static void CollectAndSendTelemetryDataForDeletion(string printQueueName, string printQueueType)
        {
            LoggerUtil.LogEntry();
            try
            {
                TelemetryDriverData driverData = new TelemetryDriverData();
                driverData.printQueueType = printQueueType;

                TelemetryDeviceInfoData telemetryDeviceInfoData = new TelemetryDeviceInfoData();

                InitializeCDMDataHandler();
                CDMDataHandler.FillDriverInfoSchema(JsonConvert.SerializeObject(driverData), JsonConvert.SerializeObject(telemetryDeviceInfoData));
                CDMDataHandler.FinishDataCollection();
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
        }

        /// <summary>
        /// Returns true if the collected responses hold every test except DriverCheck,
        /// or if no responses are collected.
        /// </summary>
        internal static bool IsDiagnoseCompletedForCurrentQueue()
        {
            LoggerUtil.LogEntry();
            bool isDiagnoseCompletedForCurrentQueue = false;
            if (diagnoseResultList != null)
            {
                List<string> testIdList = Enum.GetNames(typeof(TestId)).ToList();

                //Remove DriverCheck from the testIdList because that won't have node in the device info json
                testIdList.Remove(TestId.DriverCheck.ToString());

                // Unlike IsAllTestsCompletedForThePrintQueue, this ignores queue names and does
                // not exclude any current response. A set is complete once the collected responses
                // together cover every test id, and duplicates for one test count once.
                isDiagnoseCompletedForCurrentQueue = testIdList.All(testId => diagnoseResultList.Any(eachResponse => testId == eachResponse.Id.ToString()));

            }
            else
            {
                isDiagnoseCompletedForCurrentQueue = true;
            }
            LoggerUtil.LogExit();
            return isDiagnoseCompletedForCurrentQueue;
        }

        /// <summary>
        /// Turns the merged data into three lists of initial and final entries. The out lists start
        /// empty, so a null response or a failure part-way through still leaves lists to serialize,
        /// possibly partial.
        /// </summary>
        static void GetTelemetryDetailsForDiagnoseTestStates(out List<TelemetryPrintQueueData> printQueueDataList,
            out List<PrintSubSystem> printSubSystemDataList,
            out List<PrintHealthMonitorData> printPHMDataList, PsdrTestResponse TestResponse)
        {
            LoggerUtil.LogEntry();
            printQueueDataList = new List<TelemetryPrintQueueData>();
            printSubSystemDataList = new List<PrintSubSystem>();
            printPHMDataList = new List<PrintHealthMonitorData>();
            try
            {
                if( TestResponse != null)
                {                
                    printQueueDataList = GetPrintQueueDataList(TestResponse.diagnosticsData.PrintQueueData,
                                                                TestResponse.diagnosticsData.finalPrintQueueData);

                    printSubSystemDataList = GetPrintSubSystemDataList(TestResponse.diagnosticsData.PrintSubSystem,
                                                                        TestResponse.diagnosticsData.finalPrintSubSystem);

                    printPHMDataList = GetPHMDataList(TestResponse.diagnosticsData.PrintHealthMonitorData,
                                                       TestResponse.diagnosticsData.finalPrintHealthMonitorData);
                    
                }
            }
            catch(Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Labels the two health monitor objects by writing "initial" and "final" into them, which
        /// changes the objects the response holds. A null initial object throws before anything is
        /// added. A null final object leaves the list with only the initial entry.
        /// </summary>
        static List<PrintHealthMonitorData> GetPHMDataList(PrintHealthMonitorData initialPrintHealthMonitorData,
            PrintHealthMonitorData finalPrintHealthMonitorData)
        {
            LoggerUtil.LogEntry();
            List<PrintHealthMonitorData> printHealthMonitorDataList = new List<PrintHealthMonitorData>();
            try
            {
                initialPrintHealthMonitorData.state = "initial";
                printHealthMonitorDataList.Add(initialPrintHealthMonitorData);

                finalPrintHealthMonitorData.state = "final";
                printHealthMonitorDataList.Add(finalPrintHealthMonitorData);
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return printHealthMonitorDataList;
        }

        /// <summary>
        /// Uses the same pattern for the print subsystem: the state label is written into each
        /// object. A null initial object gives an empty list, and a null final object gives a list
        /// with only the initial entry.
        /// </summary>
        static List<PrintSubSystem> GetPrintSubSystemDataList(PrintSubSystem initialPrintSubSystemData,
            PrintSubSystem finalPrintSubSystemData)
        {
            LoggerUtil.LogEntry();
            List<PrintSubSystem> printSubsystemDataList = new List<PrintSubSystem>();
            try
            {
                initialPrintSubSystemData.printSubSystemState = "initial";
                printSubsystemDataList.Add(initialPrintSubSystemData);

                finalPrintSubSystemData.printSubSystemState = "final";
                printSubsystemDataList.Add(finalPrintSubSystemData);
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return printSubsystemDataList;
        }


        /// <summary>
        /// Converts each non-null queue snapshot into a TelemetryPrintQueueData. A null snapshot is
        /// skipped without cutting the list short, and the queue objects themselves are not
        /// changed.
        /// </summary>
        static List<TelemetryPrintQueueData> GetPrintQueueDataList(PrintQueue initialPrintQueueData,
            PrintQueue finalPrintQueueData)
        {
            LoggerUtil.LogEntry();
            List<TelemetryPrintQueueData> printQueueDataList = new List<TelemetryPrintQueueData>();
            try
            {
                if (initialPrintQueueData != null)
                {
                    TelemetryPrintQueueData telemetryPrintQueueDataInitial = GetTelemetryPrintQueueData(initialPrintQueueData, "initial");
                    printQueueDataList.Add(telemetryPrintQueueDataInitial);
                }

                if (finalPrintQueueData != null)
                {
                    TelemetryPrintQueueData telemetryPrintQueueDataFinal = GetTelemetryPrintQueueData(finalPrintQueueData, "final");
                    printQueueDataList.Add(telemetryPrintQueueDataFinal);
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return printQueueDataList;
        }


        /// <summary>
        /// Copies the input queue onto the accumulated one: each string field is replaced only when
        /// the input's value is non-empty. IsRoamQueue and IsTelemetrySendingThresholdReached are
        /// bools whose text is never empty, so they always take the input's value. Example: an
        /// accumulated QueueName of "Q1" and an empty input QueueName leave "Q1". A null input
        /// throws on the first line, and the accumulated queue is returned unchanged.
        /// </summary>
        static PrintQueue GetUpdatedPrintQueueInfo(PrintQueue printQueue, PrintQueue inputPrintQueue)
        {
            LoggerUtil.LogEntry();
            try
            {
                printQueue.QueueName = (String.IsNullOrEmpty(inputPrintQueue.QueueName)) ? printQueue.QueueName : inputPrintQueue.QueueName;
                printQueue.ModelName = (String.IsNullOrEmpty(inputPrintQueue.ModelName)) ? printQueue.ModelName : inputPrintQueue.ModelName;
                printQueue.IsRoamQueue = (String.IsNullOrEmpty(Convert.ToString(inputPrintQueue.IsRoamQueue))) ? printQueue.IsRoamQueue : inputPrintQueue.IsRoamQueue;
                printQueue.IsDefault = (String.IsNullOrEmpty(Convert.ToString(inputPrintQueue.IsDefault))) ? printQueue.IsDefault : inputPrintQueue.IsDefault;
                printQueue.IsShared = (String.IsNullOrEmpty(Convert.ToString(inputPrintQueue.IsShared))) ? printQueue.IsShared : inputPrintQueue.IsShared;
                printQueue.DxpModelName = (String.IsNullOrEmpty(inputPrintQueue.DxpModelName)) ? printQueue.DxpModelName : inputPrintQueue.DxpModelName;
                printQueue.DxpModelNumber = (String.IsNullOrEmpty(inputPrintQueue.DxpModelNumber)) ? printQueue.DxpModelNumber : inputPrintQueue.DxpModelNumber;
                printQueue.QueueContainerId = (String.IsNullOrEmpty(inputPrintQueue.QueueContainerId)) ? printQueue.QueueContainerId : inputPrintQueue.QueueContainerId;
                printQueue.QueueInstanceId = (String.IsNullOrEmpty(inputPrintQueue.QueueInstanceId)) ? printQueue.QueueInstanceId : inputPrintQueue.QueueInstanceId;
                printQueue.HardwareId = (String.IsNullOrEmpty(inputPrintQueue.HardwareId)) ? printQueue.HardwareId : inputPrintQueue.HardwareId;
                printQueue.DriverName = (String.IsNullOrEmpty(inputPrintQueue.DriverName)) ? printQueue.DriverName : inputPrintQueue.DriverName;
                printQueue.PortName = (String.IsNullOrEmpty(inputPrintQueue.PortName)) ? printQueue.PortName : inputPrintQueue.PortName;
                printQueue.QueueCreationTimePortName = (String.IsNullOrEmpty(inputPrintQueue.QueueCreationTimePortName)) ? printQueue.QueueCreationTimePortName : inputPrintQueue.QueueCreationTimePortName;
                printQueue.IpAddress = (String.IsNullOrEmpty(inputPrintQueue.IpAddress)) ? printQueue.IpAddress : inputPrintQueue.IpAddress;
                printQueue.isPrinterPaused = (String.IsNullOrEmpty(inputPrintQueue.isPrinterPaused)) ? printQueue.isPrinterPaused : inputPrintQueue.isPrinterPaused;
                printQueue.printQueueStatus = (String.IsNullOrEmpty(inputPrintQueue.printQueueStatus)) ? printQueue.printQueueStatus : inputPrintQueue.printQueueStatus;
                printQueue.numJobsStuckInQueue = (String.IsNullOrEmpty(Convert.ToString(inputPrintQueue.numJobsStuckInQueue))) ? printQueue.numJobsStuckInQueue : inputPrintQueue.numJobsStuckInQueue;
                printQueue.PrinterOfflineFixPortName = (String.IsNullOrEmpty(inputPrintQueue.PrinterOfflineFixPortName)) ? printQueue.PrinterOfflineFixPortName : inputPrintQueue.PrinterOfflineFixPortName;
                // The success count is compared through its text. For a plain integer that text is
                // never empty, so the input's count always replaces the accumulated one.
                printQueue.diagonoseAndFixSuccessCount = (String.IsNullOrEmpty(inputPrintQueue.diagonoseAndFixSuccessCount.ToString())) ? printQueue.diagonoseAndFixSuccessCount : inputPrintQueue.diagonoseAndFixSuccessCount;
                printQueue.IsTelemetrySendingThresholdReached = (String.IsNullOrEmpty(inputPrintQueue.IsTelemetrySendingThresholdReached.ToString())) ? printQueue.IsTelemetrySendingThresholdReached : inputPrintQueue.IsTelemetrySendingThresholdReached;
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return printQueue;
        }


        /// <summary>
        /// Copies fields the same way for the print subsystem: each field is taken from the input
        /// only when the input's text is non-empty. A null input leaves the accumulated subsystem
        /// unchanged.
        /// </summary>
        static PrintSubSystem GetUpdatedPrintSubSystemState(PrintSubSystem printSubSystem, PrintSubSystem inputPrintSubSystem)
        {
            LoggerUtil.LogEntry();
            try
            {
                printSubSystem.spoolerState = (String.IsNullOrEmpty(inputPrintSubSystem.spoolerState)) ? printSubSystem.spoolerState : inputPrintSubSystem.spoolerState;
                printSubSystem.spoolerServiceStartUpType = (String.IsNullOrEmpty(inputPrintSubSystem.spoolerServiceStartUpType)) ? printSubSystem.spoolerServiceStartUpType : inputPrintSubSystem.spoolerServiceStartUpType;
                printSubSystem.devMgrPrintQueueNodeStatus = (String.IsNullOrEmpty(inputPrintSubSystem.devMgrPrintQueueNodeStatus)) ? printSubSystem.devMgrPrintQueueNodeStatus : inputPrintSubSystem.devMgrPrintQueueNodeStatus;
                printSubSystem.devMgrPrinterNodeStatus = (String.IsNullOrEmpty(inputPrintSubSystem.devMgrPrinterNodeStatus)) ? printSubSystem.devMgrPrinterNodeStatus : inputPrintSubSystem.devMgrPrinterNodeStatus;
                printSubSystem.foundPortMismatch = (String.IsNullOrEmpty(inputPrintSubSystem.foundPortMismatch)) ? printSubSystem.foundPortMismatch : inputPrintSubSystem.foundPortMismatch;
                printSubSystem.isPrinterStatusOffline = (String.IsNullOrEmpty(inputPrintSubSystem.isPrinterStatusOffline)) ? printSubSystem.isPrinterStatusOffline : inputPrintSubSystem.isPrinterStatusOffline;
                printSubSystem.isPrinterAttributeOffline = (String.IsNullOrEmpty(inputPrintSubSystem.isPrinterAttributeOffline)) ? printSubSystem.isPrinterAttributeOffline : inputPrintSubSystem.isPrinterAttributeOffline;
                printSubSystem.printerState = (String.IsNullOrEmpty(inputPrintSubSystem.printerState)) ? printSubSystem.printerState : inputPrintSubSystem.printerState;
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return printSubSystem;
        }

        /// <summary>
        /// Copies the install response's driver data into a new record, turning each field into
        /// text. A null field makes ToString throw; the exception is logged, and that field and
        /// every later one keep their defaults.
        /// </summary>
        static TelemetryDriverData GetInstallDriverData(PsdrInstallPrinterResponse installResponse)
        {
            LoggerUtil.LogEntry();
            TelemetryDriverData driverData = new TelemetryDriverData();
            try
            {
                driverData.installDriverAPIResultCode = installResponse.TelemetryDriverData.installDriverAPIResultCode.ToString();
                driverData.updateDriverAPIResultCode = installResponse.TelemetryDriverData.updateDriverAPIResultCode.ToString();
                driverData.installDriverAPITimeElapsed = installResponse.TelemetryDriverData.installDriverAPITimeElapsed;
                driverData.updateDriverAPITimeElapsed = installResponse.TelemetryDriverData.updateDriverAPITimeElapsed;
                driverData.printerFriendlyName = installResponse.TelemetryDriverData.printerFriendlyName.ToString();
                driverData.isDefaultQueue = installResponse.TelemetryDriverData.isDefaultQueue.ToString();
                driverData.isSharedQueue = installResponse.TelemetryDriverData.isSharedQueue.ToString();
                driverData.dxpModelName = installResponse.TelemetryDriverData.dxpModelName.ToString();
                driverData.hardwareId = installResponse.TelemetryDriverData.hardwareId.ToString();
                driverData.driverName = installResponse.TelemetryDriverData.driverName.ToString();

                // When the queue has a friendly name, PrintUtil looks up the installed driver
                // version by that name. The version is appended to the driver name after an
                // underscore, giving name_version.
                if (!string.IsNullOrEmpty(driverData.printerFriendlyName))
                {
                    string printerDriverVersion = PrintUtil.GetPrinterDriverVersion(driverData.printerFriendlyName);
                    driverData.driverName = installResponse.TelemetryDriverData.driverName.ToString() + "_" + printerDriverVersion;
                }

                driverData.portName = installResponse.TelemetryDriverData.portName.ToString();
                driverData.ipAddress = installResponse.TelemetryDriverData.ipAddress.ToString();
                driverData.uuid = installResponse.TelemetryDriverData.uuid.ToString();
                // The network category is read from the response itself, not from its driver data,
                // and is lowercased.
                driverData.networkCategory = installResponse.NetworkCategory.ToString().ToLower();
                driverData.apiFailureErrorContext = installResponse.TelemetryDriverData.apiFailureErrorContext.ToString();
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return driverData;
        }

        /// <summary>
        /// Fills the install response's driver data from the request and from the installed queue
        /// found by name. If no queue matches, only the request values, result code, friendly name
        /// and network category are set.
        /// </summary>
        internal static void UpdateTelemetryDataForInstallation(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            LoggerUtil.LogEntry();
            try
            {

                response.TelemetryDriverData.uuid = request.UUId;
                response.TelemetryDriverData.ipAddress = request.IpAddress;
                response.TelemetryDriverData.installDriverAPIResultCode = response.Result.ToString();
                response.TelemetryDriverData.printerFriendlyName = response.PrintQueueName;

                response.TelemetryDriverData.networkCategory = response.NetworkCategory.ToString();

                SystemPrintQueue printQueue = GetInstalledPrintQDetails(response.PrintQueueName);

                if (printQueue != null)
                {
                    response.TelemetryDriverData.ModelName = PortUtil.ReadContainerIdFriendlyName(printQueue.ContainerIDPnPData, true);
                    response.TelemetryDriverData.portName = printQueue.PortName;

                    // The queue type uses the same two labels as GetTelemetryPrintQueueData, so
                    // install and diagnosis records use matching text.
                    if (printQueue.IsRoamQueue)
                    {
                        response.TelemetryDriverData.printQueueType = "Roam Queue";
                    }
                    else
                    {
                        response.TelemetryDriverData.printQueueType = "MS Queue";
                    }
                    response.TelemetryDriverData.driverName = printQueue.DriverName;
                    // Booleans are stored lowercased, for example "true" rather than "True",
                    // matching the text the diagnosis path sends.
                    response.TelemetryDriverData.isDefaultQueue = printQueue.IsDefault.ToString().ToLower();
                    response.TelemetryDriverData.isSharedQueue = printQueue.IsShared.ToString().ToLower();
                    response.TelemetryDriverData.dxpModelName = printQueue.DxpModelName;
                    response.TelemetryDriverData.hardwareId = printQueue.HardwareIDs;
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
        }


        /// <summary>
        /// Variant for driver installs or upgrades. Queue details are filled as in
        /// UpdateTelemetryDataForInstallation; then the result goes into the install or update
        /// code, and the other code is set to NotApplicable.
        /// </summary>
        internal static void UpdateTelemetryDataForSmartDriverInstallation(PsdrInstallPrinterResponse response, bool isInstall = true, bool isUpgrade = false)
        {
            LoggerUtil.LogEntry();
            try
            {
                response.TelemetryDriverData.printerFriendlyName = response.PrintQueueName;
                response.TelemetryDriverData.networkCategory = response.NetworkCategory.ToString();

                SystemPrintQueue printQueue = GetInstalledPrintQDetails(response.PrintQueueName);

                if (printQueue != null)
                {
                    response.TelemetryDriverData.ModelName = PortUtil.ReadContainerIdFriendlyName(printQueue.ContainerIDPnPData, true);
                    response.TelemetryDriverData.portName = printQueue.PortName;

                    if (printQueue.IsRoamQueue)
                    {
                        response.TelemetryDriverData.printQueueType = "Roam Queue";
                    }
                    else
                    {
                        response.TelemetryDriverData.printQueueType = "MS Queue";
                    }
                    response.TelemetryDriverData.driverName = printQueue.DriverName;
                    response.TelemetryDriverData.isDefaultQueue = printQueue.IsDefault.ToString().ToLower();
                    response.TelemetryDriverData.isSharedQueue = printQueue.IsShared.ToString().ToLower();
                    response.TelemetryDriverData.dxpModelName = printQueue.DxpModelName;
                    response.TelemetryDriverData.hardwareId = printQueue.HardwareIDs;
                }

                if (isInstall)
                {
                    response.TelemetryDriverData.installDriverAPIResultCode = response.Result.ToString();
                    response.TelemetryDriverData.updateDriverAPIResultCode = "NotApplicable";
                }

                // The upgrade block runs after the install block, so with both flags true the
                // upgrade wins: updateDriverAPIResultCode gets the result and the install code
                // becomes NotApplicable. With both flags false, neither code is written.
                if (isUpgrade)
                {
                    response.TelemetryDriverData.updateDriverAPIResultCode = response.Result.ToString();
                    response.TelemetryDriverData.installDriverAPIResultCode = "NotApplicable";
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Finds the installed queue whose name equals the given name exactly, including case, and
        /// returns the first match. It returns null when nothing matches or when listing the queues
        /// fails, and a null name never matches.
        /// </summary>
        static SystemPrintQueue GetInstalledPrintQDetails(string printQueueName)
        {
            LoggerUtil.LogEntry();
            try
            {
                List<SystemPrintQueue> queueList = PrintQueueHelper.GetSystemPrintQueueList(true);

                foreach (SystemPrintQueue eachSPQ in queueList)
                {
                    if (eachSPQ.Name.Equals(printQueueName))
                    {
                        return eachSPQ;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return null;
        }

        /// <summary>
        /// Builds the per-test entry of a diagnosis record from one response. Any exception, such
        /// as a null DiagnoseInfo or FixInfo, is logged, and the partly filled entry is still
        /// returned and added to the sent record.
        /// </summary>
        internal static TelemetryDiagnoseData CollectDiagnoseDetails(PsdrTestResponse testResponse)
        {
            LoggerUtil.LogEntry();
            TelemetryDiagnoseData telemetryDiagnoseData = new TelemetryDiagnoseData();
            try
            {
                telemetryDiagnoseData.issueId = testResponse.Id.ToString();
                telemetryDiagnoseData.issueName = testResponse.Id.ToString();

                // issueFound is true only when the result's name is exactly "ProblemFound"; every
                // other result gives false.
                if (testResponse.DiagnoseInfo.Result.ToString().Equals("ProblemFound"))
                {
                    telemetryDiagnoseData.issueFound = true;
                }
                else
                {
                    telemetryDiagnoseData.issueFound = false;
                }

                string detectedProblemIds = "";

                // Problem ids are joined with "|" in list order. Example: two detected problems
                // with ids A and B give "A|B". A null list gives an empty string.
                if (testResponse.DiagnoseInfo.DetectedProblemList != null)
                {
                    foreach (DetectedProblemInfo info in testResponse.DiagnoseInfo.DetectedProblemList)
                    {
                        if (String.IsNullOrEmpty(detectedProblemIds))
                        {
                            detectedProblemIds = info.ProblemId.ToString();
                        }
                        else
                        {
                            detectedProblemIds = detectedProblemIds + "|" + info.ProblemId.ToString();
                        }
                    }
                }

                telemetryDiagnoseData.detectedProblems = detectedProblemIds;
                telemetryDiagnoseData.diagnoseResult = testResponse.DiagnoseInfo.Result.ToString();


                string resolutionString = "";
                // Each attempted fix becomes "problem:action:status", and the entries are joined
                // with "|". Example: two fixes give "P1:A1:S1|P2:A2:S2". Null entries are skipped.
                if (testResponse.FixInfo.AttemptedFixActionList != null)
                {
                    foreach (FixActionInfo info in testResponse.FixInfo.AttemptedFixActionList)
                    {
                        if (info != null)
                        {
                            if (String.IsNullOrEmpty(resolutionString))
                            {
                                resolutionString = info.ProblemId + ":" + info.ActionId.ToString() + ":" + info.Status;
                            }
                            else
                            {
                                resolutionString = resolutionString + "|" + info.ProblemId + ":" + info.ActionId.ToString() + ":" + info.Status;
                            }
                        }

                    }
                }


                telemetryDiagnoseData.resolutionDetails = resolutionString;
                telemetryDiagnoseData.fixResult = testResponse.FixInfo.Result.ToString();


                // Takes the text after the first underscore as the elapsed time, kept as a string,
                // or "0" when there is no underscore. A null TimeElapsed throws and leaves this
                // field and both message fields unset.
                if (testResponse.TimeElapsed.Contains("_"))
                {
                    String stringToSplit = testResponse.TimeElapsed;
                    String splittedData = stringToSplit.Substring(stringToSplit.IndexOf("_") + 1);
                    telemetryDiagnoseData.diagnosticsAPITimeElapsed = splittedData;
                }
                else
                {
                    telemetryDiagnoseData.diagnosticsAPITimeElapsed = "0";
                }

                telemetryDiagnoseData.diagnoseApiFailureErrorContext = testResponse.DiagnoseInfo.Message;
                telemetryDiagnoseData.fixApiFailureErrorContext = testResponse.FixInfo.Message;
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return telemetryDiagnoseData;
        }

        /// <summary>
        /// Flattens one queue snapshot into the form that is sent, labels it with the given state,
        /// and pings the queue's address. A null field in the ToString calls stops the rest, so the
        /// ping is skipped and later fields keep their defaults.
        /// </summary>
        static TelemetryPrintQueueData GetTelemetryPrintQueueData(PrintQueue printQueueData, string printQueueState)
        {
            LoggerUtil.LogEntry();
            TelemetryPrintQueueData TelemetryPrintQueueData = new TelemetryPrintQueueData();
            try
            {
                TelemetryPrintQueueData.printQueueState = printQueueState.ToString();
                TelemetryPrintQueueData.friendlyName = printQueueData.QueueName;

                if (printQueueData.IsRoamQueue)
                {
                    TelemetryPrintQueueData.type = "Roam Queue";
                }
                else
                {
                    TelemetryPrintQueueData.type = "MS Queue";
                }

                TelemetryPrintQueueData.isDefault = printQueueData.IsDefault.ToString().ToLower();
                TelemetryPrintQueueData.isShared = printQueueData.IsShared.ToString().ToLower();
                TelemetryPrintQueueData.dxpModelName = printQueueData.DxpModelName.ToString();
                TelemetryPrintQueueData.containerId = printQueueData.QueueContainerId.ToString();
                TelemetryPrintQueueData.instanceId = printQueueData.QueueInstanceId.ToString();
                TelemetryPrintQueueData.hardwareId = printQueueData.HardwareId.ToString();
                TelemetryPrintQueueData.driverName = printQueueData.DriverName.ToString();
                TelemetryPrintQueueData.portName = printQueueData.PortName.ToString();
                TelemetryPrintQueueData.creationTimePortName = printQueueData.QueueCreationTimePortName.ToString();
                TelemetryPrintQueueData.isPrinterPaused = printQueueData.isPrinterPaused;
                TelemetryPrintQueueData.printQueueStatus = printQueueData.printQueueStatus.ToString();
                TelemetryPrintQueueData.portIpAddress = printQueueData.IpAddress.ToString();
                TelemetryPrintQueueData.numOfJobStuckInQueue = printQueueData.numJobsStuckInQueue;
                TelemetryPrintQueueData.printerOfflineFixPortName = printQueueData.PrinterOfflineFixPortName.ToString();
                TelemetryPrintQueueData.isTelemetrySendingThresholdReached = printQueueData.IsTelemetrySendingThresholdReached.ToString();
                TelemetryPrintQueueData.diagnoseSuccessCounterVal = printQueueData.diagonoseAndFixSuccessCount;


                // The ping runs once per snapshot, so one diagnosis record can ping the printer
                // for the initial data, the final data, and again for device info.
                bool isPingPassed = GetPingStatus(printQueueData.IpAddress);
                TelemetryPrintQueueData.pingStatus = isPingPassed.ToString().ToLower();
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return TelemetryPrintQueueData;
        }

        /// <summary>
        /// Returns false without any network call for an empty address, and also returns false when
        /// HttpUtil.Ping throws.
        /// </summary>
        static bool GetPingStatus(string ipAddress)
        {
            LoggerUtil.LogEntry();
            bool isPingPassed = false;
            try
            {
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    isPingPassed = HttpUtil.Ping(ipAddress);
                }
                
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return isPingPassed;
        }

        /// <summary>
        /// Chooses the IPv6 text for a device. If there is no IPv6 value but there is an IPv4 one,
        /// it looks up a link-local IPv6 address through XmlUtil; otherwise it formats the IPv6
        /// value given. If both are missing, null reaches the formatter, which throws, and the
        /// result is an empty string.
        /// </summary>
        internal static string GetIPV6Address(string ipv4Address, string ipv6Address = null)
        {
            string ipAddress = string.Empty;
            try
            {
                if (String.IsNullOrEmpty(ipv6Address) && !string.IsNullOrEmpty(ipv4Address))
                {
                    ipAddress = XmlUtil.GetIpV6LinkLocalAddress(ipv4Address);
                    ipAddress = GetFormattedIpv6Address(ipAddress);
                }
                else
                {
                    ipAddress = GetFormattedIpv6Address(ipv6Address);
                }
            }
            catch (Exception exception)
            {
                ipAddress = "";
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return ipAddress;
        }

        /// <summary>
        /// Strips bracket and zone-index decoration from IPv6 address text: it keeps the part after
        /// the first "[", then the part before the first "]", then the part before the first "%".
        /// Example: "[addr%zone]:port" becomes "addr". A null input throws at the first Contains,
        /// so callers must catch the exception.
        /// </summary>
        static string GetFormattedIpv6Address(string rawIpv6Address)
        {
            LoggerUtil.LogEntry();
            LoggerUtil.LogEntry("rawIpv6Address=" + rawIpv6Address);
            string formattedAddress = "";

            if (rawIpv6Address.Contains("["))
            {
                rawIpv6Address = rawIpv6Address.Split('[')[1];
            }

            if (rawIpv6Address.Contains("]"))
            {
                rawIpv6Address = rawIpv6Address.Split(']')[0];
            }

            if (rawIpv6Address.Contains("%"))
            {
                rawIpv6Address = rawIpv6Address.Split('%')[0];
            }
            formattedAddress = rawIpv6Address;

            LoggerUtil.LogExit("formattedIpV6Address=" + formattedAddress);
            return formattedAddress;
        }

        /// <summary>
        /// Builds device info from a print queue. Name, model and container id are always filled,
        /// then the address type. Details read from the printer itself are added only if the
        /// address answers a ping; without a reachable printer, the network fields keep their
        /// defaults.
        /// </summary>
        static TelemetryDeviceInfoData GetDeviceInfoValuesUsingPrintQ(PrintQueue printQueue)
        {
            LoggerUtil.LogEntry();
            TelemetryDeviceInfoData telemetryDeviceInfoData = new TelemetryDeviceInfoData();
            try
            {
                telemetryDeviceInfoData.printerFriendlyName = printQueue.QueueName;
                telemetryDeviceInfoData.printerModelName = printQueue.ModelName;
                telemetryDeviceInfoData.printerUuid = printQueue.QueueContainerId;

                // An address containing ":" is taken as IPv6 and one containing "." as IPv4. The
                // colon test runs first, so text holding both counts as IPv6.
                if (!string.IsNullOrEmpty(printQueue.IpAddress) && printQueue.IpAddress.Contains(":"))
                {
                    telemetryDeviceInfoData.ipv6Address = printQueue.IpAddress;
                }
                else if(!string.IsNullOrEmpty(printQueue.IpAddress) && printQueue.IpAddress.Contains("."))
                {
                    telemetryDeviceInfoData.ipv4Address = printQueue.IpAddress;
                }


                if (!string.IsNullOrEmpty(printQueue.IpAddress) && GetPingStatus(printQueue.IpAddress))
                {
                    PrinterInfo printerInfo = new PrinterInfo(printQueue.IpAddress);

                    telemetryDeviceInfoData.fwVersion = printerInfo.GetFirmwareVersion();
                    telemetryDeviceInfoData.connectionState = printerInfo.GetConnectionState();

                    telemetryDeviceInfoData.isAutoFWUpdateEnabled = printerInfo.IsAutoFWUpdateEnabled();
                    telemetryDeviceInfoData.printerConnectionType = printerInfo.GetPrinterConnectionType();
                    telemetryDeviceInfoData.ssid = printerInfo.GetSSID();
                    telemetryDeviceInfoData.associatedBssid = printerInfo.GetBSSID();
                    telemetryDeviceInfoData.channel = printerInfo.GetChannel();
                    telemetryDeviceInfoData.band = printerInfo.GetFrequencyBand();
                    telemetryDeviceInfoData.signalQualityStrength = printerInfo.GetSignalStrength();
                    telemetryDeviceInfoData.networkInterfaceName = printerInfo.GetNetworkInterfaceName().ToString();
                    telemetryDeviceInfoData.networkInterfaceType = printerInfo.GetNetworkInterfaceType().ToString();
                    telemetryDeviceInfoData.printerSerialNumber = printerInfo.GetSerialNumber();
                    telemetryDeviceInfoData.printerHostname = printerInfo.GetHostName();
                    telemetryDeviceInfoData.ipv4Enabled = ValidateAndFixIPVEnabledStatus(printerInfo.CheckforIPV4EnabledStatus());
                    telemetryDeviceInfoData.ipv6Enabled = ValidateAndFixIPVEnabledStatus(printerInfo.CheckforIPV6EnabledStatus());
                    // This runs last, so when the queue address was IPv4, the IPv6 field is filled
                    // from the link-local lookup, and an existing IPv6 value is stripped of
                    // brackets and zone. An exception from any printer query above is logged and
                    // leaves that field and later ones unset.
                    telemetryDeviceInfoData.ipv6Address = GetIPV6Address(telemetryDeviceInfoData.ipv4Address, telemetryDeviceInfoData.ipv6Address);

                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return telemetryDeviceInfoData;
        }

        /// <summary>
        /// Maps the printer's reported status to "true" for "enabled" and "false" for "disabled",
        /// ignoring case. Any other text, including empty or null, gives "unknown".
        /// </summary>
        static string ValidateAndFixIPVEnabledStatus(string ipvEnabledValue)
        {
            LoggerUtil.LogEntry();
            string value = "unknown";
            try
            {
                if(!string.IsNullOrEmpty(ipvEnabledValue) && ipvEnabledValue.ToLower().Equals("enabled"))
                {
                    value = "true";
                }

                if (!string.IsNullOrEmpty(ipvEnabledValue) && ipvEnabledValue.ToLower().Equals("disabled"))
                {
                    value = "false";
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return value;
        }

        /// <summary>
        /// Performs the same device lookup as GetDeviceInfoValuesUsingPrintQ, but takes its values
        /// from an install response's driver data. Here the IPv6 field is not recomputed, so an
        /// IPv4 install leaves it at its default.
        /// </summary>
        static TelemetryDeviceInfoData GetDeviceInfoValuesFromInstallResponse(PsdrInstallPrinterResponse installResponse)
        {
            LoggerUtil.LogEntry();
            TelemetryDeviceInfoData telemetryDeviceInfoData = new TelemetryDeviceInfoData();

            try
            {
                telemetryDeviceInfoData.printerFriendlyName = installResponse.TelemetryDriverData.printerFriendlyName;
                telemetryDeviceInfoData.printerModelName = installResponse.TelemetryDriverData.ModelName;
                telemetryDeviceInfoData.printerUuid = installResponse.TelemetryDriverData.uuid;

                if (!string.IsNullOrEmpty(installResponse.TelemetryDriverData.ipAddress) && installResponse.TelemetryDriverData.ipAddress.Contains(":"))
                {
                    telemetryDeviceInfoData.ipv6Address = installResponse.TelemetryDriverData.ipAddress;
                }
                else if(!string.IsNullOrEmpty(installResponse.TelemetryDriverData.ipAddress) && installResponse.TelemetryDriverData.ipAddress.Contains("."))
                {
                    telemetryDeviceInfoData.ipv4Address = installResponse.TelemetryDriverData.ipAddress;
                }


                if (!string.IsNullOrEmpty(installResponse.TelemetryDriverData.ipAddress) && GetPingStatus(installResponse.TelemetryDriverData.ipAddress) )
                {

                    
                    PrinterInfo printerInfo = new PrinterInfo(installResponse.TelemetryDriverData.ipAddress);

                    telemetryDeviceInfoData.fwVersion = printerInfo.GetFirmwareVersion();
                    telemetryDeviceInfoData.connectionState = printerInfo.GetConnectionState();

                    telemetryDeviceInfoData.isAutoFWUpdateEnabled = printerInfo.IsAutoFWUpdateEnabled();
                    telemetryDeviceInfoData.printerConnectionType = printerInfo.GetPrinterConnectionType();
                    telemetryDeviceInfoData.printerConnectionType = printerInfo.GetPrinterConnectionType();
                    telemetryDeviceInfoData.ssid = printerInfo.GetSSID();
                    telemetryDeviceInfoData.associatedBssid = printerInfo.GetBSSID();
                    telemetryDeviceInfoData.channel = printerInfo.GetChannel();
                    telemetryDeviceInfoData.band = printerInfo.GetFrequencyBand();
                    telemetryDeviceInfoData.signalQualityStrength = printerInfo.GetSignalStrength();
                    telemetryDeviceInfoData.networkInterfaceName = printerInfo.GetNetworkInterfaceName().ToString();
                    telemetryDeviceInfoData.networkInterfaceType = printerInfo.GetNetworkInterfaceType().ToString();
                    telemetryDeviceInfoData.printerSerialNumber = printerInfo.GetSerialNumber();
                    telemetryDeviceInfoData.printerHostname = printerInfo.GetHostName();
                    telemetryDeviceInfoData.ipv4Enabled = ValidateAndFixIPVEnabledStatus(printerInfo.CheckforIPV4EnabledStatus());
                    telemetryDeviceInfoData.ipv6Enabled = ValidateAndFixIPVEnabledStatus(printerInfo.CheckforIPV6EnabledStatus());
                }
            }
            catch (Exception exception)
            {
                LoggerUtil.LogException(exception);
            }

            LoggerUtil.LogExit();
            return telemetryDeviceInfoData;
        }
        #endregion

        #region Telemetry Methods
        /// <summary>
        /// Starts a new Stopwatch; pair it with StopTimerAndGetTimeElapsed.
        /// </summary>
        internal static Stopwatch StartTimer()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the watch and returns whole seconds as text, truncated by integer division.
        /// Example: 2500 ms gives "2", and anything under one second gives "0".
        /// </summary>
        internal static string StopTimerAndGetTimeElapsed(Stopwatch watch)
        {
            watch.Stop();
            return (watch.ElapsedMilliseconds / 1000).ToString();
        }
        #endregion

    }
}
