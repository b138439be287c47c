/*
 * Declares the callback signatures and enumerations that the map view uses for actions, pickers,
 * segments, highlights, menus, radar arcs and range modes.
 */
using MapModel;

namespace MapView
{
	public delegate void InfoAction();
	public delegate void InfoActionInt(int i);
	public delegate void InfoActionDouble(double x);
	public delegate void InfoActionMenuInt(MenuValue menu, int idx);
	public delegate void Picker();
	/// <summary>
	/// XNoSegment and XNoHigh are -1, so the real members start at 0.
	/// </summary>
	public enum SegmentValue { XNoSegment=-1, XTimeSegment, XTimeAllSegment, XDistSegment, XDistAllSegment, XDateSegment };
	public enum HighlightValue { XNoHigh=-1, XOrgHigh, XBingoHigh, XWinchesterHigh, XOwnerHigh, XPackageHigh };
	public enum MenuValue { XCommandMenu, XFunctionMenu, XStatusMenu, XViewMenu, XDisplayMenu, XSettingsMenu, XHelpMenu };
	public enum RadarArcValue { XRadarArc, XELINTArc, XOTHArc };
	public enum RangeValue { XRangeDistance, XRangeTime };
}
