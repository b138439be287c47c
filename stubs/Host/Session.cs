// The host: plays Android's part for the app (starts the launcher activity, lays out and draws the
// screen, turns command lines into touches, menu selections and dialog clicks).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Host
{
	public class Session
	{
		private const int XFrameMs = 33;		// while waiting, invalidated views are drawn at most this often
		private const int XGestureGap = 1000;	// clock advance after each gesture beyond its last event
		private const float XPinchHalf = 100;	// half the distance between the two pinch fingers at the start

		private TextWriter _out;
		private int _width;
		private int _height;
		private Assembly _app;
		private Activity _activity;
		private bool _quit;
		private Bitmap _frame;

		// Sets up the stand-in (output, data folder, app assembly, UI thread = the calling thread).
		// app: the app's assembly (null: the assembly named ModernAirPower).
		public Session(TextWriter output, int width, int height, string dataDir, Assembly app)
		{
			StandIn.Out = output;
			_out = StandIn.Out;	// one synchronized writer for the host's and the timer threads' lines
			_width = width;
			_height = height;
			_app = app ?? Assembly.Load("ModernAirPower");
			if (dataDir != null) StandIn.DataDir = dataDir;
			StandIn.AppAssembly = _app;
			StandIn.UiThread = Thread.CurrentThread;
			StandIn.ClearPending();
		}

		public Activity Activity { get { return _activity; } }
		public bool IsQuit { get { return _quit; } }

		// The class marked [Activity(MainLauncher = true)] in the assembly.
		public static Type FindLauncher(Assembly app)
		{
			foreach (Type t in app.GetTypes())
			{
				ActivityAttribute a = t.GetCustomAttribute<ActivityAttribute>();
				if (a != null && a.MainLauncher && typeof(Activity).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		// Creates the launcher activity, runs OnCreate and OnResume, lays the content view out at the screen size.
		public void Start()
		{
			Type launcher = FindLauncher(_app);
			if (launcher == null) throw new InvalidOperationException("no [Activity(MainLauncher = true)] class in " + _app.GetName().Name);
			_activity = (Activity)Activator.CreateInstance(launcher);
			_activity.PerformCreate(null);
			_activity.PerformResume();
			LayOut();
			StandIn.RunPending();
		}

		private void LayOut()
		{
			View content = _activity.ContentView;
			if (content != null) content.Layout(0, 0, _width, _height);
		}

		// Runs every command line of the reader until quit or the end.
		public void RunAll(TextReader reader)
		{
			string line;
			while (!_quit && (line = reader.ReadLine()) != null)
			{
				Run(line);
			}
		}

		// Runs one command line; returns false after quit. Errors in the command print "host: ...".
		public bool Run(string line)
		{
			if (_quit) return false;
			string[] w = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return true;
			try
			{
				Command(w);
			}
			catch (Exception ex)
			{
				_out.WriteLine("host: exception in '" + line.Trim() + "': " + ex.GetType().Name + ": " + ex.Message);
				Console.Error.WriteLine(ex);
			}
			if (!_quit) StandIn.RunPending();
			_out.Flush();
			return !_quit;
		}

		private void Command(string[] w)
		{
			switch (w[0])
			{
				case "menu":
					if (w.Length == 1) ShowMenu();
					else if (!_activity.PerformOptionsItemSelected(Int(w, 1))) Error("no menu item " + w[1]);
					break;
				case "tap":			Touch(Tap(F(w, 1), F(w, 2))); break;
				case "double":		Touch(Double(F(w, 1), F(w, 2))); break;
				case "long":		Touch(Long(F(w, 1), F(w, 2), w.Length > 4 ? F(w, 3) : F(w, 1), w.Length > 4 ? F(w, 4) : F(w, 2), w.Length > 4, false)); break;
				case "doublelong":	Touch(Long(F(w, 1), F(w, 2), w.Length > 4 ? F(w, 3) : F(w, 1), w.Length > 4 ? F(w, 4) : F(w, 2), w.Length > 4, true)); break;
				case "drag":		Touch(Drag(F(w, 1), F(w, 2), F(w, 3), F(w, 4))); break;
				case "pinch":		Touch(Pinch(F(w, 1), F(w, 2), F(w, 3))); break;
				case "pick":
				{
					Dialog d = _activity.TopDialog;
					if (d == null) Error("no dialog");
					else if (!d.PerformItemClick(Int(w, 1))) Error("no item " + w[1]);
					break;
				}
				case "back":
				{
					Dialog d = _activity.TopDialog;
					if (d == null) Error("no dialog");
					else d.Cancel();
					break;
				}
				case "wait":	Wait(Int(w, 1)); break;
				case "shot":
					if (w.Length < 2) throw new ArgumentException("shot FILE.png");
					Shot(w[1]);
					break;
				case "pause":	_activity.PerformPause(); break;
				case "resume":	_activity.PerformResume(); break;
				case "quit":
					_activity.PerformPause();
					_activity.PerformDestroy();
					_quit = true;
					break;
				default:
					Error("unknown command " + w[0]);
					break;
			}
		}

		private void Error(string text) { _out.WriteLine("host: " + text); }

		private static float F(string[] w, int i)
		{
			if (i >= w.Length) throw new ArgumentException("missing argument " + i + " of " + w[0]);
			return float.Parse(w[i], CultureInfo.InvariantCulture);
		}

		private static int Int(string[] w, int i)
		{
			if (i >= w.Length) throw new ArgumentException("missing argument " + i + " of " + w[0]);
			return int.Parse(w[i], CultureInfo.InvariantCulture);
		}

		// Prints "menu:" and one line "  ID: TITLE" per item of the options menu.
		public void ShowMenu()
		{
			IMenu menu = _activity.PerformOpenOptionsMenu();
			if (menu == null) { Error("no options menu"); return; }
			_out.WriteLine("menu:");
			for (int i = 0; i < menu.Size(); i++)
			{
				IMenuItem item = menu.GetItem(i);
				_out.WriteLine("  " + item.ItemId + ": " + item.Title);
			}
		}

		/////////////////////////////////////////////////////
		// Touches: events with synthetic times.
		/////////////////////////////////////////////////////

		private class Ev
		{
			public long Down;
			public long Time;
			public MotionEventActions Action;
			public float[] Xs;
			public float[] Ys;
		}

		private static Ev E(long down, long time, MotionEventActions action, float x, float y)
		{
			return new Ev { Down = down, Time = time, Action = action, Xs = new float[] { x }, Ys = new float[] { y } };
		}

		private static List<Ev> Tap(float x, float y)
		{
			return new List<Ev> { E(0, 0, MotionEventActions.Down, x, y), E(0, 100, MotionEventActions.Up, x, y) };
		}

		private static List<Ev> Double(float x, float y)
		{
			List<Ev> l = Tap(x, y);
			l.Add(E(200, 200, MotionEventActions.Down, x, y));
			l.Add(E(200, 300, MotionEventActions.Up, x, y));
			return l;
		}

		private static List<Ev> Long(float x, float y, float x2, float y2, bool moves, bool doubled)
		{
			List<Ev> l = doubled ? Tap(x, y) : new List<Ev>();
			long d = doubled ? 200 : 0;	// a double presses again after its first tap, as in Double
			l.Add(E(d, d, MotionEventActions.Down, x, y));
			l.Add(E(d, d + 600, MotionEventActions.Move, x, y));
			if (moves)
			{
				for (int i = 1; i <= 10; i++)
					l.Add(E(d, d + 600 + 50 * i, MotionEventActions.Move, x + (x2 - x) * i / 10, y + (y2 - y) * i / 10));
				l.Add(E(d, d + 1200, MotionEventActions.Up, x2, y2));
			}
			else l.Add(E(d, d + 700, MotionEventActions.Up, x, y));
			return l;
		}

		private static List<Ev> Drag(float x, float y, float x2, float y2)
		{
			List<Ev> l = new List<Ev>();
			l.Add(E(0, 0, MotionEventActions.Down, x, y));
			for (int i = 1; i <= 10; i++)
				l.Add(E(0, 20 * i, MotionEventActions.Move, x + (x2 - x) * i / 10, y + (y2 - y) * i / 10));
			l.Add(E(0, 350, MotionEventActions.Move, x2, y2));
			l.Add(E(0, 400, MotionEventActions.Up, x2, y2));
			return l;
		}

		private static List<Ev> Pinch(float x, float y, float f)
		{
			List<Ev> l = new List<Ev>();
			float h = XPinchHalf;
			l.Add(E(0, 0, MotionEventActions.Down, x - h, y));
			l.Add(new Ev { Down = 0, Time = 10, Action = (MotionEventActions)((1 << 8) | (int)MotionEventActions.PointerDown), Xs = new float[] { x - h, x + h }, Ys = new float[] { y, y } });
			float hf = h;
			for (int i = 1; i <= 10; i++)
			{
				hf = h + (h * f - h) * i / 10;
				l.Add(new Ev { Down = 0, Time = 20 * i, Action = MotionEventActions.Move, Xs = new float[] { x - hf, x + hf }, Ys = new float[] { y, y } });
			}
			l.Add(new Ev { Down = 0, Time = 250, Action = (MotionEventActions)((1 << 8) | (int)MotionEventActions.PointerUp), Xs = new float[] { x - hf, x + hf }, Ys = new float[] { y, y } });
			l.Add(E(0, 260, MotionEventActions.Up, x - hf, y));
			return l;
		}

		// Sends the events to the content view at t0 + their offsets, then moves the clock past the
		// gesture. While a dialog shows, the touch closes it instead (as a touch outside it on Android).
		private void Touch(List<Ev> events)
		{
			Dialog top = _activity.TopDialog;
			if (top != null)
			{
				top.Cancel();
				return;
			}
			View content = _activity.ContentView;
			if (content == null) { Error("no content view"); return; }
			long t0 = SystemClock.UptimeMillis();
			long last = 0;
			foreach (Ev e in events)
			{
				MotionEvent m = MotionEvent.Obtain(t0 + e.Down, t0 + e.Time, e.Action, e.Xs, e.Ys);
				content.DispatchTouchEvent(m);
				last = e.Time;
			}
			StandIn.AdvanceClock(last + XGestureGap);
		}

		/////////////////////////////////////////////////////
		// Time and drawing.
		/////////////////////////////////////////////////////

		// Lets ms milliseconds pass: timers run on their threads, queued UI actions run here, and
		// invalidated views are drawn (off screen) as Android would.
		public void Wait(int ms)
		{
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			long next_frame = 0;
			while (true)
			{
				StandIn.RunPending();
				long now = watch.ElapsedMilliseconds;
				if (now >= ms) break;
				if (now >= next_frame)
				{
					if (AnyInvalidated(_activity.ContentView)) DrawFrame();
					next_frame = watch.ElapsedMilliseconds + XFrameMs;
				}
				Thread.Sleep((int)Math.Max(1, Math.Min(10, ms - watch.ElapsedMilliseconds)));
			}
			StandIn.RunPending();
		}

		private static bool AnyInvalidated(View v)
		{
			if (v == null) return false;
			if (v.IsInvalidated) return true;
			ViewGroup g = v as ViewGroup;
			if (g != null)
				for (int i = 0; i < g.ChildCount; i++)
					if (AnyInvalidated(g.GetChildAt(i))) return true;
			return false;
		}

		private void DrawFrame()
		{
			if (_frame == null) _frame = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb8888);
			Render(_frame);
		}

		private void Render(Bitmap bitmap)
		{
			Canvas canvas = new Canvas(bitmap);
			canvas.DrawColor(Color.Black);	// the window background
			View content = _activity.ContentView;
			if (content != null)
			{
				int saved = canvas.Save();
				canvas.Translate(content.Left, content.Top);
				canvas.ClipRect(0, 0, content.Width, content.Height);
				content.Draw(canvas);
				canvas.RestoreToCount(saved);
			}
		}

		// Draws the screen into a new bitmap.
		public Bitmap Screen()
		{
			Bitmap bitmap = Bitmap.CreateBitmap(_width, _height, Bitmap.Config.Argb8888);
			Render(bitmap);
			return bitmap;
		}

		// Draws the screen into a PNG file.
		public void Shot(string file)
		{
			Bitmap bitmap = Screen();
			using (FileStream s = File.Create(file))
			{
				bitmap.Compress(Bitmap.CompressFormat.Png, 100, s);
			}
		}
	}
}
