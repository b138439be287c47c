// Stand-in for the Java API (Java.Util): Timer runs its TimerTasks on its own thread, as java.util.Timer.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Util
{
	public abstract class TimerTask
	{
		internal readonly object _lock = new object();
		internal bool _scheduled;

		protected TimerTask() {}

		public abstract void Run();
	}

	// One background thread per Timer. Schedule(task, delay, period) repeats with fixed delay.
	// Cancel stops future runs (a Run in progress finishes). An exception thrown by a task ends the
	// timer (its thread), as in Java; the stand-in writes it to standard error.
	public class Timer
	{
		private readonly object _lock = new object();
		private List<Entry> _queue = new List<Entry>();
		private bool _cancelled;
		private Thread _thread;

		private class Entry
		{
			public TimerTask Task;
			public long Due;
			public long Period;
		}

		public Timer()
		{
			_thread = new Thread(Loop);
			_thread.IsBackground = true;
			_thread.Name = "Timer";
			_thread.Start();
		}

		private static readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

		// Real time (like Java's System.currentTimeMillis), not moved by StandIn.AdvanceClock.
		private static long Now() { return _clock.ElapsedMilliseconds; }

		public void Schedule(TimerTask task, long delay, long period)
		{
			if (period <= 0) throw new ArgumentException("Non-positive period.");
			if (delay < 0) throw new ArgumentException("Negative delay.");
			lock (_lock)
			{
				if (_cancelled) throw new InvalidOperationException("Timer already cancelled.");
				lock (task._lock)
				{
					if (task._scheduled) throw new InvalidOperationException("Task already scheduled or cancelled");
					task._scheduled = true;
				}
				_queue.Add(new Entry { Task = task, Due = Now() + delay, Period = period });
				Monitor.PulseAll(_lock);
			}
		}

		public void Cancel()
		{
			lock (_lock)
			{
				_cancelled = true;
				_queue.Clear();
				Monitor.PulseAll(_lock);
			}
		}

		private void Loop()
		{
			while (true)
			{
				Entry next = null;
				lock (_lock)
				{
					while (true)
					{
						if (_cancelled) return;
						next = null;
						foreach (Entry e in _queue) if (next == null || e.Due < next.Due) next = e;
						if (next == null) { Monitor.Wait(_lock); continue; }
						long wait = next.Due - Now();
						if (wait <= 0) break;
						Monitor.Wait(_lock, (int)Math.Min(wait, int.MaxValue));
					}
				}
				try
				{
					next.Task.Run();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("Exception in Timer thread: " + ex);
					Cancel();
					return;
				}
				lock (_lock)
				{
					next.Due = Now() + next.Period;	// fixed delay
				}
			}
		}
	}
}
