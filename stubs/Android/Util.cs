// Stand-in for the Android API (Android.Util): only the members the project calls.
namespace Android.Util
{
	public interface IAttributeSet
	{
	}
}
