using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using static DorlaTia.BlackfinCore.VideoCommands;

namespace CommsModel
{
	internal static class CommsTaskQueueCreation
	{
		// Pre-packaged task queue creation function - returns a comms queue that will execute the task of setting the id and writing it to flash in succession for each comms object that executes it
		internal static CommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory> CreateSetIDTaskQueue(short id)
		{
			// Set ID and write to flash comms queue and execute it
			var commsIDDefinedTaskQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory>();
			// The ID is stored as a short flash entry at key 1; this entry only sets the value,
			// and the WriteFlashCommsTask that follows commits it.
			var idFlashEntry = PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)Flash_General.GENERAL_COMMS_ID, id);
			commsIDDefinedTaskQueue.AddTask(new SetFlashCommsTask(new List<BlackfinFlashEntry> {idFlashEntry}));
			commsIDDefinedTaskQueue.AddTask(new WriteFlashCommsTask());
			return commsIDDefinedTaskQueue;
		}

		// Pre-packaged task queue creation function - returns a comms queue that will execute the task of setting the id and height and writing it to flash in succession for each comms object that executes it
		internal static CommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory> CreateSetIDAndDefaultHeightTaskQueue(short id)
		{
			// Set ID and height and write to flash comms queue and execute it
			var commsIDDefinedTaskQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory>();
			var idFlashEntry = PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)Flash_General.GENERAL_COMMS_ID, id);
            // The default height is written as a short entry of 176 at key 6144, together with the
            // ID, in the same set-and-write pair.
            var deviceHeightEntry = PeopleCounterModel.FlashEntryCreation.CreateShortFlashEntry((ushort)Flash_ReTracker.RETRACKER_HEIGHT, 176);
			var flashEntries = new List<BlackfinFlashEntry> { idFlashEntry, deviceHeightEntry };


            // Both entries go in one set task so that a single flash write commits them together.
            commsIDDefinedTaskQueue.AddTask(new SetFlashCommsTask(flashEntries));
			commsIDDefinedTaskQueue.AddTask(new WriteFlashCommsTask());
			return commsIDDefinedTaskQueue;
		}

		// Pre-packaged task queue creation function - returns a comms queue that will execute the task of setting the full flash table and writing it to flash in succession for each comms object that executes it
		internal static CommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory> CreateSetFlashEntriesTaskQueue(IEnumerable<BlackfinFlashEntry> entries)
		{
			// Set Flash Entries to Comms Objects and write to flash comms queue and execute it
			var setFlashEntriesTaskQueue = new PerCommsObjectCommsTaskQueue<SequentialCommsTaskQueueRunner,SequentialCommsTaskQueueRunnerFactory>();
			// Set must run before write; reversing the order would commit the settings the device
			// held before this call.
			setFlashEntriesTaskQueue.AddTask(new SetFlashCommsTask(entries));
			setFlashEntriesTaskQueue.AddTask(new WriteFlashCommsTask());
			return setFlashEntriesTaskQueue;
		}

	}
}
