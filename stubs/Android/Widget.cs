// Stand-in for the Android API (Android.Widget): only the members the project calls.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class LinearLayout : ViewGroup
	{
		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) {}
		}

		public LinearLayout(Context context) : base(context) {}
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) {}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	// Show prints "toast: TEXT".
	public class Toast
	{
		private Context _context;
		private string _text;

		public Toast(Context context) { _context = context; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			Toast t = new Toast(context);
			t._text = text;
			t.Duration = duration;
			return t;
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return MakeText(context, context.GetString(resId), duration);
		}

		public ToastLength Duration { get; set; }
		public GravityFlags Gravity { get; private set; }
		public int XOffset { get; private set; }
		public int YOffset { get; private set; }

		public void SetText(string s) { _text = s; }
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { Gravity = gravity; XOffset = xOffset; YOffset = yOffset; }
		public void Show() { StandIn.Print("toast: " + _text); }
		public void Cancel() {}
	}
}
