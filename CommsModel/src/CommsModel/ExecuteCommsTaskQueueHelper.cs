using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using UniversalModel;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
	internal static class ExecuteCommsTaskQueueHelper
	{
		//These functions handle executing a comms task queue - the comms erors are returned asynchronously via the appropriate callback delegate
 
		internal static CommsTaskQueueCancellationToken ExecuteGetCommsTaskQueue(CommsManager commsManager, ICommsTaskQueue commsTaskQueue, IEnumerable<CommsObjectState> commsObjects, Action passCase, Action<List<string>> failCase, Action<List<string>> cancelCase)
		{
			if (commsManager == null) { throw new ArgumentException("commsManager can not be null"); }
			if (commsTaskQueue == null) { throw new ArgumentException("commsTaskQueue can not be null"); }
			if (commsObjects == null) { throw new ArgumentException("commsObjects can not be null"); }
			if (passCase == null) { throw new ArgumentException("passCase can not be null"); }
			if (failCase == null) { throw new ArgumentException("failCase can not be null"); }
			if (cancelCase == null) { throw new ArgumentException("cancelCase can not be null"); }

			// The per-device errors are flattened into one list only for FAIL or CANCELED; on PASS
			// the errors dictionary is not read at all.
			return commsManager.ExecuteCommsTaskQueue(commsTaskQueue, commsObjects, (CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors) =>
				{
					List<string> errorList = new List<string>();
					if (commsResult != CommsTaskResult.PASS)
					{
						foreach (var error in errors) { errorList.AddRange(error.Value); }
					}

					switch (commsResult)
					{
						case CommsTaskResult.PASS:
							passCase();
							break;
						case CommsTaskResult.FAIL:
							failCase(errorList);
							break;
						case CommsTaskResult.CANCELED:
							cancelCase(errorList);
							break;
					}
				});
		}

		internal static List<CommsTaskQueueCancellationToken> ExecuteSetCommsTaskQueue(CommsManager commsManager, Dictionary<CommsObjectState,List<BlackfinFlashEntry>> values, Action passOccured, Action<List<string>> errorOccured, Action<List<string>> cancelOccured)
		{
			if (commsManager == null) { throw new ArgumentException("commsManager can not be null"); }
			if (values == null) { throw new ArgumentException("values can not be null"); }
			if (passOccured == null) { throw new ArgumentException("passOccured can not be null"); }
			if (errorOccured == null) { throw new ArgumentException("errorOccured can not be null"); }
			if (cancelOccured == null) { throw new ArgumentException("cancelOccured can not be null"); }

			// Operators to call back on main dispatch thread
			AsyncOperation asyncOp = null;
			// It is unsafe to wait on the main dispatch thread since this function should never block the dispatch thread. As a result we must
			// determine if we are on the main dispatch thread and if not request the work be done on the dispatch thread and block till it
			// is completed
			if (System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != null)
			{
				asyncOp = AsyncOperationManager.CreateOperation(new object());
			}
			else
			{
				EventWaitHandle waitHandle = new ManualResetEvent(false);
				// Start getting the sync context off of the main dispatch thread
				System.Threading.ThreadPool.QueueUserWorkItem((object done) =>
				{
					asyncOp = AsyncOperationManager.CreateOperation(new object());
					waitHandle.Set();
				});

				if (!waitHandle.WaitOne(10000))
				{
					// If the pool thread does not create the operation within 10 seconds, nothing
					// has been queued yet when this throws.
					throw new Exception("Failed to create async operation for task queue...");
				}
				waitHandle.Close();
			}

			List<MultiWaitCommsEntry> multiCommsList = new List<MultiWaitCommsEntry>();
			List<CommsTaskQueueCancellationToken> cancelTokens = new List<CommsTaskQueueCancellationToken>();
			// Each device gets its own queue with its own entries and its own cancel token, so all
			// devices run at the same time instead of one after another.
			foreach (var entry in values)
			{
				var commsTaskQueue = CommsTaskQueueCreation.CreateSetFlashEntriesTaskQueue(entry.Value);

				var commsEntry = new MultiWaitCommsEntry();
				cancelTokens.Add(commsManager.ExecuteCommsTaskQueue(commsTaskQueue, new List<CommsObjectState>() { entry.Key }, (CommsTaskResult commsResult, Dictionary<CommsObjectState, List<string>> errors) =>
				{
					commsEntry.CommsResult = commsResult;
					commsEntry.Errors = errors;
					commsEntry.WaitHandle.Set();
				}));
				multiCommsList.Add(commsEntry);
			}

			// Waiting on every device happens on a pool thread so the caller is never blocked;
			// with no devices it goes straight to reporting pass.
			System.Threading.ThreadPool.QueueUserWorkItem((object target) =>
			{
				List<AutoResetEvent> waitHandles = new List<AutoResetEvent>();
				foreach (var comms in multiCommsList) { waitHandles.Add(comms.WaitHandle); }
				// Each handle is waited on in turn, since WaitAll accepts at most 64 handles.
				foreach (var waitHandle in waitHandles) { waitHandle.WaitOne(); }
				foreach (var waitHandle in waitHandles) { waitHandle.Close(); }

				List<string> errors = new List<string>();
				List<string> canceled = new List<string>();
				foreach (var waitEntry in multiCommsList)
				{
					if (waitEntry.CommsResult == CommsTaskResult.FAIL)
					{
						foreach (var error in waitEntry.Errors)
						{
							errors.AddRange(error.Value);
						}
					}
					else if (waitEntry.CommsResult == CommsTaskResult.CANCELED)
					{
						foreach (var cancel in waitEntry.Errors)
						{
							canceled.AddRange(cancel.Value);
						}
					}
				}

				// Failures take priority over cancellations: if one device fails and another is
				// cancelled, only errorOccured is called, with the failure messages.
				if (errors.Count > 0)
				{
					// The result is posted through the captured AsyncOperation so the callbacks
					// run on the thread that called this method.
					asyncOp.PostOperationCompleted((object obj) => { errorOccured(errors); }, null);
				}
				else if (canceled.Count > 0)
				{
					asyncOp.PostOperationCompleted((object obj) => { cancelOccured(canceled); }, null);
				}
				else
				{
					asyncOp.PostOperationCompleted((object obj) => { passOccured(); }, null);
				}
			});

			return cancelTokens;
		}
	}
}
