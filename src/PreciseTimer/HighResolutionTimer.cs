using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace PreciseTimer
{
	internal class HighResolutionTimer
	{
		private Int64 frequency;

		private Int64 nextTick;

		private Int64 currentCounter;

		private Int64 intervalTicks;

		private Thread thread;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private UInt32 tickCount;
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private HRTimerPrj.HRHandler tickHandler;

		private bool running;

		private TimerPriority priority;

		private TimeSpan interval;

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out Int64 value);

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out Int64 value);

		public UInt32 TickCount()
		{
			return tickCount;
		}

		public void SetTickCount(UInt32 value)
		{
			tickCount = value;
		}

		public void AddTick(HRTimerPrj.HRHandler handler)
		{
			HRTimerPrj.HRHandler current = tickHandler;
			HRTimerPrj.HRHandler expected;
			do
			{
				expected = current;
				HRTimerPrj.HRHandler value = (HRTimerPrj.HRHandler)Delegate.Combine(expected, handler);
				// Lock-free update: if another thread swapped the list meanwhile, the loop retries
				// with the newer list so no handler is lost.
				current = Interlocked.CompareExchange(ref tickHandler, value, expected);
			}
			while (current != expected);
		}

		public void RemoveTick(HRTimerPrj.HRHandler handler)
		{
			HRTimerPrj.HRHandler current = tickHandler;
			HRTimerPrj.HRHandler expected;
			do
			{
				expected = current;
				HRTimerPrj.HRHandler value = (HRTimerPrj.HRHandler)Delegate.Remove(expected, handler);
				current = Interlocked.CompareExchange(ref tickHandler, value, expected);
			}
			while (current != expected);
		}

		public HighResolutionTimer(UInt32 intervalMilliseconds, TimerPriority timerPriority = TimerPriority.Normal)
		{
			intervalTicks = 0L;
			thread = null;
			QueryPerformanceFrequency(out frequency);
			// Multiplying before dividing keeps precision; for example, 100 ms at 10,000,000
			// counts per second gives 1,000,000 counts.
			intervalTicks = intervalMilliseconds * frequency / 1000L;
			QueryPerformanceCounter(out nextTick);
			nextTick += intervalTicks;
			interval = TimeSpan.FromMilliseconds(intervalMilliseconds);
			priority = timerPriority;
		}

		public void Start()
		{
			thread = new Thread(Run);
			// Any priority above AboveNormal maps to Highest.
			thread.Priority = ((priority == TimerPriority.BelowNormal) ? ThreadPriority.BelowNormal : ((priority == TimerPriority.Normal) ? ThreadPriority.Normal : ((priority == TimerPriority.AboveNormal) ? ThreadPriority.AboveNormal : ThreadPriority.Highest)));
			running = true;
			// The first deadline counts from Start, not from construction, so no missed ticks fire.
			QueryPerformanceCounter(out nextTick);
			nextTick += intervalTicks;
			thread.Start();
		}

		public void Stop()
		{
			running = false;
			tickHandler = null;
		}

		public static double CurrentMilliseconds()
		{
			QueryPerformanceFrequency(out Int64 counterFrequency);
			QueryPerformanceCounter(out Int64 counter);
			return (double)counter / (double)counterFrequency * 1000.0;
		}

		public double ElapsedMilliseconds()
		{
			return (double)nextTick / (double)frequency * 1000.0;
		}

		private void Run()
		{
			SetTickCount(0u);
			try
			{
				while (running)
				{
					QueryPerformanceCounter(out currentCounter);
					// A tick fires once the counter is within 10 counts of the deadline or past
					// it, so tiny early wakeups still count.
					if (currentCounter - nextTick > -10L)
					{
						SetTickCount(TickCount() + 1u);
						// An empty handler list ends the loop. Stop clears the list, so the thread
						// exits even if it is between checks of running. The list is read once, so a
						// Stop from another thread cannot clear it between the check and the call.
						HRTimerPrj.HRHandler handler = tickHandler;
						if (handler != null) handler();
						else break;
						// Advancing from the previous deadline rather than from now keeps the
						// schedule from drifting. After a late tick, missed ticks run back to back
						// until the schedule catches up.
						nextTick += intervalTicks;
					}
					// Above Normal priority, Sleep(0) only yields, which gives tighter timing at
					// the cost of a busy CPU. Otherwise Sleep(1) idles the thread between checks.
					Thread.Sleep((priority > TimerPriority.Normal) ? 0 : 1);
				}
			}
			catch (Exception ex)
			{
				running = false;
				// A pending thread abort is cancelled so the worker ends quietly; a handler's own
				// exception just ends the loop.
				if (ex is ThreadAbortException) Thread.ResetAbort();
			}
		}
	}
}
