// Stand-in for the Android API (Android.Widget): only the members the project calls.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) {}
		}

		public LinearLayout(Context context) : base(context) {}
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) {}
	}

	public enum ToastLength
	{
		Short = 0,
	}

	// Show prints "toast: TEXT".
	public class Toast
	{
		private string _text;

		private Toast() {}

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			Toast t = new Toast();
			t._text = text;
			return t;
		}

		public void SetText(string s) { _text = s; }
		/// <summary>
		/// Empty here, where Android places the toast by the gravity and offsets.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) {}
		public void Show() { StandIn.Print("toast: " + _text); }
	}
}
