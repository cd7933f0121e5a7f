/*
 * Downloads part of a log file from the master unit and parses it into log entries, and asks the
 * unit for the first and last address entries of a log. GetBluetoothAddressIndexes puts one
 * GetAddressQueryTask on a sequential queue through the CommsManager. It keeps the returned
 * cancellation token until the completion callback removes it, and posts the handler back through
 * an AsyncOperation. GetBluetoothEntries takes a first and last AddressEntry, such as the pair
 * that query returns. It has a FileDownloadModel write the range they cover into a memory buffer
 * and parses that buffer once progress reaches the end address. Cleanup cancels every query still
 * tracked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.CountLogCommands;
using static DorlaTia.BlackfinCore.FilesystemCommands;
using CommsModel;
using System.IO;
using System.Linq;

namespace UniversalModel
{
    internal sealed class BluetoothDownloadModel
    {
        /// <summary>
        /// Passed to each FileDownloadModel this class creates, as its request size.
        /// </summary>
        private const UInt32 BluetoothRequestSize = 1024;
        private readonly CommsObjectState masterUnit;
        /// <summary>
        /// Tokens of address queries still running; a token is added after ExecuteCommsTaskQueue
        /// returns and removed in that query's completion callback.
        /// </summary>
        private readonly List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();
        private readonly CommsManager commsManager;

        internal BluetoothDownloadModel(CommsObjectState masterUnit, CommsManager commsManager)
        {
            // Only the manager is checked; a null masterUnit is stored as given.
            if (commsManager == null)
                throw new ArgumentException("Comms manager can not be null");
            this.commsManager = commsManager;
            this.masterUnit = masterUnit;
        }

        //This event is for handling background monitoring data that can be retrieved by running the
        //the tasks returned as data.
        internal Action<CommsTaskResult> BackgroundMonitoringEvent { get; set; }

        internal void Cleanup()
        {
            //Cancel any of our comm tasks just in case
            CancelAllCommsTasks("Clean up");
        }

        internal AsyncOperation CreateAsyncOp()
        {
            // The AsyncOperation captures the caller's synchronization context, so a posted
            // address handler runs back on the thread that started the query.
            return AsyncOperationManager.CreateOperation(new object());
        }
      
        internal void GetBluetoothEntries(DirectoryIDs dirId, AddressEntry startEntry, AddressEntry lastEntry, Action<BluetoothDataGatherResult, LogEntryList> completedHandler)
        {
            var memStream = new System.IO.MemoryStream();
            var fileLoaderModel = new FileDownloadModel(masterUnit, commsManager, BluetoothRequestSize);
            // One past the last byte of the last entry: an entry at 0x200 with size 0x40 gives
            // 0x240.
            UInt32 endAddress = lastEntry.EntryAddress + lastEntry.EntrySize;
            Action<bool, UInt32> dataHandler = (bool success, UInt32 progress) =>
            {
                if (completedHandler != null)
                {
                    // Pass needs both success and progress at or beyond endAddress; a successful
                    // download that stops short reports DataFail, a failed one CommsFail, and both
                    // give null entries.
                    if (success && (progress >= endAddress))
                    {
                        // The whole buffer written by the download is copied and parsed in one
                        // pass.
                        List<byte> output = memStream.ToArray().ToList();
                        var genericLogParser = new GenericLogParser();
                        ParseResults parserResults = genericLogParser.Parse(output);
                        completedHandler(BluetoothDataGatherResult.Pass, parserResults.Entries);
                    }
                    else if (success)
                    {
                        completedHandler(BluetoothDataGatherResult.DataFail, null);
                    }
                    else
                    {
                        completedHandler(BluetoothDataGatherResult.CommsFail, null);
                    }
                }
            };

            //don't pull off entire file
            var description = new FileDownloadDescription(dirId,
                                                          0,
                                                          startEntry.EntryAddress,
                                                          (lastEntry.EntryAddress + lastEntry.EntrySize) - startEntry.EntryAddress);
            // Requests only from the start entry up to endAddress: a start of 0x100 and an end of
            // 0x240 give a length of 0x140.
            fileLoaderModel.GetFile(description, 0, memStream, dataHandler, null);
        }

        /// <summary>
        /// Index 0 to UInt32.MaxValue spans the whole log.
        /// </summary>
        internal CommsTaskQueueCancellationToken GetBluetoothAddressIndexes(GeneralLogType type, Action<CommsTaskResult, AddressEntry, AddressEntry> handler)
        {
            //Hit the start of the log and the end of the log
            return GetBluetoothAddressIndexes(type, 0, UInt32.MaxValue, handler);
        }

        internal CommsTaskQueueCancellationToken GetBluetoothAddressIndexes(GeneralLogType type, UInt32 startIndex, UInt32 endIndex, Action<CommsTaskResult, AddressEntry, AddressEntry> handler)
        {
            var bluetoothStatusTask = new GetAddressQueryTask(type, startIndex, endIndex);

            //Setup a queue to get the address information
            var runner = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner, SequentialCommsTaskQueueRunnerFactory>();
            runner.AddTask(bluetoothStatusTask);
            AsyncOperation asyncOp = CreateAsyncOp();
            
            try
            {
                CommsTaskQueueCancellationToken cancelToken = null;
                // cancelToken is declared before the call so the callback can capture it and take
                // itself out of cancelTokens.
                cancelToken = commsManager.ExecuteCommsTaskQueue(runner, new List<CommsObjectState>() { masterUnit },
                    (result, resultData) =>
                    {
                        cancelTokens.Remove(cancelToken);
                        if (handler != null)
                        {
                            if (asyncOp != null)
                            {
                                // FirstEntry and LastEntry are read when the posted callback runs
                                // on the captured context, after the task has finished.
                                asyncOp.PostOperationCompleted((state) => handler(result, bluetoothStatusTask.FirstEntry, bluetoothStatusTask.LastEntry), null);
                            }
                            else
                            {
                                handler(result, null, null);
                            }
                        }
                    });
                // Tracked so CancelAllCommsTasks can reach this query.
                cancelTokens.Add(cancelToken);
                return cancelToken;
            }
            catch (InvalidOperationException)
            {
                //This handles the case that this thread is not a worker thread
                if (handler != null)
                {
                    // An InvalidOperationException from starting the queue is reported at once as
                    // CANCELED with no entries, and the caller gets a null token.
                    handler(CommsTaskResult.CANCELED, null, null);
                }
                return null;
            }
        }
        internal void CancelAllCommsTasks(string reason)
        {
            foreach (CommsTaskQueueCancellationToken cancelToken in cancelTokens)
            {
                // Every tracked token is cancelled with the same reason.
                cancelToken.Cancel(reason);
            }
        }

        /// <summary>
        /// Passed to GetBluetoothEntries' handler; only Pass comes with parsed entries.
        /// </summary>
        public enum BluetoothDataGatherResult
        {
            Pass,
            CommsFail,
            DataFail
        }
    }
}
