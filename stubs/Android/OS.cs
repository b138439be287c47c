// Stand-in for the Android API (Android.OS): only the members the project calls.
using System;

namespace Android.OS
{
	public class Bundle
	{
	}

	public static class SystemClock
	{
		// Milliseconds since start; the time base of MotionEvent.EventTime/DownTime.
		public static long UptimeMillis() { return Android.Runtime.StandIn.UptimeMillis(); }
	}
}
