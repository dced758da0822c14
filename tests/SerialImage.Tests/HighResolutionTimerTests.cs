/*
 * These tests drive HighResolutionTimer through its public calls. Handlers added with AddTick run
 * in the order they were added on each tick, RemoveTick drops one, Stop works from inside a
 * handler, and TickCount reads 1 at the first tick. Main lets the assembly run as a program, so a
 * timer with a throwing handler runs in a separate process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
			// The handler is held in a variable so that RemoveTick gets the same delegate; a
			// second, identical lambda would not be equal to it.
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
			// This gives the timer thread time to fire any tick after Stop, which the count check
			// below would then catch.
			Thread.Sleep(50);

			Assert.Equal(new[] { "first", "last", "first", "last", "first", "last" }, calls);
			Assert.Equal(3u, timer.TickCount());
		}

		[Fact]
		public void StartingLaterThanConstructionFiresNoMissedTicks()
		{
			var timer = new HighResolutionTimer(50);
			Thread.Sleep(300);
			var stopped = new ManualResetEventSlim();
			timer.AddTick(() =>
			{
				if (timer.TickCount() == 3)
				{
					timer.Stop();
					stopped.Set();
				}
			});

			var clock = Stopwatch.StartNew();
			timer.Start();
			Assert.True(stopped.Wait(5000));

			// Three ticks 50 ms apart, timed from Start, take at least 100 ms; ticks owed since
			// construction would fire back to back instead.
			Assert.True(clock.ElapsedMilliseconds >= 100, clock.ElapsedMilliseconds + " ms");
		}

		[Fact]
		public void WithoutHandlersTheLoopEndsAtTheFirstTick()
		{
			var timer = new HighResolutionTimer(1);
			timer.Start();
			// This polls at most 500 times at 10 ms, about five seconds, for the first tick.
			for (int i = 0; i < 500 && timer.TickCount() == 0; i++)
				Thread.Sleep(10);
			Thread.Sleep(50);

			Assert.Equal(1u, timer.TickCount());
		}

		// Run as a program, the test assembly starts a timer whose handler throws, then prints its
		// tick count. An exception that escapes the timer's thread ends the program before that.
		private static void Main()
		{
			var timer = new HighResolutionTimer(1);
			timer.AddTick(() => throw new InvalidOperationException());
			timer.Start();
			Thread.Sleep(200);
			Console.Write(timer.TickCount());
		}

		[Fact]
		public void AThrowingHandlerEndsTheLoopAndNotTheProgram()
		{
			string program = typeof(HighResolutionTimerTests).Assembly.Location;
			bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
			var start = new ProcessStartInfo(windows ? program : "mono", windows ? "" : "\"" + program + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			using (Process process = Process.Start(start))
			{
				// The output is read to its end before waiting, so a full pipe cannot block the
				// child process.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();

				Assert.Equal(0, process.ExitCode);
				Assert.Equal("1", output);
			}
		}
	}
}
