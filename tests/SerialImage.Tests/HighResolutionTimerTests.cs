using System.Collections.Generic;
using System.Threading;
using PreciseTimer;
using Xunit;

namespace SerialImage.Tests
{
	public class HighResolutionTimerTests
	{
		[Fact]
		public void EachTickCallsTheAddedHandlersInOrderUntilStopped()
		{
			var timer = new HighResolutionTimer(1);
			var calls = new List<string>();
			var stopped = new ManualResetEventSlim();
			HRTimerPrj.HRHandler removed = () => calls.Add("removed");
			timer.AddTick(() => calls.Add("first"));
			timer.AddTick(removed);
			timer.AddTick(() =>
			{
				calls.Add("last");
				if (timer.TickCount() == 3)
				{
					timer.Stop();
					stopped.Set();
				}
			});
			timer.RemoveTick(removed);

			timer.Start();
			Assert.True(stopped.Wait(5000));
			Thread.Sleep(50);

			Assert.Equal(new[] { "first", "last", "first", "last", "first", "last" }, calls);
			Assert.Equal(3u, timer.TickCount());
		}

		[Fact]
		public void WithoutHandlersTheLoopEndsAtTheFirstTick()
		{
			var timer = new HighResolutionTimer(1);
			timer.Start();
			for (int i = 0; i < 500 && timer.TickCount() == 0; i++)
				Thread.Sleep(10);
			Thread.Sleep(50);

			Assert.Equal(1u, timer.TickCount());
		}
	}
}
