/*
 * Checks that PritaraEventManager calls only the handlers registered for an event's type, in the
 * order they were registered. It also checks that a handler registered while an event is being
 * delivered is first called on the next event. Two private event types let the test show that the
 * OtherEvent handler is skipped.
 */
using System.Collections.Generic;
using VelriBex;
using Xunit;

namespace EVRONO.Tests
{
	/// <summary>
	/// The program's event hub (PritaraEventManager).
	/// </summary>
	public class EventManagerTests
	{
		private sealed class PingEvent : IPritaraEvent
		{
			public int Number { get; set; }
		}

		private sealed class OtherEvent : IPritaraEvent
		{
		}

		[Fact]
		public void AnEventReachesEveryHandlerOfItsTypeInOrderAndNoOther()
		{
			var calls = new List<string>();
			PritaraEventManager manager = PritaraEventManager.GetInstance();
			manager.HandleEvent<PingEvent>(e => calls.Add("first " + e.Number));
			manager.HandleEvent<PingEvent>(e =>
			{
				calls.Add("second " + e.Number);
				// Registered while the event is delivered: called from the next event on.
				manager.HandleEvent<PingEvent>(late => calls.Add("late " + late.Number));
			});
			manager.HandleEvent<OtherEvent>(e => calls.Add("other"));

			manager.FireEvent(new PingEvent { Number = 1 });
			// Neither "other" nor "late" appears yet.
			Assert.Equal(new[] { "first 1", "second 1" }, calls);

			calls.Clear();
			manager.FireEvent(new PingEvent { Number = 2 });
			Assert.Equal(new[] { "first 2", "second 2", "late 2" }, calls);
		}
	}
}
