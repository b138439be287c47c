// Stand-in for the Android API (Android.Net): only the members the project calls.
namespace Android.Net
{
	public class Uri
	{
		private string _text;

		private Uri(string text) { _text = text; }

		public static Uri Parse(string uriString) { return new Uri(uriString); }

		public override string ToString() { return _text; }
	}
}
