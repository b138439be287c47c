// Stand-in for the Android API (Android.Runtime), and the system side of the stand-in that the host drives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues() {}
	}

	// Not Android API: what the host (the system side) sets and calls. Android's own output
	// (titles, dialogs, toasts, sounds, web pages, intents) is written to Out, one line each.
	public static class StandIn
	{
		private static readonly object _lock = new object();
		private static TextWriter _out = TextWriter.Synchronized(Console.Out);
		private static string _data_dir;
		private static Queue<Action> _pending = new Queue<Action>();
		private static Stopwatch _uptime = Stopwatch.StartNew();
		private static long _clock_offset;

		// Where Android's output goes (thread-safe).
		public static TextWriter Out
		{
			get { return _out; }
			set { _out = TextWriter.Synchronized(value ?? TextWriter.Null); }
		}

		public static void Print(string line)
		{
			_out.WriteLine(line);
			_out.Flush();
		}

		// The app's data folder (internal files, shared_prefs/). Default: a folder under the temp folder.
		public static string DataDir
		{
			get
			{
				if (_data_dir == null) _data_dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ModernAirPower-data");
				Directory.CreateDirectory(_data_dir);
				return _data_dir;
			}
			set { _data_dir = value; }
		}

		// The app's assembly: Resources/ and Assets/ are read next to it, its Resource class names the ids.
		// Default: the assembly of the first Activity created.
		public static Assembly AppAssembly { get; set; }

		// The UI thread: RunOnUiThread runs at once on it, and queues from any other thread.
		// Default: the thread that created the first Activity.
		public static Thread UiThread { get; set; }

		// Milliseconds of SystemClock.UptimeMillis(): real time since start plus what AdvanceClock added.
		public static long UptimeMillis()
		{
			return _uptime.ElapsedMilliseconds + Interlocked.Read(ref _clock_offset);
		}

		// Moves the clock on by ms without waiting (for synthetic touch times).
		public static void AdvanceClock(long ms)
		{
			Interlocked.Add(ref _clock_offset, ms);
		}

		internal static void PostToUi(Action action)
		{
			lock (_lock)
			{
				_pending.Enqueue(action);
			}
		}

		// Runs, on the calling thread (the UI thread), every queued UI action, in order.
		// Returns the number run.
		public static int RunPending()
		{
			int n = 0;
			while (true)
			{
				Action next;
				lock (_lock)
				{
					if (_pending.Count == 0) return n;
					next = _pending.Dequeue();
				}
				next();
				n++;
			}
		}

		// Drops the queued UI actions (for a fresh session).
		public static void ClearPending()
		{
			lock (_lock) { _pending.Clear(); }
		}

		internal static bool OnUiThread()
		{
			return UiThread == null || UiThread == Thread.CurrentThread;
		}
	}
}
