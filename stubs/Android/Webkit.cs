// Stand-in for the Android API (Android.Webkit): only the members the project calls.
using System.IO;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Webkit
{
	public class WebView : View
	{
		private const string XAssetPrefix = "file:///android_asset/";

		public WebView(Context context) : base(context) {}

		// Prints "web: URL"; an app asset that does not exist prints "web: URL (not found)".
		public void LoadUrl(string url)
		{
			string note = "";
			if (url.StartsWith(XAssetPrefix))
			{
				try { using (Stream s = Context.Assets.Open(url.Substring(XAssetPrefix.Length))) {} }
				catch (FileNotFoundException) { note = " (not found)"; }
			}
			StandIn.Print("web: " + url + note);
		}
	}
}
