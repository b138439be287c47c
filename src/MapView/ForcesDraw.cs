/*
 * Draws the scenario's forces on an Android map canvas and keeps the state this overlay needs from
 * one frame to the next. DrawAll paints the layers in a fixed order: links and zones, then bases
 * and sites, clouds, surface units, range and envelope overlays, orders, airborne units, names,
 * shot effects, and last the screen-fixed text and the victory gauge. Scenario queries such as
 * IsFOW, KnownFlight and the Visible* methods decide what may be shown, and phantom objects under
 * fog of war are drawn at their False positions instead. The _iteration counter goes up once per
 * DrawHits call and AddMessage resets it; it times the hit-text flashing and spreads the costly
 * rebuilds of envelopes, jamming wedges and hangar totals over several frames. Startup must run
 * after the scenario's lists are filled, because it sizes the per-site caches from their counts.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using MapModel;

using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Util;

namespace MapView
{
  /// <summary>
  /// Pens and brushes are fields, built once in Initialize and then changed in place while drawing
  /// (stroke widths, font colors), so two drawing calls must not overlap on one instance. The
  /// sprite sheets are static and shared by all instances. The rectangles, the path and the string
  /// builders are scratch objects that are reused and overwritten on every call.
  /// </summary>
  public class ForcesDraw : MapDraw
  {
    /// <summary>
    /// Fixed English fragments that are spliced into hit, crash and cyberattack lines and into the
    /// on-screen limit readouts. Several begin with a space because they are appended straight
    /// after a name.
    /// </summary>
    const string MsgEnemy = "Enemy flight";
    const string MsgCrashed = " CRASHED";
    const string MsgLost = " lost ";
    const string MsgSMSite = "missile site";
    const string MsgRadarSite = "radar site";
    const string MsgCommandNode = "command node";
    const string MsgShot = "shot";
    const string MsgAAASite = "AAA site";
    const string MsgInf = "Inf";
    const string MsgTo = " to ";
    const string MsgCapturedCrew = "Captured Crew";
    const string MsgCrashSite = "Crash Site";
    const string MsgPaused = "Paused";
    const string MsgReal = "Real Time";
    const string MsgTime = "%dX Time";
    const string MsgCyberAttack = " under cyberattack";
    const string MsgMissile = " missile";
    const string MsgMissiles = " missiles";
    const string MsgSatcom = "SATCOM Limitation";
    const string MsgNuclearHold = "Nuclear HOLD";
		const string MsgNuclearRelease = "Nuclear RELEASE";
		const string MsgNuclearTimer = "Nuclear Release Timer";
		const string MsgNight = "NIGHT";

    /// <summary>
    /// Cells in the icons sheet are twice the drawn size. DrawIcon cuts a 64 px cell from _icons
    /// and scales it into a 32 px box centered on the object.
    /// </summary>
    const int XIconSize = 32; // icon size in data
    const int XIconSrc = XIconSize*2; // icon size at 100%
    /// <summary>
    /// Together with _iteration these time the hit text. DrawHits makes it blink until frame 40,
    /// then shows it steadily, and clears it at frame 200 unless AddMessage resets the count first.
    /// </summary>
    const int XMaxHitString = 200; // hit string max seconds before truncate
    const int XFlashHitString = 40; // hit string flash period
    const int XMaxHitList = 80; // hit list max entries before truncate
    const int XNumberPlume = 3; // plume size
    const int XShotSize = 3; // shot marker size
    const int XTrailSize = XShotSize; // trail marker size
    const int XNumArc = 3; // duplicate points in a range arc
    const int XTimeOff = 28; // end of time

    /// <summary>
    /// The cloud sheet is a grid of 2 columns by 5 rows of 174 px tiles. CloudDraw cycles through
    /// the ten tiles in list order and centers each tile on its cloud.
    /// </summary>
    const int XCloudWidth = 174;
    const int XCloudHeight = 174;
    const int XCloudCol = 2;
    const int XCloudRow = 5;

    /// <summary>
    /// Outline sprites are 80 px cells, six to a row in the outlines sheet, and are drawn at 40 px,
    /// half their size.
    /// </summary>
    const int XBitmapSource = 80;
    const int XBitmapTarget = 40;
    /// <summary>
    /// Number of icons per row in the icons sheet. SetIconSource splits an offset into column
    /// offset%24 and row offset/24, so offset 25 is column 1, row 1.
    /// </summary>
    const int XRowSize = 24;
    const int XBaseOffset = 0*XRowSize;

    /// <summary>
    /// Cell offsets into the icons sheet. Offset 0 is the plain air base icon used by DrawBase.
    /// Side-specific icons come in A/B pairs. The smoking, cyber, nuclear, chemical and EM cells
    /// are drawn as overlays on top of a base icon.
    /// </summary>
    const int XTargetOffsetB = 1;
    const int XHardOffsetB = 2;
    const int XAreaOffsetB = 3;
    const int XTargetOffsetA = 4;
    const int XHardOffsetA = 5;
    const int XAreaOffsetA = 6;
    const int XInactiveOffset = 7;
    const int XActiveOffset = 8;
    const int XAutoOffset = 9;
    const int XSSMOffset = 10;
    const int XRadarOffset = 11;
    const int XAAAOffset = 12;
    const int XCommandOffset = 13;
    const int XChaffOffset = 14;
    const int XCarrierOffset = 15;
    const int XShipAutoOffset = 16;
    const int XFightingOffset = 17;
    const int XCrewOffsetA = 18;
    const int XCrewOffsetB = 19;
    const int XCyberDisOffset = 20;
    const int XShipInactiveOffset = 21;
    const int XShipSSMOffset = 22;
    const int XShipActiveOffset = 23;
    const int XNuclearOffset = 24;
    const int XSmokingOffset = 25;
    const int XSubInactiveOffset = 26;
    const int XSubActiveOffset = 27;
    const int XSubAutoOffset = 28;
    const int XSubSSMOffset = 29;
    const int XEMDamageOffset = 30;
    const int XMobInactiveOffset = 31;
    const int XMobActiveOffset = 32;
    const int XMobAutoOffset = 33;
    const int XMobSSMOffset = 34;
    const int XEMPulseOffset = 35;
    const int XPlumeOffset = 36; // plums until 38
    const int XMobCommandOffset = 39;
    const int XMobRadarOffset = 40;
    const int XChemicalOffset = 41;
    const int XCyberSpoOffset = 42;
    const int XCyberRecOffset = 43;
    const int XCyberDefOffset = 44;
    const int XCyberPrbOffset = 45;
    const int XCyberBlkOffset = 46;
    const int XWMDOffset = 47;
    // maximum offset set to number of columns times number of rows

    const int XWMDRadius = XIconSize/2; // radius of the WMD disc under a unit or site
    const int cyPlaneWide = XIconSize; // width of a drawn unit symbol, inside the 18 px highlight ring
    const int XHalfIcon = XIconSize/2; // half an icon: mission square, status line step, double tap reach
    const int XDeltaName = 2; // text shadow offset

    const int Perpendicular = 90; // degrees
    const int Supplementary = 180;
    const int FullTurn = 360; // a full turn

    // brush index of _plane_brush; the first two are side A and side B
    enum PlaneIndex { XSideAPlane, XSideBPlane, XTargetPlane, XHighlightPlane, XKnownPlane };

    /// <summary>
    /// One slot per RadarArcValue used as an index (plain radar, ELINT, over-the-horizon), in both
    /// _radar_arcs and _radar_pen.
    /// </summary>
    public const int XNumRadarArc = 3;

    Scenario _scenario;
    /// <summary>
    /// The selected unit; methods copy it to a local before use. Null means nothing is selected.
    /// Then DrawRange draws nothing, DoTarget is false, StealthRange returns ranges unchanged and
    /// DrawAll stops moving Hot.
    /// </summary>
    Counter _sel_counter;
    Paint _white_pen;
    Paint _range_pen;
    Paint _weapon_pen;
    Paint _min_weapon_pen;
    Paint _ground_pen;
    Paint _black_pen;
    Paint _aaa_pen;
    Paint _air_radar_pen;
    Paint _generic_pen;
    Paint _conceal_pen;
    Paint _order_pen;
    Paint _thin_order_pen;
    Paint _highlight_pen;
    Paint _target_pen;
    Paint _horizon_pen;
    Paint _visibility_pen;
    Paint _cyber_pen;
    Paint _laser_pen;
    Paint _emp_pen;
    Paint _irst_pen;
    Paint _asw_pen;
    Paint _elint_pen;
    Paint _jamming_pen;
    Paint _black_brush;
    Paint _red_brush;
    Paint _white_brush;
    Paint _wmd_brush;
    Paint _hit_font;
    Paint _name_font;
    Paint _cloud_paint;
    Paint _time_font;

    /// <summary>
    /// With InScaled false, BitmapFactory decodes each resource at its own pixel size and does no
    /// density scaling, so the fixed cell sizes above match the sheets on every screen.
    /// </summary>
    BitmapFactory.Options _options = new BitmapFactory.Options() { InScaled = false };
    /// <summary>
    /// Index of the next cloud tile. DrawClouds resets it to 0 on each pass, so a given cloud keeps
    /// the same tile as long as the cloud list keeps its order.
    /// </summary>
    int _cloud_idx;
    /// <summary>
    /// Frame counter. DrawHits increments it and AddMessage sets it to 0. The flash timing, the
    /// victory point refresh and the round-robin rebuilds all take modulo values of it.
    /// </summary>
    int _iteration;
    /// <summary>
    /// Layer switches exposed through the Is* properties. Each one gates a group of overlays in
    /// DrawAll. Radar, range, track, weapon, envelopes, zone and generic start on; commands, status
    /// and missions start off.
    /// </summary>
    bool _is_radar;
    bool _is_range;
    bool _is_track;
    bool _is_weapon;
    bool _is_envelopes;
    bool _is_zone;
    bool _is_generic;
    bool _is_commands;
    bool _is_status;
    bool _is_missions;
		
    /// <summary>
    /// Indexed by (int)MissionValue in DrawMission through the matching _mission_pen. The nine
    /// colors must stay in step with the nine pens made in Initialize.
    /// </summary>
    static Color[] XMissionColor = new Color[] { 
      Color.Rgb( 0, 64, 255 ), // blue
      Color.Rgb( 255, 255, 0 ), // yellow
      Color.Rgb( 255, 0, 255 ), // magenta
      Color.Rgb( 0, 255, 0 ), // green
      Color.Rgb( 255, 0, 0 ), // red
      Color.Rgb( 0, 0, 0 ), // black
      Color.Rgb( 128, 64, 0 ), // brown
      Color.Rgb( 0, 255, 255 ), // cyan
      Color.Rgb( 255, 255, 255 ) }; // white

    /// <summary>
    /// Sized to the enums that index them: nine mission colors, five PlaneIndex brushes, three
    /// radar arc kinds, two sides and three link types.
    /// </summary>
    Paint[] _mission_pen = new Paint[9];
    Paint[] _plane_brush = new Paint[5];
    Paint[] _radar_pen = new Paint[3];
    Paint[] _zone_brush = new Paint[2];
    Paint[] _zone_pen = new Paint[2];
    Paint[] _spray_brush = new Paint[2];
    Paint[] _null_brush = new Paint[2];
    Paint[] _link_pen = new Paint[3];

    /// <summary>
    /// Decoded on the first Initialize and shared by every ForcesDraw. Later instances see non-null
    /// values and skip the decode.
    /// </summary>
    static Bitmap[] _clouds = null;
    static Bitmap[] _victory = null;
    static Bitmap[] _flag = null;
    static Bitmap _icons = null;
    static Bitmap _targets = null;
    static Bitmap _outlines = null;
       
    /// <summary>
    /// Scratch rectangles, reused on every call to avoid allocating. A caller sets _icon_dest once
    /// per object, and it stays in place across all the DrawIcon overlays stacked on that object.
    /// </summary>
    Rect _outline_src = new Rect();
    Rect _rect_src = new Rect();
    Rect _icon_src = new Rect();
    RectF _outline_dest = new RectF();
    RectF _rect_dest = new RectF();
    RectF _icon_dest = new RectF();
    /// <summary>
    /// _hits holds the newline-separated hit text shown by DrawHits. _hit_message is
    /// SetCrashedHits' build buffer. _builder is one scratch buffer shared by the name, status,
    /// limit, outline and cyber formatting, so none of those may run while another is building.
    /// </summary>
    StringBuilder _hits = new StringBuilder(1024);
    StringBuilder _hit_message = new StringBuilder(1024);
    StringBuilder _builder = new StringBuilder();
    /// <summary>
    /// Trail dots with burn-out times. MakeTrail appends them and DrawTrails removes the expired
    /// ones.
    /// </summary>
    LinkedList<MTrail> _trails = new LinkedList<MTrail>();
    /// <summary>
    /// Short-lived shooter-to-target lines, at most one per shooter. DrawLasers counts each one
    /// down.
    /// </summary>
    LinkedList<LaserLine> _lasers = new LinkedList<LaserLine>();
    Android.Graphics.Path _polygon = new Android.Graphics.Path();
    /// <summary>
    /// Cached envelope arcs kept between rebuilds. _sm_arcs[side, 1] holds SAM arcs and [side, 0]
    /// the other SM arcs. _aaa_arcs is per side and _radar_arcs per side and arc kind. _circles is
    /// the scratch input used to rebuild them.
    /// </summary>
    List<Ark>[,] _sm_arcs = new List<Ark>[2,2];
    List<Ark>[] _aaa_arcs = new List<Ark>[2];
    List<Ark>[,] _radar_arcs = new List<Ark>[2,XNumRadarArc];
    List<Circle> _circles = new List<Circle>();

    /// <summary>
    /// Runs from both constructors. It builds every pen, brush and font, sets the default layer
    /// switches, loads the shared bitmaps if this is the first instance, and allocates the envelope
    /// arc lists that Startup later clears.
    /// </summary>
    void Initialize( Context context, Scenario scenario )
    {
      _scenario = scenario;
      _highlight = HighlightValue.XNoHigh;

      // Most pens are fixed here. _weapon_pen and _min_weapon_pen get new stroke widths while
      // drawing, and _name_font, _time_font and _hit_font get new colors or sizes.
      _white_pen = new Paint();
      _white_pen.Color = Color.White;
      _white_pen.StrokeWidth = 2;
      _white_pen.SetStyle( Paint.Style.Stroke );

      _order_pen = new Paint();
      _order_pen.Color = Color.White;
      _order_pen.StrokeWidth = 2;
      _order_pen.SetStyle( Paint.Style.Stroke );

      _thin_order_pen = new Paint();
      _thin_order_pen.Color = Color.White;
      _thin_order_pen.StrokeWidth = 1;
      _thin_order_pen.SetStyle( Paint.Style.Stroke );

      _range_pen = new Paint();
      _range_pen.Color = Color.Black;
      _range_pen.StrokeWidth = 2;
      _range_pen.SetStyle( Paint.Style.Stroke );

      _air_radar_pen = new Paint();
      _air_radar_pen.Color = Color.Rgb( 235, 235, 0 );
      _air_radar_pen.StrokeWidth = 1;
      _air_radar_pen.SetStyle( Paint.Style.Stroke );

      _weapon_pen = new Paint();
      _weapon_pen.Color = Color.Rgb( 235, 0, 0 );
      _weapon_pen.StrokeWidth = 1;
      _weapon_pen.SetStyle( Paint.Style.Stroke );

      _min_weapon_pen = new Paint();
      _min_weapon_pen.Color = Color.Rgb( 128, 0, 0 );
      _min_weapon_pen.StrokeWidth = 1;
      _min_weapon_pen.SetStyle( Paint.Style.Stroke );

      _ground_pen = new Paint();
      _ground_pen.Color = Color.Rgb( 0, 128, 0 );
      _ground_pen.StrokeWidth = 2;
      _ground_pen.SetStyle( Paint.Style.Stroke );

      _aaa_pen = new Paint();
      _aaa_pen.Color = Color.Rgb( 64, 64, 64 );
      _aaa_pen.StrokeWidth = 1;
      _aaa_pen.SetStyle( Paint.Style.Stroke );

      // The radar pens are indexed by RadarArcValue, so DrawRadarEnvelopes and DrawRadarSiteRange
      // can pick the color straight from the arc kind.
      _radar_pen[(int)RadarArcValue.XRadarArc] = new Paint();
      _radar_pen[(int)RadarArcValue.XRadarArc].Color = Color.Rgb( 235, 235, 0 );
      _radar_pen[(int)RadarArcValue.XRadarArc].StrokeWidth = 2;
      _radar_pen[(int)RadarArcValue.XRadarArc].SetStyle( Paint.Style.Stroke );

      _radar_pen[(int)RadarArcValue.XELINTArc] = new Paint();
      _radar_pen[(int)RadarArcValue.XELINTArc].Color = Color.Rgb( 0, 255, 255 );
      _radar_pen[(int)RadarArcValue.XELINTArc].StrokeWidth = 2;
      _radar_pen[(int)RadarArcValue.XELINTArc].SetStyle( Paint.Style.Stroke );

      _radar_pen[(int)RadarArcValue.XOTHArc] = new Paint();
      _radar_pen[(int)RadarArcValue.XOTHArc].Color = Color.Rgb( 192, 192, 0 );
      _radar_pen[(int)RadarArcValue.XOTHArc].StrokeWidth = 2;
      _radar_pen[(int)RadarArcValue.XOTHArc].SetStyle( Paint.Style.Stroke );

      _generic_pen = new Paint();
      _generic_pen.Color = Color.Rgb( 160, 160, 160 );
      _generic_pen.StrokeWidth = 2;
      _generic_pen.SetStyle( Paint.Style.Stroke );

      _conceal_pen = new Paint();
      _conceal_pen.Color = Color.Rgb( 0, 235, 0 );
      _conceal_pen.StrokeWidth = 1;
      _conceal_pen.SetStyle( Paint.Style.Stroke );

      _highlight_pen = new Paint();
      _highlight_pen.Color = Color.Rgb( 0, 192, 0 );
      _highlight_pen.StrokeWidth = 2;
      _highlight_pen.SetStyle( Paint.Style.Stroke );

      _target_pen = new Paint();
      _target_pen.Color = Color.Rgb( 235, 235, 0 );
      _target_pen.StrokeWidth = 2;
      _target_pen.SetStyle( Paint.Style.Stroke );

      // Nine pens, one per entry of XMissionColor, all 2 px outlines.
      for( int i = 0; i < 9; ++i )
      {
        _mission_pen[i] = new Paint();
        _mission_pen[i].Color = XMissionColor[i];
        _mission_pen[i].StrokeWidth = 2;
        _mission_pen[i].SetStyle( Paint.Style.Stroke );
      }
            
      _horizon_pen = new Paint();
      _horizon_pen.Color = Color.Rgb( 153, 92, 54  );
      _horizon_pen.StrokeWidth = 1;
      _horizon_pen.SetStyle( Paint.Style.Stroke );

      _visibility_pen = new Paint();
      _visibility_pen.Color = Color.Rgb( 0, 0, 255 );
      _visibility_pen.StrokeWidth = 1;
      _visibility_pen.SetStyle( Paint.Style.Stroke );

      _cyber_pen = new Paint();
      _cyber_pen.Color = Color.Rgb( 255, 128, 0 );
      _cyber_pen.StrokeWidth = 1;
      _cyber_pen.SetStyle( Paint.Style.Stroke );

      _laser_pen = new Paint();
      _laser_pen.Color = Color.Rgb( 235, 0, 0 );
      _laser_pen.StrokeWidth = 2;

      // Indexed by (int)LinkTypeValue in DrawLink: a 1 px black line, and 2 px yellow and red
      // lines.
      _link_pen[0] = new Paint();
      _link_pen[0].SetStyle( Paint.Style.Stroke );
      _link_pen[0].Color = Color.Rgb( 0, 0, 0 );
      _link_pen[0].StrokeWidth = 1;
      _link_pen[1] = new Paint();
      _link_pen[1].SetStyle( Paint.Style.Stroke );
      _link_pen[1].Color = Color.Rgb( 235, 235, 0 );
      _link_pen[1].StrokeWidth = 2;
      _link_pen[2] = new Paint();
      _link_pen[2].SetStyle( Paint.Style.Stroke );
      _link_pen[2].Color = Color.Rgb( 235, 0, 0 );
      _link_pen[2].StrokeWidth = 2;

      _emp_pen = new Paint();
      _emp_pen.Color = Color.Rgb( 0, 255, 0 );
      _emp_pen.StrokeWidth = 2;

      _black_brush = new Paint();
      _black_brush.Color = Color.Rgb( 0, 0, 0 );
      _black_brush.SetStyle( Android.Graphics.Paint.Style.FillAndStroke );

      _red_brush = new Paint();
      _red_brush.Color = Color.Rgb( 255, 0, 0 );
      _red_brush.SetStyle( Android.Graphics.Paint.Style.FillAndStroke );

      _white_brush = new Paint();
      _white_brush.Color = Color.Rgb( 255, 255, 255 );
      _white_brush.SetStyle( Android.Graphics.Paint.Style.FillAndStroke );

      // Zone fills use alpha 128, so the map shows through at about half strength. The outline is
      // drawn afterwards with _zone_pen.
      _zone_brush[(int)SideValue.XSideA] = new Paint();
      _zone_brush[(int)SideValue.XSideA].Color = Color.Argb( 128, 96, 96, 96 );
      _zone_brush[(int)SideValue.XSideA].SetStyle( Paint.Style.Fill );

      _zone_brush[(int)SideValue.XSideB] = new Paint();
      _zone_brush[(int)SideValue.XSideB].Color = Color.Argb( 128, 128, 128, 128 );
      _zone_brush[(int)SideValue.XSideB].SetStyle( Paint.Style.Fill );

      _zone_pen[(int)SideValue.XSideA] = new Paint();
      _zone_pen[(int)SideValue.XSideA].Color = Color.Rgb( 0, 0, 255 );
      _zone_pen[(int)SideValue.XSideA].StrokeWidth = 2;
      _zone_pen[(int)SideValue.XSideA].SetStyle( Paint.Style.Stroke );

      _zone_pen[(int)SideValue.XSideB] = new Paint();
      _zone_pen[(int)SideValue.XSideB].Color = Color.Rgb( 235, 0, 0 );
      _zone_pen[(int)SideValue.XSideB].StrokeWidth = 1;
      _zone_pen[(int)SideValue.XSideB].SetStyle( Paint.Style.Stroke );

      _irst_pen = new Paint();
      _irst_pen.Color = Color.Rgb( 128, 0, 128 ); // purple
      _irst_pen.StrokeWidth = 1;
      _irst_pen.SetStyle( Paint.Style.Stroke );

      _asw_pen = new Paint();
      _asw_pen.Color = Color.Rgb( 0, 128, 0 );
      _asw_pen.StrokeWidth = 1;
      _asw_pen.SetStyle( Paint.Style.Stroke );

      _elint_pen = new Paint();
      _elint_pen.Color = Color.Rgb( 0, 255, 255 ); // cyan
      _elint_pen.StrokeWidth = 2;
      _elint_pen.SetStyle( Paint.Style.Stroke );

      _jamming_pen = new Paint();
      _jamming_pen.Color = Color.Rgb( 128, 0, 128 ); // purple
      _jamming_pen.StrokeWidth = 2;
      _jamming_pen.SetStyle( Paint.Style.Stroke );

      // Spray zone fills are lighter still, at alpha 64.
      _spray_brush[(int)SideValue.XSideA] = new Paint();
      _spray_brush[(int)SideValue.XSideA].Color = Color.Argb( 64, 0, 255, 0 );
      _spray_brush[(int)SideValue.XSideA].SetStyle( Paint.Style.Fill );

      _spray_brush[(int)SideValue.XSideB] = new Paint();
      _spray_brush[(int)SideValue.XSideB].Color = Color.Argb( 64, 235, 0, 0 );
      _spray_brush[(int)SideValue.XSideB].SetStyle( Paint.Style.Fill );

      // Despite the name these have Stroke style, so ISR and human zones painted with them get an
      // outline and no fill.
      _null_brush[(int)SideValue.XSideA] = new Paint();
      _null_brush[(int)SideValue.XSideA].Color = Color.Rgb( 0, 255, 0 );
      _null_brush[(int)SideValue.XSideA].SetStyle( Paint.Style.Stroke );

      _null_brush[(int)SideValue.XSideB] = new Paint();
      _null_brush[(int)SideValue.XSideB].Color = Color.Rgb( 235, 0, 0 );
      _null_brush[(int)SideValue.XSideB].SetStyle( Paint.Style.Stroke );

      // DrawHits overwrites this TextSize on every visible pass to fit the screen width. The 28
      // here applies only until then.
      _hit_font = new Paint();
      _hit_font.Color = Color.Rgb( 255, 100, 0 );
      _hit_font.TextSize = 28;
      _hit_font.TextAlign = Paint.Align.Left;

      _name_font = new Paint();
      _name_font.Color = Color.Rgb( 255, 255, 255 );
      _name_font.TextSize = 12;
      _name_font.TextAlign = Paint.Align.Center;

      _time_font = new Paint();
      _time_font.TextSize = 28;

      _cloud_paint = new Paint();
      _cloud_paint.Alpha = 128;

      _wmd_brush = new Paint();
      _wmd_brush.Color = Color.Rgb( 235, 0, 0 );
      _wmd_brush.SetStyle( Android.Graphics.Paint.Style.FillAndStroke );

      // The order must match PlaneIndex: side A blue, side B red, then target yellow, highlight
      // green and known grey.
      _plane_brush[(int)PlaneIndex.XSideAPlane] = new Paint();
      _plane_brush[(int)PlaneIndex.XSideAPlane].Color = Color.Rgb( 0, 0, 255 ); // blue
      _plane_brush[(int)PlaneIndex.XSideAPlane].SetStyle( Paint.Style.Fill );

      _plane_brush[(int)PlaneIndex.XSideBPlane] = new Paint();
      _plane_brush[(int)PlaneIndex.XSideBPlane].Color = Color.Rgb( 255, 0, 0 ); //red
      _plane_brush[(int)PlaneIndex.XSideBPlane].SetStyle( Paint.Style.Fill );

      _plane_brush[(int)PlaneIndex.XTargetPlane] = new Paint();
      _plane_brush[(int)PlaneIndex.XTargetPlane].Color = Color.Rgb( 255, 255, 0 );
      _plane_brush[(int)PlaneIndex.XTargetPlane].SetStyle( Paint.Style.Fill );

      _plane_brush[(int)PlaneIndex.XHighlightPlane] = new Paint();
      _plane_brush[(int)PlaneIndex.XHighlightPlane].Color = Color.Rgb( 0, 192, 0 );
      _plane_brush[(int)PlaneIndex.XHighlightPlane].SetStyle( Paint.Style.Fill );

      _plane_brush[(int)PlaneIndex.XKnownPlane] = new Paint();
      _plane_brush[(int)PlaneIndex.XKnownPlane].Color = Color.Rgb( 192, 192, 192 );
      _plane_brush[(int)PlaneIndex.XKnownPlane].SetStyle( Paint.Style.Fill );

      _black_pen = new Paint();
      _black_pen.Color = Color.Black;
      _black_pen.StrokeWidth = 1f; // const
      _black_pen.SetStyle( Paint.Style.Stroke );

      // Default layers: radar, range, track, weapon, envelopes, zones and generic orders on;
      // commands, status and missions off.
      _is_radar = _is_range = _is_track = _is_weapon = _is_envelopes = _is_zone = _is_generic = true;
      _is_commands = _is_status = _is_missions = false;
      _iteration = 0;

      if( _clouds == null )
      { // look up bitmaps only once for all maps

        _clouds = new Bitmap[2];
        _clouds[0] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.cloud_a, _options );
        _clouds[1] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.cloud_b, _options );
      }

      // Victory bitmaps: index 0 is the gauge frame, 1 the side A fill and 2 the side B fill.
      // DrawVictory indexes the flags by (int)SideValue.
      if( _victory == null )
      {
        _victory = new Bitmap[3];
        _victory[0] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.victory_frame, _options );
        _victory[1] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.victory_a, _options );
        _victory[2] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.victory_b, _options );
      }

      if( _flag == null )
      {
        _flag = new Bitmap[2];
        _flag[0] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.blue_flag, _options );
        _flag[1] = BitmapFactory.DecodeResource( Resources, Resource.Drawable.red_flag, _options );
      }

      if( _icons == null )
      {
        _icons = BitmapFactory.DecodeResource( Resources, Resource.Drawable.icons, _options );
      }

      if( _targets == null )
      {
        _targets = BitmapFactory.DecodeResource( Resources, Resource.Drawable.targets, _options );
      }

      if( _outlines == null )
      {
        _outlines = BitmapFactory.DecodeResource( Resources, Resource.Drawable.outlines, _options );
      }

      // The envelope caches are allocated here once. Startup clears them, and the envelope draws
      // rebuild a list whenever it is empty.
      _sm_arcs[(int)SideValue.XSideA, 0] = new List<Ark>();
      _sm_arcs[(int)SideValue.XSideA, 1] = new List<Ark>();
      _sm_arcs[(int)SideValue.XSideB, 0] = new List<Ark>();
      _sm_arcs[(int)SideValue.XSideB, 1] = new List<Ark>();
        
      _aaa_arcs[(int)SideValue.XSideA] = new List<Ark>();
      _aaa_arcs[(int)SideValue.XSideB] = new List<Ark>();

      for( int i = 0; i < XNumRadarArc; ++i )
      {
        _radar_arcs[(int)SideValue.XSideA, i] = new List<Ark>();
        _radar_arcs[(int)SideValue.XSideB, i] = new List<Ark>();
      }
    }

    /// <summary>
    /// Jamming wedges per site, parallel by position to SMSites and RadarSites. MakePie refills one
    /// site's list each frame and DrawJammingRange paints from these lists.
    /// </summary>
    List<JPie>[] _sm_pie;
    List<JPie>[] _radar_pie;

    /// <summary>
    /// Sizes the pie arrays from the current site counts. It must run again whenever those lists
    /// change, or the indexes used in MakeSMPie and DrawJammingSMSites will not line up.
    /// </summary>
    void ResetPie()
    {
      int size = _scenario.SMSites.Count;

      _sm_pie = new List<JPie>[size];
      for( int i = 0; i < size; ++i )
      {
        _sm_pie[i] = new List<JPie>();
      }

      size = _scenario.RadarSites.Count;

      _radar_pie = new List<JPie>[size];
      for( int i = 0; i < size; ++i )
      {
        _radar_pie[i] = new List<JPie>();
      }
    }

    /// <summary>
    /// One pass for either surface or airborne units, chosen by is_surface. Units whose flight is
    /// known get their outline sprite. Units that are only visible get the plain symbol from
    /// DrawCounter. A phantom of a fog-of-war side is drawn at every position in its False list.
    /// </summary>
    void DrawOutlines( Canvas canvas, bool is_surface )
    {
      foreach( Counter counter in _scenario.Counters )
      {
        SideValue side = counter.Unit.Side;
        if( counter.HasFlag( Counter.XOffMap ) ) continue;
        if( Counter.IsSurface( counter ) != is_surface ) continue;

        if( _scenario.KnownFlight( counter ) )
        {
          if( counter.HasXFlagTS( Counter.XXPhantom ) && _scenario.IsFOW( side ) )
          {
            DrawOutline( canvas, counter, counter.False );
          }
          else
          {
            DrawOutline( canvas, counter, counter.Coor );
          }
        }
        else if( _scenario.VisibleFlight( counter ) )
        {
          if( counter.HasXFlagTS( Counter.XXPhantom ) && _scenario.IsFOW( side ) )
          {
            DrawCounter( canvas, counter, counter.False );
          }
          else
          {
            DrawCounter( canvas, counter, counter.Coor );
          }
        }
      }
    }

    /// <summary>
    /// The list overloads here and below draw one symbol per coordinate. Any exception thrown
    /// during the loop is swallowed, so one bad entry ends that object's drawing for this frame
    /// without stopping the frame.
    /// </summary>
    void DrawOutline( Canvas canvas, Counter counter, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawOutline( canvas, counter, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Draws a red WMD disc first if the unit carries one, then the outline sprite rotated to the
    /// unit's facing. Plane.Outline comes from SetOutlines; -1 means no sprite was found, and only
    /// the disc is drawn.
    /// </summary>
    void DrawOutline( Canvas canvas, Counter counter, Coordinate coor )
    {
      Aircraft plane = counter.Unit.Base;
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );

      if( Counter.HasWMD( counter ) )
      {
        canvas.DrawCircle( xcoor, ycoor, XWMDRadius, _wmd_brush );
      }

      int outline = (int)plane.Outline;

      if( outline == -1 )
      {
        return;
      }

      // Example: outline 13 is column 1, row 2, so the source cell is (80,160)-(160,240). It is
      // drawn into a 40 px square centered on the unit.
      int col = (outline%6); // 6 columns per row
      int row = (outline/6);

      int x_outline = col*XBitmapSource;
      int y_outline = row*XBitmapSource;

      _outline_src.Set( x_outline, y_outline, x_outline + XBitmapSource, y_outline + XBitmapSource );

      int diff = XBitmapTarget/2;
      _outline_dest.Set( xcoor - diff, ycoor - diff, xcoor + diff, ycoor + diff );

      // The canvas is rotated about the unit's center, the sprite is drawn, and the rotation is
      // undone right away, so later drawing is not turned.
      float angle = (float)counter.Facing;

      canvas.Rotate( angle, xcoor, ycoor );
      canvas.DrawBitmap( _outlines, _outline_src, _outline_dest, null );
      canvas.Rotate( -angle, xcoor, ycoor );
    }

    void DrawCounter( Canvas canvas, Counter counter, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawCounter( canvas, counter, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Picks a brush, then a shape. Side A uses brush 0 and side B brush 1. Grey marks a unit whose
    /// own side can see it is out of communications, or a cyber-disrupted unit with C3 failure
    /// while the other side is not under fog of war. A highlight overrides grey, and a fire-target
    /// marking overrides it when there is no highlight.
    /// </summary>
    void DrawCounter( Canvas canvas, Counter counter, Coordinate coor )
    {
      SideValue side = counter.Unit.Side;
      SideValue other = Misc.OtherSide( side );
      int index = 0;

      if( side == SideValue.XSideB )
      {
        index = 1;
      }

      if( counter.HasXFlag( Counter.XXOutOfCom ) && !_scenario.IsFOW( side )
        || counter.HasFlagTS( Counter.XIsCYDIS2 ) && counter.HasXFlag( Counter.XXC3Failure ) && !_scenario.IsFOW( other ) )
      {
        index = (int)PlaneIndex.XKnownPlane;
      }

      if( DoHighlight( counter ) )
      {
        index = (int)PlaneIndex.XHighlightPlane;
      }
      else if( DoTarget( counter ) )
      {
        index = (int)PlaneIndex.XTargetPlane;
      }

      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      double direction = counter.Facing;

      // Submarine, ship and land each have their own polygon. Anything else is drawn as the
      // aircraft triangle.
      if( Counter.IsSubmarine( counter ) )
      {
        DrawSubmarine( canvas, direction, xcoor, ycoor, _plane_brush[index] );
      }
      else if( Counter.IsShip( counter ) )
      {
        DrawShip( canvas, direction, xcoor, ycoor, _plane_brush[index] );
      }
      else if( Counter.IsLand( counter ) )
      {
        DrawLand( canvas, direction, xcoor, ycoor, _plane_brush[index] );
      }
      else
      {
        DrawAircraft( canvas, direction, xcoor, ycoor, _plane_brush[index] );
      }
    }

    /// <summary>
    /// All the shapes use canvas angles of facing minus 90 degrees in radians. With screen y
    /// pointing down, facing 0 gives (0,-1), so the nose points up the screen. The sub is a pointed
    /// hull, 16 px to the nose with a tail point 12 px behind the center, filled with the side
    /// brush and outlined in black.
    /// </summary>
    void DrawSubmarine( Canvas canvas, double direction, float xcoor, float ycoor, Paint brush )
    {
      float diff = cyPlaneWide/2; //half the width of a plane

      _polygon.Reset();

      double angle = Math.PI*(direction - 90)/180;
      float x_nose = (float)( xcoor + diff*Math.Cos( angle ) );
      float y_nose = (float)( ycoor + diff*Math.Sin( angle ) );

      _polygon.MoveTo( x_nose, y_nose );

      angle = (float)( Math.PI*( direction - 225 )/180 );
      double x = x_nose + diff/2*Math.Cos( angle );
      double y = y_nose + diff/2*Math.Sin( angle );
      _polygon.LineTo( (float)x, (float)y );

      x = xcoor + diff/2*Math.Cos( angle );
      y = ycoor + diff/2*Math.Sin( angle );
      _polygon.LineTo( (float)x, (float)y );

      //start torpedo tail
      angle = Math.PI*( direction + 90 )/180;
      x = xcoor + 3.0f/4*diff*Math.Cos( angle );
      y = ycoor + 3.0f/4*diff*Math.Sin( angle );
      _polygon.LineTo( (float)x, (float)y );

      angle = Math.PI*( direction + 45 )/180;
      x = xcoor + diff/2*Math.Cos( angle );
      y = ycoor + diff/2*Math.Sin( angle );
      _polygon.LineTo( (float)x, (float)y );

      x = ( x_nose + diff/2*Math.Cos( angle ) );
      y = ( y_nose + diff/2*Math.Sin( angle ) );
      _polygon.LineTo( (float)x, (float)y );

      _polygon.Close();

      //draw sub
      canvas.DrawPath( _polygon, brush );
      canvas.DrawPath( _polygon, _black_pen );
    }

    /// <summary>
    /// Same nose direction as the sub. Two points 8 px back from the bow and two 8 px from the
    /// center, at facing-225 and facing+45, give a five-sided hull with a pointed bow and no tail.
    /// </summary>
    void DrawShip( Canvas canvas, double direction, float xcoor, float ycoor, Paint brush )
    {
      double diff = cyPlaneWide/2; //half the width of a plane

      _polygon.Reset();

      double angle = Math.PI*( direction - 90 )/180;
      float x_bow = (float)( xcoor + diff*Math.Cos( angle ) );
      float y_bow = (float)( ycoor + diff*Math.Sin( angle ) );

      _polygon.MoveTo( x_bow, y_bow );

      angle = Math.PI*( direction - 225 )/180;
      float x = (float)( x_bow + diff/2*Math.Cos( angle ) );
      float y = (float)( y_bow + diff/2*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      //start corners
      x = (float)( xcoor + diff/2*Math.Cos( angle ) );
      y = (float)( ycoor + diff/2*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      angle = Math.PI*( direction + 45 )/180;
      x = (float)( xcoor + diff/2*Math.Cos( angle ) );
      y = (float)( ycoor + diff/2*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      x = (float)( x_bow + diff/2*Math.Cos( angle ) );
      y = (float)( y_bow + diff/2*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      _polygon.Close();

      //draw ship
      canvas.DrawPath( _polygon, brush );
      canvas.DrawPath( _polygon, _black_pen );
    }

    /// <summary>
    /// Ignores direction and draws an axis-aligned square with corners 16 px from the center at 45
    /// degrees. Each side is about 22.6 px (2*16*cos 45°).
    /// </summary>
    void DrawLand( Canvas canvas, double direction, float xcoor, float ycoor, Paint brush )
    {
      double diff = cyPlaneWide/2; //half the width of a plane
      double angle = Math.PI/4;

      _polygon.Reset();

      float x = (float)( xcoor + diff*Math.Cos( angle ) );
      float y = (float)( ycoor + diff*Math.Sin( angle ) );

      _polygon.MoveTo( x, y );

      x = (float)( xcoor + diff*Math.Cos( angle ) );
      y = (float)( ycoor - diff*Math.Sin( angle ) );

      _polygon.LineTo( x, y );

      x = (float)( xcoor - diff*Math.Cos( angle ) );
      y = (float)( ycoor - diff*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      x = (float)( xcoor - diff*Math.Cos( angle ) );
      y = (float)( ycoor + diff*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      _polygon.Close();

      canvas.DrawPath( _polygon, brush );
      canvas.DrawPath( _polygon, _black_pen );
    }

    /// <summary>
    /// A triangle: the nose is 16 px ahead, and two rear corners are 12 px (0.75*16) from the
    /// center, 135 degrees either side of the nose. With facing 0 the corners fall down-left and
    /// down-right.
    /// </summary>
    void DrawAircraft( Canvas canvas, double direction, float xcoor, float ycoor, Paint brush )
    {
      float diff = cyPlaneWide/2; //half the width of a plane

      _polygon.Reset();

      double angle = Math.PI*( direction - 90 )/180;
      float x = (float)( xcoor + diff*Math.Cos( angle ) );
      float y = (float)( ycoor + diff*Math.Sin( angle ) );

      _polygon.MoveTo( x, y );

      angle = Math.PI*( direction - 225 )/180;
      x = (float)( xcoor + 0.75*diff*Math.Cos( angle ) );
      y = (float)( ycoor + 0.75*diff*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      angle = Math.PI*( direction + 45 )/180;
      x = (float)( xcoor + 0.75*diff*Math.Cos( angle ) );
      y = (float)( ycoor + 0.75*diff*Math.Sin( angle ) );
      _polygon.LineTo( x, y );

      _polygon.Close();

      canvas.DrawPath( _polygon, brush );
      canvas.DrawPath( _polygon, _black_pen );
    }

    /// <summary>
    /// Decides whether a unit gets the green highlight, based on the current mode. Most modes hide
    /// units of a fog-of-war side. Package mode shows leads and members steadily, and units that
    /// only have tasking blink on frames where _iteration%20 &lt;= 10. With no mode set it marks
    /// units for which Counter.IsHQOf(selected, unit) holds.
    /// </summary>
    bool DoHighlight( Counter counter )
    {
      SideValue this_side = counter.Unit.Side;
      SideValue that_side = Misc.OtherSide( this_side );
      bool is_fow = _scenario.IsFOW( this_side );

      switch( _highlight )
      {
        case HighlightValue.XOrgHigh:
          return( _org != null && _org.IsAbove( counter.Org() ) && !is_fow );

        case HighlightValue.XBingoHigh:
          return( counter.HasFlag( Counter.XBingo ) );

        case HighlightValue.XWinchesterHigh:
          return( counter.HasFlag( Counter.XWinchester ) );

        case HighlightValue.XOwnerHigh:
          return( !_scenario.IsAI( this_side ) && !is_fow 
            && !counter.HasFlag( Counter.XOtherControl+Counter.XAIMission ) );

        case HighlightValue.XPackageHigh:
          return( !is_fow && ( counter.HasXFlag( Counter.XXPackageLead+Counter.XXPackageMember ) 
                || counter.HasXFlag( Counter.XXHasTasking ) && ( _iteration%20 <= 10 ) ) );

        case HighlightValue.XNoHigh:
        default:
          Counter sel_counter = _sel_counter;
          if( sel_counter != null && !is_fow && sel_counter != counter 
              && Counter.IsHQOf( sel_counter, counter ) )
          {
            return true;
          }
          return false;
      }
    }

    /// <summary>
    /// True when the selected unit could fire on this one, as judged by Scenario.CanFire, and the
    /// unit's opposing side is not under fog of war. A unit never targets itself.
    /// </summary>
    bool DoTarget( Counter counter )
    {
      SideValue opposite = Misc.OtherSide( counter.Unit.Side );
      bool by_fow = _scenario.IsFOW( opposite );
      Counter sel_counter = _sel_counter;

      if( sel_counter != null && !by_fow && sel_counter != counter && _scenario.CanFire( sel_counter, counter ) )
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Generic orders are drawn only while IsGeneric is on, and only for sides not under fog of
    /// war.
    /// </summary>
    void DrawGenerics( Canvas canvas )
    {
      if( _is_generic )
      {
        foreach( GenericOrder generic in _scenario.Generic )
        {
          DrawGeneric( canvas, generic );
        }
      }
    }

    /// <summary>
    /// Writes the order's name in grey with a shadow at its origin, then chains its child orders
    /// with the generic pen.
    /// </summary>
    void DrawGeneric( Canvas canvas, GenericOrder generic )
    {
      SideValue side = generic.Side;

      if( _scenario.IsFOW( side ) ) return;
      string name = generic.Name;
      Coordinate from = generic.Origin();
      float xfrom = MilesToPixels( from.X );
      float yfrom = MilesToPixels( from.Y );
      _name_font.Color = Color.Gray;
      DrawShadow( canvas, name, xfrom, yfrom, XDeltaName, _name_font );

      // The chain starts from Invalid, so DrawSimpleOrder skips legs until an order such as a
      // patrol, which resets the start, or an earlier leg gives the chain a real position.
      Coordinate last = Coordinate.Invalid;

      foreach( Order child in generic.Orders )
      {
        DrawOrder( canvas, child, ref last, _generic_pen );
      }
    }

    /// <summary>
    /// Highlight rings follow the same rules as outlines. Off-map units, phantoms of a fog-of-war
    /// side and flights that are not known are skipped, and a unit belongs to either the surface
    /// pass or the airborne pass.
    /// </summary>
    bool ShouldHighlight( Counter counter, bool is_surface )
    {
      SideValue side = counter.Unit.Side;

      if( counter.HasFlag( Counter.XOffMap ) ) return false;
      if( counter.HasXFlagTS( Counter.XXPhantom ) && _scenario.IsFOW( side ) ) return false;
      if( !_scenario.KnownFlight( counter ) ) return false;
      return Counter.IsSurface( counter ) == is_surface;
    }

    void DrawHighlight( Canvas canvas, bool is_surface )
    {
      foreach( Counter counter in _scenario.Counters )
      {
        if( ShouldHighlight( counter, is_surface ) )
        {
          if( DoHighlight( counter ) )
          {
            DrawHighlight( canvas, _highlight_pen, counter.Coor );
          }
          else if( DoTarget( counter ) )
          {
            DrawHighlight( canvas, _target_pen, counter.Coor );
          }
        }
      }
    }

    /// <summary>
    /// Radius 18 px puts the ring just outside the 16 px half-width of the unit symbol.
    /// </summary>
    void DrawHighlight( Canvas canvas, Paint paint, Coordinate coor )
    {
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      int radius = 18;
      canvas.DrawCircle( xcoor, ycoor, radius, paint );
    }

    /// <summary>
    /// idx is the unit's position in Counters, which is how Order.Aircraft refers to a unit. It
    /// must go up for skipped units too, so it is incremented outside the checks. Orders show for
    /// non-fog sides, or when the unit has the CYREC flag, and never for units flagged as under
    /// other control.
    /// </summary>
    void DrawOrders( Canvas canvas )
    {
      int idx = 0;

      foreach( Counter counter in _scenario.Counters )
      {
        SideValue side = counter.Unit.Side;

        if( !_scenario.IsFOW( side ) || counter.HasXFlag( Counter.XXIsCYREC ) )
        {
          if( !counter.HasFlag( Counter.XOtherControl ) )
          {
            DrawOrders( canvas, counter, idx );
          }
        }
        idx++;
      }
    }

    /// <summary>
    /// Walks the scenario's order list, starting the chain at the unit's own position. Unless
    /// IsCommands is on or the unit is selected, only escort and follow orders are shown. An escort
    /// order ends the walk, so later orders of that unit are not drawn.
    /// </summary>
    void DrawOrders( Canvas canvas, Counter counter, int idx )
    {
      Coordinate last = counter.Coor;

      for( LinkedListNode<Order> node = _scenario.Orders.First; node != null; node = node.Next )
      {
        Order order = node.Value;

        if( order.Aircraft != idx ) continue;

        if( !_is_commands && counter != _sel_counter 
            && order.Type != OrderValue.XEscortOrder && order.Type != OrderValue.XFollowOrder ) continue;

        DrawOrder( canvas, order, ref last, _order_pen );

        if( order.Type == OrderValue.XEscortOrder )
        { // skip others for escort
          break;
        }
      }
    }

    /// <summary>
    /// Draws one leg and moves `from` on to where the next leg starts. A patrol first jumps to its
    /// own From. Follow keeps `from` where it is. Every other order type moves it to order.To.
    /// </summary>
    void DrawOrder( Canvas canvas, Order order, ref Coordinate from, Paint paint )
    {
      if( order.Type == OrderValue.XPatrolOrder )
      {
        from = order.From;
      }

      // Follow and escort are thin lines. Chaff, altitude, hold and speed orders are drawn as 8 px
      // markers at the leg's start: a circle, triangles and a diamond. Everything else is a full
      // line with the caller's pen.
      if( order.Type == OrderValue.XFollowOrder || order.Type == OrderValue.XEscortOrder )
      {
        DrawSimpleOrder( canvas, order, from, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XChaffOrder )
      {
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        canvas.DrawCircle( xcoor, ycoor, 10, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XFlyLowOrder )
      { // 8 pixel up triangle
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _polygon.Reset();
        _polygon.MoveTo( xcoor, ycoor + 8 );
        _polygon.LineTo( xcoor + 8, ycoor - 8 );
        _polygon.LineTo( xcoor - 8, ycoor - 8 );
        _polygon.LineTo( xcoor, ycoor + 8 );
        canvas.DrawPath( _polygon, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XFlyHighOrder )
      { // 8 pixel down triangle
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _polygon.Reset();
        _polygon.MoveTo( xcoor, ycoor - 8 );
        _polygon.LineTo( xcoor + 8, ycoor + 8 );
        _polygon.LineTo( xcoor - 8, ycoor + 8 );
        _polygon.LineTo( xcoor, ycoor - 8 );
        canvas.DrawPath( _polygon, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XHoldOrder )
      { // 8 pixel diamond
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _polygon.Reset();
        _polygon.MoveTo( xcoor, ycoor + 8 );
        _polygon.LineTo( xcoor - 8, ycoor );
        _polygon.LineTo( xcoor, ycoor - 8 );
        _polygon.LineTo( xcoor + 8, ycoor );
        _polygon.LineTo( xcoor, ycoor + 8 );
        canvas.DrawPath( _polygon, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XIncSpeedOrder )
      { // 8 pixel right triangle
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _polygon.Reset();
        _polygon.MoveTo( xcoor + 8, ycoor );
        _polygon.LineTo( xcoor - 8, ycoor + 8 );
        _polygon.LineTo( xcoor - 8, ycoor - 8 );
        _polygon.LineTo( xcoor + 8, ycoor );
        canvas.DrawPath( _polygon, _thin_order_pen );
      }
      else if( order.Type == OrderValue.XDecSpeedOrder )
      { // 8 pixel left triangle
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _polygon.Reset();
        _polygon.MoveTo( xcoor - 8, ycoor );
        _polygon.LineTo( xcoor + 8, ycoor + 8 );
        _polygon.LineTo( xcoor + 8, ycoor - 8 );
        _polygon.LineTo( xcoor - 8, ycoor );
        canvas.DrawPath( _polygon, _thin_order_pen );
      }
      else
      {
        DrawSimpleOrder( canvas, order, from, paint );
      }

      // Attack and land markers below use the updated `from`, so they sit on the destination, not
      // the start.
      if( order.Type != OrderValue.XFollowOrder )
      {
        from = order.To;
      }

      if( order.Type == OrderValue.XAttackOrder )
      { // 8 pixel square
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        _rect_dest.Set( xcoor - 8, ycoor - 8, xcoor + 8, ycoor + 8 );
        canvas.DrawRect( _rect_dest, _weapon_pen );
      }

      if( order.Type == OrderValue.XLandOrder )
      { // 8 pixel circle
        float xcoor = MilesToPixels( from.X );
        float ycoor = MilesToPixels( from.Y );
        canvas.DrawCircle( xcoor, ycoor, 8, _order_pen );
      }
    }

    /// <summary>
    /// Does nothing while `from` is Invalid. This is what leaves out the first leg of a chain that
    /// starts from Coordinate.Invalid.
    /// </summary>
    void DrawSimpleOrder( Canvas canvas, Order order, Coordinate from, Paint paint )
    {
      if( Coordinate.IsValid( from ) )
      {
        float xfrom = MilesToPixels( from.X );
        float yfrom = MilesToPixels( from.Y );
        Coordinate to = order.To;
        float xto = MilesToPixels( to.X );
        float yto = MilesToPixels( to.Y );
        canvas.DrawLine( xfrom, yfrom, xto, yto, paint );
      }
    }

    /// <summary>
    /// Rings for the selected unit only. They are skipped when range display is off, when nothing
    /// is selected, when the unit has crashed, and for a fog-of-war side unless the unit has the
    /// CYREC flag. The main ring is the unit's Range(), or its Capacity for a land HQ.
    /// </summary>
    void DrawRange( Canvas canvas, Counter counter )
    {
      if( _is_range && counter != null && !counter.HasFlag( Counter.XCrashed ) )
      {
        // Every ring radius drawn in pixels is added to this list. Later rings that would land on
        // an existing radius are pushed out 2 px at a time so they stay visible, e.g. a 120 px
        // horizon ring over a 120 px weapon ring is drawn at 122.
        List<float> list = new List<float>();

        UnitItem unit = counter.Unit;
        Aircraft plane = unit.Base;
        SideValue side = unit.Side;

        if( _scenario.IsFOW( side ) && !counter.HasXFlag( Counter.XXIsCYREC ) )
        {
          return;
        }

        float xcoor = MilesToPixels( counter.Coor.X );
        float ycoor = MilesToPixels( counter.Coor.Y );
        float jradius = MilesToPixels( counter.Range() );

        // An HQ-flagged land unit uses its capacity as the ring radius.
        if( plane.IsLand() && plane.HasFlag( Aircraft.XHQ ) )
        {
          jradius = MilesToPixels( plane.Capacity );
        }
        canvas.DrawCircle( xcoor, ycoor, jradius, _range_pen );
        list.Add( jradius );
        DrawAirborneRange( canvas, counter, xcoor, ycoor, list );
      }
    }

    /// <summary>
    /// Only units that are not flagged in the hangar or on the ground get the sensor and weapon
    /// overlays. The radar pie is not added to the radius list, so other rings are not moved to
    /// avoid it.
    /// </summary>
    void DrawAirborneRange( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      if( !counter.HasFlag( Counter.XInHangar + Counter.XOnGround ) )
      {
        Aircraft plane = counter.Unit.Base;
        DrawSecondary( canvas, counter, x_center, y_center, list );
        DrawIRST( canvas, counter, x_center, y_center, list );
        DrawELINT( canvas, counter, x_center, y_center, list );
        DrawCOMJAM( canvas, counter, x_center, y_center );

        if( !counter.FlyingNOE() || plane.HasFlag( Aircraft.XHasTFR ) )
        { // not NOE or 3D

          float jradar = MilesToPixels( counter.Radar() );

          DrawPie( canvas, x_center, y_center, jradar, counter.Facing, plane.RadAngle, _air_radar_pen );
        }

        DrawWeaponRange( canvas, counter, x_center, y_center, list );

        // The horizon ring applies to low flyers that are neither NOE nor land units.
        if( counter.FlyingLow() && !counter.FlyingNOE() && !plane.IsLand() )
        {
          float jhorizon = MilesToPixels( _scenario.Parameter.Horizon );
          while( list.Contains( jhorizon ) ) jhorizon += 2;
          list.Add( jhorizon );
          canvas.DrawCircle( x_center, y_center, jhorizon, _horizon_pen );
        }

        // Visibility rings of 8 px or less are skipped, since they would sit inside the unit
        // symbol.
        float jvisibility = MilesToPixels( _scenario.Visibility );
        if( jvisibility > 8 )
        {
          while( list.Contains( jvisibility ) ) jvisibility += 2;
          list.Add( jvisibility );
          canvas.DrawCircle( x_center, y_center, jvisibility, _visibility_pen );
        }

        float jcyber = MilesToPixels( counter.CyberRange() );
        if( jcyber > 0 )
        {
          while( list.Contains( jcyber ) ) jcyber += 2;
          list.Add( jcyber );
          canvas.DrawCircle( x_center, y_center, jcyber, _cyber_pen );
        }
      }
    }

    /// <summary>
    /// IRSTMax of zero means no IRST. Otherwise it draws a wedge to the maximum range, plus an
    /// inner wedge at IRSTMin when that is non-zero.
    /// </summary>
    void DrawIRST( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      double irstmax = counter.IRSTMax();
      if( irstmax != 0 )
      {
        float radius = MilesToPixels( irstmax );
        while( list.Contains( radius ) ) radius += 2;
        list.Add( radius );
        double minrange = counter.IRSTMin();
        float min_radius = MilesToPixels( minrange );
        double angle = counter.IRSTAngle();

        DrawPie( canvas, x_center, y_center, radius, counter.Facing, angle, _irst_pen, min_radius );
      }
    }

    /// <summary>
    /// ASW or tail units get a single wedge, forward or rearward. All others get side-looking
    /// wings.
    /// </summary>
    void DrawSecondary( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      Aircraft plane = counter.Unit.Base;
      if( plane.HasFlag( Aircraft.XIsASW ) || plane.IsTail() )
      {
        DrawWedge( canvas, counter, x_center, y_center, list );
      }
      else
      {
        DrawWing( canvas, counter, x_center, y_center, list );
      }
    }

    /// <summary>
    /// Tail units point the wedge 180 degrees from their facing. ASW units use the green ASW pen
    /// and the rest use the radar yellow.
    /// </summary>
    void DrawWedge( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      Aircraft plane = counter.Unit.Base;
      float sec_val = MilesToPixels( counter.Secondary() );
      if( sec_val == 0 )
      {
        return;
      }

      while( list.Contains( sec_val ) ) sec_val += 2;
      list.Add( sec_val );

      double direction = 0;

      if( plane.IsTail() )
      {
        direction = 180;
      }

      Paint paint = plane.HasFlag( Aircraft.XIsASW ) ? _asw_pen : _air_radar_pen;

      DrawPie( canvas, x_center, y_center, sec_val, counter.Facing + direction, counter.SecAngle(), paint );   
    }

    /// <summary>
    /// Draws the secondary sensor to both sides of the unit. Its radius is moved 2 px once if it
    /// clashes with an earlier ring. Jamming purple is the default pen, replaced by green for
    /// ground and cyan for ELINT.
    /// </summary>
    void DrawWing( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      Aircraft plane = counter.Unit.Base;
      float sec_val = MilesToPixels( counter.Secondary() );
      if( sec_val == 0 )
      {
        return;
      }

      if( list.Contains( sec_val ) ) 
      {
        sec_val += 2;
      }
      list.Add( sec_val );

      Paint paint = _jamming_pen;
      if( plane.IsGround() )
      {
        paint = _ground_pen;
      }
      else if( plane.IsELINT() )
      {
        paint = _elint_pen;
      }

      // A half-angle of 90 or more joins the two wings into one pie of twice that half-angle
      // centered on the left beam, which reaches 180 and so becomes a full circle in DrawPie.
      // Example: SecAngle 30 gives two 60-degree wedges centered on facing-90 and facing+90.
      if( counter.SecAngle() >= Perpendicular )
      {
        DrawPie( canvas, x_center, y_center, sec_val, counter.Facing - Perpendicular, 2*counter.SecAngle(), paint );     
      }
      else
      {
        DrawPie( canvas, x_center, y_center, sec_val, counter.Facing - Perpendicular, counter.SecAngle(), paint );
        DrawPie( canvas, x_center, y_center, sec_val, counter.Facing + Perpendicular, counter.SecAngle(), paint );
      }
    }

    /// <summary>
    /// For ELINT units, adds a ring at the secondary range, then draws a bearing line to every
    /// opposing unit that CanELINT accepts. Off-map and crashed units are skipped, and so are
    /// phantoms whose side is under fog of war.
    /// </summary>
    void DrawELINT( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
    {
      UnitItem unit = counter.Unit;
      Aircraft plane = unit.Base;

      if( !plane.HasFlag( Aircraft.XELINT ) )
      {
        return;
      }

      float jradius = MilesToPixels( counter.Secondary() );
      while( list.Contains( jradius ) ) jradius += 2;
      list.Add( jradius );

      SideValue side = Misc.OtherSide( unit.Side );
      Coordinate sel_coor = counter.Coor;

      foreach( Counter opposite in _scenario.Counters )
      {
        if( opposite.Unit.Side != side || opposite.HasFlag( Counter.XOffMap + Counter.XCrashed ) )
        {
          continue;
        }

        if( opposite.HasXFlag( Counter.XXPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        if( !_scenario.CanELINT( counter, opposite ) )
        {
          continue;
        }

        Coordinate map_coor = opposite.Coor;

        DrawELINT( canvas, x_center, y_center, jradius, sel_coor, map_coor );
      }
    }

    /// <summary>
    /// Dividing the mile offset by the range gives the bearing's components, so the line ends
    /// jradius pixels from the center toward the emitter. If Range returns 50 for an offset of
    /// (30,40), a 100 px radius ends at (+60,+80). Zero range is skipped to avoid dividing by zero.
    /// </summary>
    void DrawELINT( Canvas canvas, float x_center, float y_center, float jradius, Coordinate sel_coor, Coordinate map_coor )
    {
      double range = Coordinate.Range( sel_coor, map_coor );
      if( range == 0 )
      {
        return;
      }

      float m_xcoor = (float)( x_center + jradius*( map_coor.X - sel_coor.X )/range );
      float m_ycoor = (float)( y_center + jradius*( map_coor.Y - sel_coor.Y )/range );

      canvas.DrawLine( x_center, y_center, m_xcoor, m_ycoor, _conceal_pen );
    }

		/// <summary>
		/// Lines from a COMJAM unit to each opposing command node that CanCOMJAM accepts. These
		/// lines run to the node's real map position, and no ring is added.
		/// </summary>
		void DrawCOMJAM( Canvas canvas, Counter counter, float x_center, float y_center )
		{
			UnitItem unit = counter.Unit;
			Aircraft plane = unit.Base;

			if( !plane.HasFlag( Aircraft.XCOMJAM ) )
			{
				return;
			}

			SideValue side = Misc.OtherSide( unit.Side );
			foreach( CommandNode child in _scenario.CommandNodes )
			{
				Coordinate coor = child.Coor;

				if( child.Side != side ) continue;
				if( !_scenario.CanCOMJAM( counter, coor ) ) continue;

				float m_xcoor = MilesToPixels( coor.X );
				float m_ycoor = MilesToPixels( coor.Y );

				canvas.DrawLine( x_center, y_center, m_xcoor, m_ycoor, _jamming_pen );
			}
		}

		/// <summary>
		/// Gets the active weapon slot. It returns early if there is no load, no active slot, an
		/// empty slot count, no load at that slot, or a weapon that cannot fire. Then it draws the
		/// maximum-range wedge and, when MinRange is non-zero, a darker inner wedge with the same
		/// half-angle.
		/// </summary>
		void DrawWeaponRange( Canvas canvas, Counter counter, float x_center, float y_center, List<float> list )
		{
			List<Load> loads = counter.CurrentLoad();
			if( loads.Count == 0 ) return;

			int active = counter.ActiveTS;
			if( active == -1 || counter.Count[active] == 0 ) return;

			Load load = loads.ElementAtOrDefault( active );
			if( load == null ) return;

			Ordnance weapon = load.Weapon;
			if( !weapon.CanFire() ) return;

			double range = Counter.OrdnanceMaxRange( counter, weapon );
			float weapon_range = MilesToPixels( range );
				
      if( list.Contains( weapon_range ) ) weapon_range += 2;

			list.Add( weapon_range );

			// Pen width grows as Scale drops below 1, e.g. Scale 0.25 gives round(4) = 4 px. At
			// Scale above 1 it stays 1 px.
			_weapon_pen.StrokeWidth = Scale > 1.0F ? 1 : (int)(1/Scale + 0.5);

			DrawPie( canvas, x_center, y_center, weapon_range, counter.Facing, weapon.Angle, _weapon_pen );

			float min_weapon_range = MilesToPixels( weapon.MinRange );
      if( min_weapon_range != 0 )
      {
        if( list.Contains( min_weapon_range ) ) min_weapon_range += 2;
        list.Add( min_weapon_range );
        DrawPie( canvas, x_center, y_center, min_weapon_range, counter.Facing, weapon.Angle, _min_weapon_pen );
      }
		}

    /// <summary>
    /// Draws a wedge centered on `direction` (0 is up) with half-width `angle`. The canvas arc
    /// starts at direction-angle-90 because canvas angle 0 points right and runs clockwise.
    /// Example: facing 0, angle 30 starts at -120 and sweeps 60, centered straight up. An angle of
    /// 180 or more gives a full circle, and the inner wedge only appears when min_radius is
    /// non-zero.
    /// </summary>
    void DrawPie( Canvas canvas, float x_center, float y_center, float radius, double direction, double angle, Paint paint, float min_radius = 0 )
    {
      if( radius == 0 )
      {
        return;
      }

      if( angle < Supplementary )
      {
        _rect_dest.Set( x_center - radius, y_center - radius, x_center + radius, y_center + radius );
        float start_angle = (float)( direction - angle - Perpendicular );
        float end_angle = (float)( direction + angle - Perpendicular );
        canvas.DrawArc( _rect_dest, start_angle, end_angle - start_angle, true, paint );

        if( min_radius != 0 )
        {
          _rect_dest.Set( x_center - min_radius, y_center - min_radius, x_center + min_radius, y_center + min_radius );
          canvas.DrawArc( _rect_dest, start_angle, end_angle - start_angle, true, paint );
        }
      }
      else
      {
        canvas.DrawCircle( x_center, y_center, radius, paint );
      }
    }

		/// <summary>
		/// Resolves every unit type's outline sprite once per Startup. The result is stored on the
		/// shared Aircraft object, so all units of that type and side share it.
		/// </summary>
		void SetOutlines()
		{
			foreach( Counter counter in _scenario.Counters )
			{
				UnitItem unit = counter.Unit;
				Aircraft plane = unit.Base;
				SideValue side = unit.Side;

				string name = plane.Notation;
				string suffix = side == SideValue.XSideA ? "_A" : "_B";

				plane.Outline = FindOutline( name, suffix );
			}
		}

    /// <summary>
    /// Static, so sprite ids registered through AddOutline serve every instance. _missing records
    /// names already reported, so each missing outline is logged once.
    /// </summary>
    static Dictionary<string, int> _lookup = new Dictionary<string, int>();
    static List<string> _missing = new List<string>();

    /// <summary>
    /// The first id registered for a name wins. Later duplicates are ignored.
    /// </summary>
    public void AddOutline( string name, int id )
    {
      if( _lookup.ContainsKey( name ) )
      {
        return;
      }

      _lookup.Add( name, id );
    }

    /// <summary>
    /// Looks the name up with the side suffix, then drops one trailing character from the name and
    /// tries again, until only one character is left. Returns -1 when nothing matches.
    /// </summary>
    int FindOutline( string name, string suffix )
    {
      _builder.Clear();
      _builder.Append( name );

      while( _builder.Length > 1 ) // zRPA2_A else zRPA_A else zRP_A, etc
      {
        _builder.Append( suffix );

        try
        {
          return( _lookup[_builder.ToString()] );
        }
        catch { }

        // Removing 3 characters strips the 2-character suffix and one name character, so zRPA2_A
        // becomes zRPA, and the next loop appends _A again.
        _builder.Remove( _builder.Length-3, 3 );
      }

      if( !_missing.Contains( name + suffix ) )
      {
        Console.WriteLine( "Outline {0}{1}", name, suffix );
        _missing.Add( name + suffix );
      }

      return -1;
    }

    /// <summary>
    /// Index-based loop with a catch for each shot, so one failing shot is skipped without stopping
    /// the rest. WMD shots are drawn red and others black. Each shot also adds a trail dot through
    /// MakeTrail.
    /// </summary>
    void DrawShots( Canvas canvas )
    {
      for( int i = 0; i < _scenario.Shots.Count; ++i ) // new shots are added at end
      {
        try
        {
          Shot shot = _scenario.Shots[i];
          Ordnance weapon = shot.Weapon;
          Paint brush = _black_brush;

          if( Ordnance.IsWMD( weapon ) )
          {
            brush = _red_brush;
          }

          DrawShot( canvas, shot.Coor, brush, XShotSize );

          DrawShotRange( canvas, shot );

          MakeTrail( shot );
        }
        catch
        { // in case counters become deleted by tick
        }
      }
    }

    /// <summary>
    /// Sonobuoy shots get a green ring of the weapon's MaxRange around the shot.
    /// </summary>
    void DrawShotRange( Canvas canvas, Shot shot )
    {
      Coordinate coor = shot.Coor;
      float xmap = MilesToPixels( coor.X );
      float ymap = MilesToPixels( coor.Y );
      Ordnance weapon = shot.Weapon;

      if( weapon != null && weapon.HasFlag( Ordnance.XSonobuoy ) )
      {
        float radius = MilesToPixels( weapon.MaxRange );
        canvas.DrawCircle( xmap, ymap, radius, _ground_pen );
      }
    }

		void MakeTrail( Shot shot )
		{
			Ordnance weapon = shot.Weapon;

			// No trail is kept for stationary weapons, for launched bombs, or for
			// surface-to-surface weapons that cannot fly low.
			if( weapon == null || weapon.Speed == 0 || weapon.HasXFlag( Ordnance.XXLaunchedBomb ) ||
					weapon.Type == OrdnanceValue.XSurfToSurf && !weapon.HasXFlag( Ordnance.XXLowFlying ) ) return;
			// The trail lives for 3600*diff/Speed time units past now. Example: diff 2 and speed
			// 720 gives 10, so the dot expires 10 after the current Total().
			double diff = _scenario.IScale( 16 );
			double burnout = 3600*diff/weapon.Speed;
			double burn_time = _scenario.Current.Total() + burnout;
			MTrail trail = new MTrail( shot.Coor, burn_time );
			// will be culled after trail expires
			_trails.AddLast( trail );
		}

		/// <summary>
		/// Draws live trail dots in white. Expired nodes are collected first and removed after the
		/// walk, so the linked list is not changed while it is being walked.
		/// </summary>
		void DrawTrails( Canvas canvas )
		{
			LinkedList<LinkedListNode<MTrail>> victims = new LinkedList<LinkedListNode<MTrail>>();

			for( LinkedListNode<MTrail> node = _trails.First; node != null; node = node.Next )
			{
				MTrail trail = node.Value;
				Date date = _scenario.Current;
				if( trail.BurnOut > date.Total() )
				{
					DrawShot( canvas, trail.Coor, _white_brush, XTrailSize );
				}
				else
				{
					victims.AddLast( node );
				}
			}
			foreach( LinkedListNode<MTrail> trail in victims )
			{
				_trails.Remove( trail );
			}
		}

    /// <summary>
    /// Dot radius shrinks as Scale grows above 1, e.g. size 3 at Scale 2 gives 1.5. At or below 1
    /// it stays size.
    /// </summary>
    void DrawShot( Canvas canvas, Coordinate coor, Paint paint, int size )
    {
      float x_shot = MilesToPixels( coor.X );
      float y_shot = MilesToPixels( coor.Y );
      float diff = Scale > 1 ? size/Scale : size;
      canvas.DrawCircle( x_shot, y_shot, diff, paint );
    }

    /// <summary>
    /// Chooses the mirrored cloud sheet when the wind blows from strictly between 90 and 180 or
    /// between 270 and 360 degrees. Calm wind, or a direction exactly on 90, 180, 270 or 360, uses
    /// the normal sheet.
    /// </summary>
    void DrawClouds( Canvas canvas )
    {
      _cloud_idx = 0;
      bool is_reverse = false;
      WindVector wind = _scenario.Wind;
      double direction = wind.Direction;
      double speed = wind.Speed;

      if( speed != 0 )
      {
        if( direction > 90 && direction < 180 || direction > 270 && direction < 360 )
        {
          is_reverse = true;
        }
      }

      foreach( Cloud cloud in _scenario.Clouds )
      {
        CloudDraw( canvas, cloud, is_reverse );
      }
    }

    /// <summary>
    /// Picks tile (idx%2, (idx/2)%5) and centers it on the cloud at full tile size. Example: the
    /// eighth cloud, idx 7, uses column 1, row 3. Clouds are drawn half transparent through
    /// _cloud_paint.
    /// </summary>
    void CloudDraw( Canvas canvas, Cloud cloud, bool is_reverse )
    {
      float xcoor = MilesToPixels( cloud.Coor.X );
      float ycoor = MilesToPixels( cloud.Coor.Y );
      xcoor -= XCloudWidth/2;
      ycoor -= XCloudHeight/2;
      int idx = _cloud_idx++; 
      int xi = idx%XCloudCol;
      int yi = ( idx/XCloudCol )%XCloudRow;
      int x_line = xi*XCloudWidth;
      int y_line = yi*XCloudHeight;
      _rect_src.Set( x_line, y_line, x_line+XCloudWidth, y_line+XCloudHeight ); //from cloud img
      _rect_dest.Set( xcoor, ycoor, xcoor + XCloudWidth, ycoor + XCloudHeight ); //onto map
      canvas.DrawBitmap( _clouds[is_reverse ? 1 : 0], _rect_src, _rect_dest, _cloud_paint );
    }

    /// <summary>
    /// Chaff of a fog-of-war side is shown only after it has been seen.
    /// </summary>
    void DrawChaff( Canvas canvas )
    {
      for( LinkedListNode<Chaff> node = _scenario.Chaffing.First; node != null; node = node.Next )
      {
        Chaff chaff = node.Value;
        SideValue side = chaff.Side;

        if( _scenario.IsFOW( side ) && !chaff.IsSeen )
        {
          continue;
        }

        DrawChaff( canvas, chaff );
      }
    }

    void DrawChaff( Canvas canvas, Chaff chaff )
    {
      float xcoor = MilesToPixels( chaff.Coor.X );
      float ycoor = MilesToPixels( chaff.Coor.Y );
      _icon_dest.Set( xcoor-XIconSize/2, ycoor-XIconSize/2, xcoor+XIconSize/2, ycoor+XIconSize/2 );
      DrawIcon( canvas, XChaffOffset );
    }

    /// <summary>
    /// Runs before a new message is appended. When the old text has finished flashing (_iteration
    /// &gt;= 40) it is dropped. Otherwise a newline is added and everything before the third
    /// newline from the end is cut. Example: "A\nB\nC" becomes "A\nB\nC\n", the cut happens at the
    /// newline after A, and "\nB\nC\n" is left, so two earlier lines remain beside the new one.
    /// </summary>
    void TrimHits()
    {
      if( _iteration >= XFlashHitString )
      {
        _hits.Clear();
      }

      if( _hits.Length != 0 )
      {
        _hits.Append( "\n" );
      }

      int cLine = 0; 
      int i = _hits.Length-1;

      if( i > 0 )
      {
        while( i != 0 )
        {
          if( _hits[i] == '\n' )
          {
            cLine++;
            if( cLine > 2 ) // display from third line on
            {
              break; // look 3 lines ahead
            }
          }
          i--;
        }
      }

      if( i > 0 )
      {
        _hits.Remove( 0, i );
      }
    }

    /// <summary>
    /// Adds one line per crashed unit. Off-map units are skipped, and so are units of a fog-of-war
    /// side that were not spotted. The enemy side gets the generic "Enemy flight" label, and the
    /// unit's own side gets its description and type.
    /// </summary>
    void SetCrashed( StringBuilder hit_str, List<Crashed> crashed )
    {
      foreach( Crashed child in crashed )
      {
        Counter counter = child.Aircraft;
        UnitItem unit = counter.Unit;
        SideValue side = unit.Side;
        Aircraft plane = unit.Base;

        if( counter.HasFlag( Counter.XOffMap ) )
        {
          continue;
        }

        if( _scenario.IsFOW( side ) && !counter.HasFlagTS( Counter.XIsSpotted ) )
        {
          continue;
        }

        if( hit_str.Length != 0 )
        {
          hit_str.Append( "\n" );
        }

        if( _scenario.IsFOW( side ) )
        {
          hit_str.Append( MsgEnemy );
        }
        else
        {
          hit_str.Append( counter.Desc() );
          hit_str.Append( " (" );
          hit_str.Append( plane.Notation );
          hit_str.Append( ")" );
        }
        hit_str.Append( MsgCrashed );
      }
    }

    /// <summary>
    /// Sends each hit to a formatter chosen by the kind of target. Index kinds not listed add
    /// nothing.
    /// </summary>
    void SetHits( StringBuilder hit_str, List<Shot> hits )
    {
      foreach( Shot shot in hits )
      {
        int target = shot.Target;
        switch( shot.TargetIndex )
        {
          case IndexValue.XAirIndex:
            SetCounterHit( hit_str, target, shot );
            break;
          case IndexValue.XGroundIndex:
            SetTargetHit( hit_str, target, shot );
            break;
          case IndexValue.XAirBaseIndex:
            SetAirBaseHit( hit_str, target, shot );
            break;
          case IndexValue.XSMSiteIndex:
            SetSMSiteHit( hit_str, target, shot );
            break;
          case IndexValue.XRadarSiteIndex:
            SetRadarSiteHit( hit_str, target, shot );
            break;
          case IndexValue.XAAASiteIndex:
            SetAAASiteHit( hit_str, target, shot );
            break;
          case IndexValue.XCommandNodeIndex:
            SetCommandNodeHit( hit_str, target, shot );
            break;
        }
      }
    }

    /// <summary>
    /// Adds no newline and no name of its own, so whatever ShotString writes is appended directly.
    /// </summary>
    void SetCounterHit( StringBuilder hit_str, int target, Shot shot )
    {
      _scenario.ShotString( hit_str, shot );
    }

    /// <summary>
    /// This and the site formatters below all work the same way. They look the target up with
    /// ElementAtOrDefault and give up on a missing index. They add a newline if text already
    /// exists, then the side and the site's name, or a generic label when the name is empty, then
    /// the shot text.
    /// </summary>
    void SetTargetHit( StringBuilder hit_str, int target, Shot shot )
    {
      Ordnance weapon = shot.Weapon;
      Target site = _scenario.Targets.ElementAtOrDefault( target );
      if( site == null ) return;

      SideValue side = site.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      hit_str.Append( site.Name );
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    void SetAirBaseHit( StringBuilder hit_str,  int target, Shot shot )
    {
      AirBase air_base = _scenario.AirBases.ElementAtOrDefault( target );
      if( air_base == null ) return;

      SideValue side = air_base.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      hit_str.Append( air_base.Name );
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    void SetRadarSiteHit( StringBuilder hit_str,  int target, Shot shot )
    {
      RadarSite site = _scenario.RadarSites.ElementAtOrDefault( target );
      if( site == null ) return;

      SideValue side = site.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      if( site.Name.Length != 0 )
      {
        hit_str.Append( site.Name );
      }
      else
      {
        hit_str.Append( MsgRadarSite );
      }
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    void SetCommandNodeHit( StringBuilder hit_str,  int target, Shot shot )
    {
      CommandNode site = _scenario.CommandNodes.ElementAtOrDefault( target );
      if( site == null ) return;

      SideValue side = site.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      if( site.Name.Length != 0 )
      {
        hit_str.Append( site.Name );
      }
      else
      {
        hit_str.Append( MsgCommandNode );
      }
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    void SetAAASiteHit( StringBuilder hit_str,  int target, Shot shot )
    {
      AAASite site = _scenario.AAASites.ElementAtOrDefault( target );
      if( site == null ) return;

      SideValue side = site.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      hit_str.Append( MsgAAASite );
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    void SetSMSiteHit( StringBuilder hit_str,  int target, Shot shot )
    {
      SMSite site = _scenario.SMSites.ElementAtOrDefault( target );
      if( site == null ) return;

      SideValue side = site.Side;

      if( hit_str.Length != 0 )
      {
        hit_str.Append("\n");
      }
      hit_str.Append( _scenario.SideString( side ) );
      hit_str.Append( ' ' );
      if( site.Name.Length != 0 )
      {
        hit_str.Append( site.Name );
      }
      else
      {
        hit_str.Append( MsgSMSite );
      }
      hit_str.Append( ' ' );
      _scenario.ShotString( hit_str, shot );
    }

    /// <summary>
    /// Lays out the hit text in screen coordinates after NominalCanvas. Sizes scale with min(Width,
    /// 800)/600: at Width 600 the text is 28 px, rows are 32 px apart and lines wrap at 40
    /// characters. At Width 1200 the text is capped at 37 px, but lines wrap at 60 characters.
    /// </summary>
    void DrawHits( Canvas canvas )
    {
      string hits = _hits.ToString();

      if( hits != "" )
      {
        // Shown on frames 0-10, 20-30 and so on until frame 40, then steadily.
        if( _iteration%20 <= 10 || _iteration >= XFlashHitString )
        {
          int minor = Math.Min( Width, 800 ); //arbitrarily decided and applied
          _hit_font.TextSize = (int)( minor*28/600f );
          float char_height = ( minor*32/600f );
          float ygap = ( minor*32/600f );
          int numstr = Width*40/minor;
          canvas.Save();
          NominalCanvas( canvas );
          float xcoor = Width/2;
          float ycoor = char_height;
          int ibeg = 0;
          while( ibeg < hits.Length )
          {
            int cstr = 0;
            int ibk = 0;
            // Scans to the next newline and keeps the last whitespace found within the first
            // numstr characters. Example: with numstr 40 and a 55-character line that has spaces
            // at 10 and 38, the row breaks at 38, and ibeg jumps past that space to start the next
            // row.
            while( ibeg + cstr < hits.Length && hits[ibeg + cstr] != '\n' )
            {
              if( char.IsWhiteSpace( hits[ibeg + cstr] ) && cstr <= numstr )
              {
                ibk = cstr;
              }
              cstr++;
            }
            if( cstr > numstr )
            {
              cstr = ibk;
            }
            string str = hits.Substring( ibeg, cstr );
            int width = (int)( _hit_font.MeasureText( str ) + 0.5 );
            DrawShadow( canvas, str, xcoor - width/2, ycoor, 2, _hit_font );
            ibeg += cstr + 1;
            ycoor += ygap;
          }
          canvas.Restore();
        }
      }

      // Counted even when nothing is shown. Old text is cleared at frame 200.
      _iteration++;

      if( _hits.Length != 0 && _iteration >= XMaxHitString )
      {
        _hits.Clear();
      }
    }

    /// <summary>
    /// Bases that are not visible are skipped. Phantom bases of a fog-of-war side are drawn at
    /// their False positions.
    /// </summary>
    void DrawBases( Canvas canvas )
    {
      foreach( AirBase air_base in _scenario.AirBases )
      {
        SideValue side = air_base.Side;

        if( !_scenario.VisibleAirBase( air_base ) )
        {
          continue;
        }

        if( air_base.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) )
        {
          DrawBase( canvas, air_base, air_base.False );
        }
        else
        {
          DrawBase( canvas, air_base, air_base.Coor );
        }
      }
    }

    void DrawBase( Canvas canvas, AirBase air_base, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawBase( canvas, air_base, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Layers icons into the same 32 px box: the base or carrier icon, smoke when MaxStatus is 0,
    /// at most one cyber icon, nuclear and chemical marks, one EM mark, and a fighting mark when
    /// under attack.
    /// </summary>
    void DrawBase( Canvas canvas, AirBase air_base, Coordinate coor )
    {
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      int index = air_base.HasFlag( AirBase.XBaseCarrier ) ? XCarrierOffset : 0;
      DrawIcon( canvas, index );

      if( air_base.MaxStatus() == 0 )
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( air_base.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( air_base.Side ) );

      // Cyber icons follow a fixed order: disabled and defended together is "blocked", then
      // disabled, spoofed, defended, probed and reconned. Spoof, probe and recon are hidden while
      // the opposing side is under fog of war. Defense is hidden while the owning side is.
      if( air_base.HasFlag( AirBase.XBaseIsCYDIS ) && air_base.HasFlag( AirBase.XBaseIsCYDEF ) )
      {
        DrawIcon( canvas, XCyberBlkOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseIsCYDIS ) )
      {
        DrawIcon( canvas, XCyberDisOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }
      if( air_base.HasFlag( AirBase.XBaseRadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( air_base.HasFlag( AirBase.XBaseChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( air_base.HasFlag( AirBase.XBaseEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( air_base.HasFlag( AirBase.XBaseEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
      if( air_base.HasFlag( AirBase.XBaseUnderAttack ) )
      {
        DrawIcon( canvas, XFightingOffset );
      }
    }

    /// <summary>
    /// Draws one cell of the shared icons sheet into whatever _icon_dest the caller last set.
    /// </summary>
    void DrawIcon( Canvas canvas, int offset )
    {
      SetIconSource( offset );
      canvas.DrawBitmap( _icons, _icon_src, _icon_dest, null );
    }

    void SetIconSource( int offset )
    {
      int col = offset%XRowSize;
      int row = offset/XRowSize;

      _icon_src.Set( col*XIconSrc, row*XIconSrc, ( col + 1 )*XIconSrc, ( row + 1 )*XIconSrc );
    }

    /// <summary>
    /// Empty sites are skipped here. Their names can still appear through DrawTargetNames.
    /// </summary>
    void DrawTargets( Canvas canvas )
    {
      List<Target> ind_targets = _scenario.Targets;

      for( int i = 0; i < ind_targets.Count; ++i )
      {
        Target site = ind_targets[i];
        SideValue side = site.Side;

        if( !_scenario.VisibleTarget( site ) || Target.IsEmptySite( site ) )
        {
          continue;
        }

        if( site.HasFlagTS( Target.XTargetPhantom ) && _scenario.IsFOW( side ) )
        {
          DrawTarget( canvas, site, site.False );
        }
        else
        {
          DrawTarget( canvas, site, site.Coor );
        }
      }
    }

    void DrawTarget( Canvas canvas, Target target, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawTarget( canvas, target, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The base icon is a crew icon for crew assets. Otherwise it is a hard or area variant when
    /// the target is known, or the generic target icon. Then comes the asset picture from the
    /// targets strip while Status is non-zero, or smoke when it is zero, then the same cyber and
    /// damage overlays as bases.
    /// </summary>
    void DrawTarget( Canvas canvas, Target target, Coordinate coor )
    {
      SideValue side = target.Side;
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      int index = side == SideValue.XSideA ? XTargetOffsetA : XTargetOffsetB;
      if( target.Asset == AssetValue.XCrewAsset )
      {
        index = side == SideValue.XSideA ? XCrewOffsetA : XCrewOffsetB;
      }
      else if( _scenario.KnownTarget( target ) )
      {
        if( target.HasFlag( Target.XTargetIsHard ) )
        {
          index = side == SideValue.XSideA ? XHardOffsetA : XHardOffsetB;
        }
        else if( target.HasFlag( Target.XTargetIsArea ) )
        {
          index = side == SideValue.XSideA ? XAreaOffsetA : XAreaOffsetB;
        }
      }
      DrawIcon( canvas, index );

      // The targets sheet is one row with one 64 px cell per AssetValue. Targets that are not
      // known show column 29 instead of their real asset picture.
      if( target.Status != 0 )
      {
        int type_col = (int)target.Asset;

        if( !_scenario.KnownTarget( target ) )
        {
          type_col = 29; // land mobiles
        }

        _icon_src.Set( type_col*XIconSrc, 0, ( type_col + 1 )*XIconSrc, XIconSrc );
        canvas.DrawBitmap( _targets, _icon_src, _icon_dest, null );
      }
      else
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( target.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( target.Side ) );

      if( target.HasFlag( Target.XTargetIsCYDIS ) && target.HasFlag( Target.XTargetIsCYDEF ) )
      {
        DrawIcon( canvas, XCyberBlkOffset );
      }
      else if( target.HasFlag( Target.XTargetIsCYDIS ) )
      {
        DrawIcon( canvas, XCyberDisOffset );
      }
      else if( target.HasFlag( Target.XTargetIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( target.HasFlag( Target.XTargetIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( target.HasFlag( Target.XTargetIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( target.HasFlag( Target.XTargetIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }
      if( target.HasFlag( Target.XTargetRadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( target.HasFlag( Target.XTargetChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( target.HasFlag( Target.XTargetEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( target.HasFlag( Target.XTargetEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
    }

    /// <summary>
    /// With envelopes on, AAA rings of each side are merged into cached arcs. Otherwise each source
    /// draws its own ring.
    /// </summary>
    void DrawAAARanges( Canvas canvas )
    {
      if( _is_weapon )
      {
        if( _is_envelopes )
        {
          DrawAAAEnvelopes( canvas, SideValue.XSideA );
          DrawAAAEnvelopes( canvas, SideValue.XSideB );
        }
        else
        {
          DrawAAASiteRange( canvas );
          DrawSMSiteAAARange( canvas );
          DrawBaseAAARange( canvas );
          DrawRadarSiteAAARange( canvas );
          DrawCommandNodeAAARange( canvas );
          DrawTargetAAARange( canvas );
        }
      }
    }

    /// <summary>
    /// Rebuilds the side's arc cache when it is empty or when _iteration%6 equals the side's value;
    /// the radar envelopes use other remainders. The rebuild collects AAA circles from SM sites,
    /// bases, radar sites, AAA sites, targets and command nodes, then Ark.IArcs fills the cache.
    /// </summary>
    void DrawAAAEnvelopes( Canvas canvas, SideValue side )
    {
      if( _aaa_arcs[(int)side].Count == 0 || ( _iteration%6 == (int)side ) )
      {
        _circles.Clear();

				MakeSMCircles( _circles, side, true, true );
				MakeBaseCircles( _circles, side, true );
				MakeRadarCircles( _circles, side, true, RadarArcValue.XRadarArc );
        MakeAAACircles( _circles, side );
        MakeTargetCircles( _circles, side );
        MakeCommandCircles( _circles, side );
        Ark.IArcs( _circles, _aaa_arcs[(int)side] );
      }

      DrawArcs( canvas, _aaa_arcs[(int)side], _aaa_pen );
    }

    /// <summary>
    /// The maximum range is drawn either as merged SAM and non-SAM envelopes for each side or as
    /// separate rings. Minimum-range rings are always drawn separately.
    /// </summary>
    void DrawSMSiteRange( Canvas canvas )
    {
      if(  _is_weapon ) 
      {
        if( _is_envelopes )
        {
          DrawSMSiteEnvelopes( canvas, SideValue.XSideA, true );
          DrawSMSiteEnvelopes( canvas, SideValue.XSideA, false );
          DrawSMSiteEnvelopes( canvas, SideValue.XSideB, true );
          DrawSMSiteEnvelopes( canvas, SideValue.XSideB, false );
        }
        else
        {
          DrawSMSiteRings( canvas, true );
        }
        DrawSMSiteRings( canvas, false);
      }
    }

    /// <summary>
    /// maximum picks between the stealth-scaled maximum ring in bright red and the minimum ring in
    /// dark red. Phantoms of a fog-of-war side get no ring.
    /// </summary>
    void DrawSMSiteRings( Canvas canvas, bool maximum = true )
    {
      foreach( SMSite site in _scenario.SMSites )
      {
        SideValue side = site.Side;
        if( !_scenario.VisibleSM( site ) )
        {
          continue;
        }

        if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );

        double range = StealthRange( site.MaxRange(), site.HasXFlag( SMSite.XXSMVHF ) );
        double min_range = site.MinRange();
        // A minimum range at or beyond the maximum is set to 0, so no separate inner ring shows.
        if( min_range >= range )
        {
          min_range = 0;
        }
        double radius = maximum ? range : min_range;
        float jradius = MilesToPixels( radius );
        if( maximum )
        {
          _weapon_pen.StrokeWidth = Scale > 1.0F ? 1 : (int)(1/Scale + 0.5);
        }
        else
        {
          _min_weapon_pen.StrokeWidth = Scale > 1.0F ? 1 : (int)(1/Scale + 0.5);
        }
        canvas.DrawCircle( x_center, y_center, jradius, maximum ? _weapon_pen : _min_weapon_pen );
      }
    }

    /// <summary>
    /// Rebuilds the cache when it is empty or on frames where _iteration%site_count is 0, and draws
    /// the cached arcs in between. With 5 sites that is every fifth frame.
    /// </summary>
    void DrawSMSiteEnvelopes( Canvas canvas, SideValue side, bool is_sam )
    {
      int site_count = _scenario.SMSites.Count;

      if( site_count == 0 )
      {
        return;
      }
      int index = is_sam ? 1 : 0;
      int side_id = (int)side;

      if( _sm_arcs[side_id, index].Count == 0 || ( _iteration%site_count == 0 ) )
      {
        _circles.Clear(); // cache result until _iteration wraps through site_count steps 

        MakeSMCircles( _circles, side, is_sam, false );
        Ark.IArcs( _circles, _sm_arcs[side_id, index] );
      }

      DrawArcs( canvas, _sm_arcs[side_id, index], _weapon_pen );
    }

    /// <summary>
    /// Radar coverage is drawn either as merged envelopes per side and arc kind, or as single rings
    /// for bases and each radar kind.
    /// </summary>
    void DrawRadarRanges( Canvas canvas )
    {
      if( _is_radar )
      {
        if( _is_envelopes )
        {
          DrawRadarEnvelopes( canvas, SideValue.XSideA, RadarArcValue.XRadarArc );
          DrawRadarEnvelopes( canvas, SideValue.XSideB, RadarArcValue.XRadarArc );
          DrawRadarEnvelopes( canvas, SideValue.XSideA, RadarArcValue.XELINTArc );
          DrawRadarEnvelopes( canvas, SideValue.XSideB, RadarArcValue.XELINTArc );
          DrawRadarEnvelopes( canvas, SideValue.XSideA, RadarArcValue.XOTHArc );
          DrawRadarEnvelopes( canvas, SideValue.XSideB, RadarArcValue.XOTHArc );
        }
        else
        {
          DrawBaseRange( canvas );
          DrawRadarSiteRange( canvas, RadarArcValue.XRadarArc );
          DrawRadarSiteRange( canvas, RadarArcValue.XELINTArc );
          DrawRadarSiteRange( canvas, RadarArcValue.XOTHArc );
        }
      }
    }

    /// <summary>
    /// Base radar rings are stealth-scaled against the selected unit without the VHF rule and drawn
    /// in radar yellow.
    /// </summary>
    void DrawBaseRange( Canvas canvas )
    {
      foreach( AirBase child in _scenario.AirBases )
      {
        SideValue side = child.Side;

        if( !_scenario.VisibleAirBase( child )
            || child.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        float xcenter = MilesToPixels( child.Coor.X );
        float ycenter = MilesToPixels( child.Coor.Y );
        float jradar = MilesToPixels( StealthRange( child.Range(), false ) );

        canvas.DrawCircle( xcenter, ycenter, jradar, _radar_pen[(int)RadarArcValue.XRadarArc] );
      }
    }

    /// <summary>
    /// Each site is drawn in the pen for its arc kind.
    /// </summary>
    void DrawRadarSiteRange( Canvas canvas, RadarArcValue arc )
    {
      foreach( RadarSite child in _scenario.RadarSites )
      {
        bool is_vhf = child.HasFlag( RadarSite.XRadarVHF );
        double range = StealthRange( child.Range(), is_vhf );
        SideValue side = child.Side;

        if( !_scenario.VisibleRadarSite( child )
            || child.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        // A site counts toward an arc kind only if its ELINT and OTH flags both match the kind:
        // ELINT-only sites go with ELINT, OTH-only sites with OTH, and sites with neither flag
        // with plain radar. A site with both flags matches no kind.
        if( ( arc == RadarArcValue.XELINTArc ) != child.HasFlag( RadarSite.XRadarELINT )
          || ( arc == RadarArcValue.XOTHArc ) != child.HasFlag( RadarSite.XRadarOTH ) )
        {
          continue;
        }

        float xcenter = MilesToPixels( child.Coor.X );
        float ycenter = MilesToPixels( child.Coor.Y );

        float xradius = MilesToPixels( range );

        canvas.DrawCircle( xcenter, ycenter, xradius, _radar_pen[(int)arc] );
      }
    }

    /// <summary>
    /// Rebuilt when empty or on frames where _iteration%6 is 2 plus the side's value, so AAA and
    /// radar rebuilds fall on different frames. Bases join only the plain radar envelope.
    /// </summary>
    void DrawRadarEnvelopes( Canvas canvas, SideValue side, RadarArcValue arc )
    {
      if( _radar_arcs[(int)side, (int)arc].Count == 0 || ( _iteration%6 == 2 + (int)side ) )
      {
        List<Circle> circles = new List<Circle>();

        if( arc == RadarArcValue.XRadarArc )
        {
          MakeBaseCircles( circles, side, false );
        }
        MakeRadarCircles( circles, side, false, arc );
        Ark.IArcs( circles, _radar_arcs[(int)side, (int)arc] );
      }

      DrawArcs( canvas, _radar_arcs[(int)side, (int)arc], _radar_pen[(int)arc] );
    }

    /// <summary>
    /// Converts each cached arc from miles to pixels and draws it. A full circle is marked by equal
    /// start and end points. An arc whose ends map to the same pixel is skipped.
    /// </summary>
    void DrawArcs( Canvas canvas, List<Ark> arcs, Paint paint )
    {
      foreach( Ark arc in arcs )
      {
        Circle basis = arc.Basis;
        Point center = basis.Center;
        double radius = basis.Radius;
        Point start = arc.Start;
        Point end = arc.End;

        float xcenter = MilesToPixels( center.X );
        float ycenter = MilesToPixels( center.Y );
        float xleft = MilesToPixels( center.X - radius );
        float xtop = MilesToPixels( center.Y - radius );
        float xright = MilesToPixels( center.X + radius );
        float xbottom = MilesToPixels( center.Y + radius );
        float xstart = MilesToPixels( start.X );
        float ystart = MilesToPixels( start.Y );
        float xstop = MilesToPixels( end.X );
        float ystop = MilesToPixels( end.Y );

        if( start.X == end.X && start.Y == end.Y || xstart != xstop || ystart != ystop )
        { // arcs are only drawn counter clockwise
          _rect_dest.Set( xleft, xtop, xright, xbottom );
          float start_angle = (float)( 180*Math.Atan2( ystart - ycenter, xstart - xcenter )/Math.PI );
          float stop_angle = (float)( 180*Math.Atan2( ystop - ycenter, xstop - xcenter )/Math.PI );
          // Equal start and end angles mean a full turn. A negative sweep is wrapped by adding
          // FullTurn, so the sweep always runs from stop_angle to start_angle.
          float angle = start_angle == stop_angle ? FullTurn : start_angle - stop_angle;
          // Example: start 30 and stop 300 give -270, wrapped to 90, so the arc runs from 300 to
          // 390 (30 degrees).
          if( angle < 0 ) angle += FullTurn;
          _weapon_pen.StrokeWidth = Scale > 1.0F ? 1 : (int)(1/Scale + 0.5);
          canvas.DrawArc( _rect_dest, stop_angle, angle, false, paint );
        }
      }
    }

    /// <summary>
    /// Builds circles in miles for one side. is_aaa selects gun range and leaves out suppressed
    /// sites and sites with no AAA range. Otherwise sites are filtered by is_sam, sites flagged
    /// radar-out or AI-dormant are left out, and the stealth-scaled missile range is used.
    /// </summary>
    void MakeSMCircles( List<Circle> circles, SideValue side, bool is_sam, bool is_aaa )
    {
      foreach( SMSite site in _scenario.SMSites )
      {
        if( site.Side != side ) continue;
        if( !is_aaa && site.IsSAM() != is_sam ) continue;
        if( !_scenario.VisibleSM( site ) ) continue;
        if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) ) continue;
        if( is_aaa && site.AAARange() == 0 ) continue;
        if( is_aaa && site.HasFlag( SMSite.XSMSuppressed ) ) continue;
        if( !is_aaa && site.HasFlag( SMSite.XSMRadarOut + SMSite.XSMAIDormant ) ) continue;
        double x_center = site.Coor.X;
        double y_center = site.Coor.Y;
        double radius = is_aaa ? site.AAARange() : StealthRange( site.MaxRange(), site.HasXFlag( SMSite.XXSMVHF ) );
        Point center = new Point( x_center, y_center );

        Circle circle = new Circle( center, radius );

        circles.Add( circle );
      }
    }

    /// <summary>
    /// Shrinks a detection or engagement range for the selected airborne unit's stealth. It returns
    /// the range unchanged when nothing is selected or the selection is a surface unit. Example:
    /// range 40 and stealth 0.25 give 30 by the plain rule. VHF sites use Misc.VHFScale instead.
    /// </summary>
    double StealthRange( double range, bool is_vhf = false )
    {
      Counter counter = _sel_counter;
      if( counter == null || Counter.IsSurface(counter) )
      {
        return range;
      }
      double stealth = counter.Stealth();

      if( is_vhf )
      {
        return range*Misc.VHFScale( stealth );
      }
      else
      {
        return range*( 1 - stealth );
      }
    }

    /// <summary>
    /// is_aaa picks gun range and leaves out suppressed bases or bases with no gun range. Otherwise
    /// it uses stealth-scaled radar range.
    /// </summary>
    void MakeBaseCircles( List<Circle> circles, SideValue side, bool is_aaa )
    {
      foreach( AirBase child in _scenario.AirBases )
      {
        if( child.Side != side || !_scenario.VisibleAirBase( child )
            || child.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        if( is_aaa && child.AAARange() == 0 ) continue;
        if( is_aaa && child.HasFlag( AirBase.XBaseSuppressed ) ) continue;
        double x_center = child.Coor.X;
        double y_center = child.Coor.Y;
        double radius = is_aaa ? child.AAARange() : StealthRange( child.Range(), false );
        Point center = new Point( x_center, y_center );
        Circle circle = new Circle( center, radius );
        circles.Add( circle );
      }
    }

    /// <summary>
    /// Sites of a fog-of-war side are included only when they pass either HasFlag check. Suppressed
    /// sites are always left out, and the radius is the site's Range().
    /// </summary>
    void MakeAAACircles( List<Circle> circles, SideValue side )
    {
      foreach( AAASite child in _scenario.AAASites )
      {
        if( child.Side != side || _scenario.IsFOW( side ) && !child.HasFlag( AAASite.XAAAReconned+AAASite.XAAASpotted )
            && !child.HasFlag( AAASite.XAAASpotted ) )
        {
          continue;
        }
        if( child.HasFlag( AAASite.XAAASuppressed ) ) continue;
        double x_center = child.Coor.X;
        double y_center = child.Coor.Y;
        double radius = child.Range();
        Point center = new Point( x_center, y_center );
        Circle circle = new Circle( center, radius );
        circles.Add( circle );
      }
    }

    /// <summary>
    /// Targets add gun circles unless they are not visible, are a fog-of-war phantom, have no AAA
    /// range, or carry a suppressed or picked-up flag.
    /// </summary>
    void MakeTargetCircles( List<Circle> circles, SideValue side )
    {
      foreach( Target child in _scenario.Targets )
      {
        if( child.Side != side || !_scenario.VisibleTarget(child) )
        {
          continue;
        }
        if( child.HasFlagTS( Target.XTargetPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        if( child.AAARange() == 0 ) continue;
        if( child.HasFlag( Target.XTargetSuppressed+Target.XTargetPickedUp ) ) continue;
        double x_center = child.Coor.X;
        double y_center = child.Coor.Y;
        double radius = child.AAARange();
        Point center = new Point( x_center, y_center );
        Circle circle = new Circle( center, radius );
        circles.Add( circle );
      }
    }

    /// <summary>
    /// Range is computed before the side and visibility checks because both branches below need it.
    /// Non-AAA circles with zero stealth-scaled range are dropped, and the arc-kind filter works as
    /// in DrawRadarSiteRange.
    /// </summary>
    void MakeRadarCircles( List<Circle> circles, SideValue side, bool is_aaa, RadarArcValue arc )
    {
      foreach( RadarSite child in _scenario.RadarSites )
      {
        bool is_vhf = child.HasFlag( RadarSite.XRadarVHF );
        double range = StealthRange( child.Range(), is_vhf );
        if( child.Side != side || !_scenario.VisibleRadarSite( child ) )
        {
          continue;
        }
        if( child.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        if( is_aaa && child.AAARange() == 0 ) continue;
        if( is_aaa && child.HasFlag( RadarSite.XRadarSuppressed ) ) continue;
        if( !is_aaa && range == 0 ) continue;
        if( ( arc == RadarArcValue.XELINTArc ) != child.HasFlag( RadarSite.XRadarELINT )
          || ( arc == RadarArcValue.XOTHArc ) != child.HasFlag( RadarSite.XRadarOTH ) )
        {
          continue;
        }
        double x_center = child.Coor.X;
        double y_center = child.Coor.Y;
        double radius = is_aaa ? child.AAARange() : range;
        Point center = new Point( x_center, y_center );
        Circle circle = new Circle( center, radius );
        circles.Add( circle );
      }
    }

    /// <summary>
    /// Command nodes only ever add gun circles, since this method has no radar branch.
    /// </summary>
    void MakeCommandCircles( List<Circle> circles, SideValue side )
    {
      foreach( CommandNode child in _scenario.CommandNodes )
      {
        if( child.Side != side || !_scenario.VisibleCommandNode( child ) )
        {
          continue;
        }
        if( child.HasFlagTS( CommandNode.XNodePhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        if( child.AAARange() == 0 ) continue;
        if( child.HasFlag( CommandNode.XNodeSuppressed ) ) continue;
        double x_center = child.Coor.X;
        double y_center = child.Coor.Y;
        double radius = child.AAARange();
        Point center = new Point( x_center, y_center );
        Circle circle = new Circle( center, radius );
        circles.Add( circle );
      }
    }

    void DrawSMSites( Canvas canvas )
    {
      foreach( SMSite site in _scenario.SMSites )
      {
        SideValue side = site.Side;

        if( !_scenario.VisibleSM( site ) )
        {
          continue;
        }

        if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) )
        {
          DrawSMSite( canvas, site, site.False );
        }
        else
        {
          DrawSMSite( canvas, site, site.Coor );
        }
      }
    }

    void DrawSMSite( Canvas canvas, SMSite sm_site, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawSMSite( canvas, sm_site, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// The icon depends on platform first (submarine, ship, mobile, fixed), then on role. Non-SAM
    /// uses the SSM icon; otherwise inactive, then auto-fire, then active. Example: an auto-firing
    /// SAM on a ship shows XShipAutoOffset.
    /// </summary>
    void DrawSMSite( Canvas canvas, SMSite sm_site, Coordinate coor )
    {
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      if( Ordnance.IsWMD( sm_site.Weapon ) )
      {
        canvas.DrawCircle( xcoor, ycoor, XWMDRadius, _wmd_brush );
      }

      int index = XActiveOffset;

      if( sm_site.HasFlag( SMSite.XSMOnSub ) )
      { 
        index = XSubActiveOffset;
        if( !sm_site.IsSAM() ) 
        {
          index = XSubSSMOffset;
        }
        else if( sm_site.HasFlag( SMSite.XSMInactive ) ) 
        {
          index = XSubInactiveOffset;
        }
        else if( sm_site.HasAuto( SMSite.XSMAutoFire ) )
        {
          index = XSubAutoOffset;
        }
      }
      else if( sm_site.HasFlag( SMSite.XSMOnShip ) )
      {
        index = XShipActiveOffset;
        if( !sm_site.IsSAM() ) 
        {
          index = XShipSSMOffset;
        }
        else if( sm_site.HasFlag( SMSite.XSMInactive ) ) 
        {
          index = XShipInactiveOffset;
        }
        else if( sm_site.HasAuto( SMSite.XSMAutoFire ) )
        {
          index = XShipAutoOffset;
        }
      }
      else if( sm_site.HasFlag( SMSite.XSMIsMobile ) )
      {
        index = XMobActiveOffset;
        if( !sm_site.IsSAM() ) 
        {
          index = XMobSSMOffset;
        }
        else if( sm_site.HasFlag( SMSite.XSMInactive ) ) 
        {
          index = XMobInactiveOffset;
        }
        else if( sm_site.HasAuto( SMSite.XSMAutoFire ) )
        {
          index = XMobAutoOffset;
        }
      }
      else if( !sm_site.IsSAM() )
      {
        index = XSSMOffset;
      }
      else if( sm_site.HasFlag( SMSite.XSMInactive ) )
      {
        index = XInactiveOffset;
      }
      else if( sm_site.HasAuto( SMSite.XSMAutoFire ) )
      {
        index = XAutoOffset;
      }

      DrawIcon( canvas, index );

      if( sm_site.Status == 0 )
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( sm_site.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( sm_site.Side ) );

      // Unlike bases, an inactive site also gets the disabled or blocked icon, the same as a
      // cyber-disrupted one.
      if( sm_site.HasFlag( SMSite.XSMInactive + SMSite.XSMIsCYDIS1 ) || sm_site.HasFlagTS( SMSite.XSMIsCYDIS2 ) )
      {
        if( sm_site.HasFlag( SMSite.XSMIsCYDEF ) )
        {
          DrawIcon( canvas, XCyberBlkOffset );
        }
        else
        {
          DrawIcon( canvas, XCyberDisOffset );
        }
      }
      else if( sm_site.HasFlag( SMSite.XSMIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( sm_site.HasFlag( SMSite.XSMIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( sm_site.HasFlag( SMSite.XSMIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( sm_site.HasFlag( SMSite.XSMIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }

      if( sm_site.HasFlag( SMSite.XSMRadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( sm_site.HasXFlag( SMSite.XXSMChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( sm_site.HasXFlag( SMSite.XXSMEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( sm_site.HasFlag( SMSite.XSMEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
    }

    /// <summary>
    /// Same visibility and phantom rules as the other site passes.
    /// </summary>
    void DrawRadarSites( Canvas canvas )
    {
      foreach( RadarSite site in _scenario.RadarSites )
      {
        SideValue side = site.Side;

        if( !_scenario.VisibleRadarSite( site ) )
        {
          continue;
        }

        if( site.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
        {
          DrawRadarSite( canvas, site, site.False );
        }
        else
        {
          DrawRadarSite( canvas, site, site.Coor );
        }
      }
    }

    void DrawRadarSite( Canvas canvas, RadarSite radar_site, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawRadarSite( canvas, radar_site, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Ship-borne radars reuse the ship auto-fire icon, and mobile radars have their own. Being
    /// switched off shows the disabled or blocked cyber icon, as an inactive SM site does.
    /// </summary>
    void DrawRadarSite( Canvas canvas, RadarSite radar_site, Coordinate coor )
    {
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      int index = XRadarOffset;

      if( radar_site.HasFlag( RadarSite.XRadarOnShip ) )
      {
        index = XShipAutoOffset;
      }
      else if( radar_site.HasFlag( RadarSite.XRadarIsMobile ) )
      {
        index = XMobRadarOffset;
      }
      DrawIcon( canvas, index );

      if( radar_site.Status == 0 )
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( radar_site.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( radar_site.Side ) );

      if( radar_site.HasFlag( RadarSite.XRadarOff + RadarSite.XRadarIsCYDIS1 ) || radar_site.HasFlagTS( RadarSite.XRadarIsCYDIS ) )
      {
        if( radar_site.HasFlag( RadarSite.XRadarIsCYDEF ) )
        {
          DrawIcon( canvas, XCyberBlkOffset );
        }
        else
        {
          DrawIcon( canvas, XCyberDisOffset );
        }
      }
      else if( radar_site.HasFlag( RadarSite.XRadarIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( radar_site.HasFlag( RadarSite.XRadarIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( radar_site.HasFlag( RadarSite.XRadarIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( radar_site.HasFlag( RadarSite.XRadarIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }

      if( radar_site.HasFlag( RadarSite.XRadarRadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( radar_site.HasFlag( RadarSite.XRadarChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( radar_site.HasFlag( RadarSite.XRadarEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( radar_site.HasFlag( RadarSite.XRadarEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
    }

    /// <summary>
    /// AAA sites of a fog-of-war side are drawn only once spotted. They have no phantom positions.
    /// </summary>
    void DrawAAASites( Canvas canvas )
    {
      foreach( AAASite site in _scenario.AAASites )
      {
        SideValue side = site.Side;

        if( _scenario.IsFOW( side ) && !site.HasFlag( AAASite.XAAASpotted ) )
        {
          continue;
        }

        DrawAAASite( canvas, site );
      }
    }

    /// <summary>
    /// The AAA icon gets the usual smoke, cyber and damage overlays. Only the first disruption flag
    /// counts here.
    /// </summary>
    void DrawAAASite( Canvas canvas, AAASite aaa_site )
    {
      float xcoor = MilesToPixels( aaa_site.Coor.X );
      float ycoor = MilesToPixels( aaa_site.Coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      DrawIcon( canvas, XAAAOffset );

      if( aaa_site.Status == 0 )
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( aaa_site.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( aaa_site.Side ) );

      if( aaa_site.HasFlag( AAASite.XAAAIsCYDIS1 ) && aaa_site.HasFlag( AAASite.XAAAIsCYDEF ) )
      {
        DrawIcon( canvas, XCyberBlkOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAIsCYDIS1 ) )
      {
        DrawIcon( canvas, XCyberDisOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }

      if( aaa_site.HasFlag( AAASite.XAAARadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( aaa_site.HasFlag( AAASite.XAAAChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( aaa_site.HasFlag( AAASite.XAAAEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( aaa_site.HasFlag( AAASite.XAAAEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
    }

    /// <summary>
    /// Phantom nodes of a fog-of-war side are drawn at their False positions.
    /// </summary>
    void DrawCommandNodes( Canvas canvas )
    {
      foreach( CommandNode site in _scenario.CommandNodes )
      {
        SideValue side = site.Side;

        if( !_scenario.VisibleCommandNode( site ) )
        {
          continue;
        }

        if( site.HasFlagTS( CommandNode.XNodePhantom ) && _scenario.IsFOW( side ) )
        {
          DrawCommandNode( canvas, site, site.False );
        }
        else
        {
          DrawCommandNode( canvas, site, site.Coor );
        }
      }
    }

    void DrawCommandNode( Canvas canvas, CommandNode command_node, List<Coordinate> list )
    {
      try
      {
        for( int i = 0; i < list.Count; ++i ) // tuple 
        {
          Coordinate coor = list[i];
          DrawCommandNode( canvas, command_node, coor );
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Any of the three disruption flags shows the disabled icon, or the blocked icon if the node
    /// is also defended.
    /// </summary>
    void DrawCommandNode( Canvas canvas, CommandNode command_node, Coordinate coor )
    {
      float xcoor = MilesToPixels( coor.X );
      float ycoor = MilesToPixels( coor.Y );
      _icon_dest.Set( xcoor - XIconSize/2, ycoor - XIconSize/2, xcoor + XIconSize/2, ycoor + XIconSize/2 );

      DrawIcon( canvas, XCommandOffset );

      if( command_node.Status == 0 )
      {
        DrawIcon( canvas, XSmokingOffset );
      }

      bool is_fow = _scenario.IsFOW( command_node.Side );
      bool is_opp = _scenario.IsFOW( Misc.OtherSide( command_node.Side ) );

      if( command_node.HasFlag( CommandNode.XNodeIsCYDIS1 + CommandNode.XNodeIsCYDIS2 ) 
        || command_node.HasFlagTS( CommandNode.XNodeIsCYDIS4 ) )
      {
        if( command_node.HasFlag( CommandNode.XNodeIsCYDEF ) )
        {
          DrawIcon( canvas, XCyberBlkOffset );
        }
        else
        {
          DrawIcon( canvas, XCyberDisOffset );
        }
      }
      else if( command_node.HasFlag( CommandNode.XNodeIsCYSPO ) && !is_opp )
      {
        DrawIcon( canvas, XCyberSpoOffset );
      }
      else if( command_node.HasFlag( CommandNode.XNodeIsCYDEF ) && !is_fow )
      {
        DrawIcon( canvas, XCyberDefOffset );
      }
      else if( command_node.HasFlag( CommandNode.XNodeIsCYPRB ) && !is_opp )
      {
        DrawIcon( canvas, XCyberPrbOffset );
      }
      else if( command_node.HasFlag( CommandNode.XNodeIsCYREC ) && !is_opp )
      {
        DrawIcon( canvas, XCyberRecOffset );
      }

      if( command_node.HasFlag( CommandNode.XNodeRadiation ) )
      {
        DrawIcon( canvas, XNuclearOffset );
      }
      if( command_node.HasFlag( CommandNode.XNodeChemical ) )
      {
        DrawIcon( canvas, XChemicalOffset );
      }
      if( command_node.HasFlag( CommandNode.XNodeEMDamage ) )
      {
        DrawIcon( canvas, XEMDamageOffset );
      }
      else if( command_node.HasFlag( CommandNode.XNodeEMPulse ) )
      {
        DrawIcon( canvas, XEMPulseOffset );
      }
    }
    /// <summary>
    /// The separate gun rings below are drawn when envelopes are off. Each skips sources with no
    /// gun range, hidden sources, fog-of-war phantoms and suppressed sources, and draws one grey
    /// ring.
    /// </summary>
    void DrawRadarSiteAAARange( Canvas canvas )
    {
      foreach( RadarSite site in _scenario.RadarSites )
      {
        SideValue side = site.Side;

        if( site.AAARange() == 0 || !_scenario.VisibleRadarSite( site ) )
        {
          continue;
        }
        if( site.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        if( site.HasFlag( RadarSite.XRadarSuppressed ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );
        float xradius = MilesToPixels( site.AAARange() );

        canvas.DrawCircle( x_center, y_center, xradius, _aaa_pen );
      }
    }

    void DrawCommandNodeAAARange( Canvas canvas )
    {
      foreach( CommandNode site in _scenario.CommandNodes )
      {
        SideValue side = site.Side;

        if( site.AAARange() == 0 || !_scenario.VisibleCommandNode( site ) )
        {
          continue;
        }
        if( site.HasFlagTS( CommandNode.XNodePhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        if( site.HasFlag( CommandNode.XNodeSuppressed ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );
        float xradius = MilesToPixels( site.AAARange() );

        canvas.DrawCircle( x_center, y_center, xradius, _aaa_pen );
      }
    }

    void DrawSMSiteAAARange( Canvas canvas )
    {
      foreach( SMSite site in _scenario.SMSites )
      {
        SideValue side = site.Side;
        if( site.AAARange() == 0 || !_scenario.VisibleSM( site ) )
        {
          continue;
        }
        if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        if( site.HasFlag( SMSite.XSMSuppressed ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );
        float xradius = MilesToPixels( site.AAARange() );

        canvas.DrawCircle( x_center, y_center, xradius, _aaa_pen );
      }
    }

    void DrawAAASiteRange( Canvas canvas )
    {
      foreach( AAASite site in _scenario.AAASites )
      {
        SideValue side = site.Side;

        if( _scenario.IsFOW( side ) && !site.HasFlag( AAASite.XAAAReconned+AAASite.XAAASpotted )
          && !site.HasFlag( AAASite.XAAASpotted ) )
        {
          continue;
        }
        if( site.HasFlag( AAASite.XAAASuppressed ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );
        float x_radius = MilesToPixels( site.Range() );

        canvas.DrawCircle( x_center, y_center, x_radius, _aaa_pen );
      }
    }

    void DrawTargetAAARange( Canvas canvas )
    {
      foreach( Target site in _scenario.Targets )
      {
        SideValue side = site.Side;
        if( !_scenario.VisibleTarget( site ) )
        {
          continue;
        }
        if( site.HasFlagTS( Target.XTargetPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        if( site.AAARange() == 0 || site.HasFlag( Target.XTargetSuppressed+Target.XTargetPickedUp ) )
        {
          continue;
        }

        float x_center = MilesToPixels( site.Coor.X );
        float y_center = MilesToPixels( site.Coor.Y );
        float xradius = MilesToPixels( site.AAARange() );

        canvas.DrawCircle( x_center, y_center, xradius, _aaa_pen );
      }
    }

    void DrawBaseAAARange( Canvas canvas )
    {
      foreach( AirBase child in _scenario.AirBases )
      {
        SideValue side = child.Side;

        if( !_scenario.VisibleAirBase( child ) 
          || child.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }

        float xcenter = MilesToPixels( child.Coor.X );
        float ycenter = MilesToPixels( child.Coor.Y );

        if( child.AAARange() != 0 )
        {
          float xradius = MilesToPixels( child.AAARange() );
          canvas.DrawCircle( xcenter, ycenter, xradius, _aaa_pen );
        }
      }
    }

    /// <summary>
    /// Zones with no side, or of a fog-of-war side, are not drawn.
    /// </summary>
    void DrawFZone( Canvas canvas )
    {
      if( _is_zone )
      {
        foreach( FlyZone zone in _scenario.Zones )
        {
          DrawFZone( canvas, zone );
        }
      }
    }

    /// <summary>
    /// Chooses the fill: the side's translucent grey by default, light tint for spray zones, and
    /// the stroke-only brush for ISR and human zones. The side's outline pen is drawn over it.
    /// </summary>
    void DrawFZone( Canvas canvas, FlyZone zone )
    {
      SideValue side = zone.Side;
      if( side == SideValue.XNoSide || _scenario.IsFOW( side ) )
      {
        return; 
      }

      Paint paint = _zone_brush[(int)side];

      switch( zone.Value )
      {
        case ZoneValue.XSprayZone:
          paint = _spray_brush[(int)side];
          break;
        case ZoneValue.XISRZone:
        case ZoneValue.XHumanZone:
          paint = _null_brush[(int)side];
          break;
      }

      if( zone.IsCircle() )
      {
        DrawCircleFZ( canvas, (CircleFZ)zone, paint );
      }
      else
      {
        DrawPolygonFZ( canvas, (PolygonFZ)zone, paint );
      }
    }

    void DrawCircleFZ( Canvas canvas, CircleFZ zone, Paint paint )
    {
      SideValue side = zone.Side;
      Coordinate center = zone.Center();
      double dradius = zone.Radius();
      float xcenter = MilesToPixels( center.X );
      float ycenter = MilesToPixels( center.Y );
      float xradius = MilesToPixels( dradius );

      canvas.DrawCircle( xcenter, ycenter, xradius, paint );
      canvas.DrawCircle( xcenter, ycenter, xradius, _zone_pen[(int)side] );
    }

    /// <summary>
    /// Builds the path from the vertices in order. The fill pass closes the shape on its own.
    /// </summary>
    void DrawPolygonFZ( Canvas canvas, PolygonFZ zone, Paint paint )
    {
      SideValue side = zone.Side;
      int size = zone.Vertices().Count;
      int i = 0;
      _polygon.Reset();
      foreach( Coordinate child in zone.Vertices() )
      {
        float xcoor = MilesToPixels( child.X );
        float ycoor = MilesToPixels( child.Y );

        if( i == 0 ) 
          _polygon.MoveTo( xcoor, ycoor );
        else
          _polygon.LineTo( xcoor, ycoor );
        i++;
      }
      canvas.DrawPath( _polygon, paint );
      canvas.DrawPath( _polygon, _zone_pen[(int)side] );
    }

    /// <summary>
    /// Jamming wedges belong to the radar layer and appear only while IsRadar is on.
    /// </summary>
    void DrawJammingRange( Canvas canvas )
    {
      if( _is_radar )
      {
        DrawJammingSMSites( canvas );
        DrawJammingRadarSites( canvas );
      }
    }

    /// <summary>
    /// Refreshes one site's wedge list, then draws the stored wedges for every visible, non-phantom
    /// SAM site. Wedges for other sites stay as they were last built.
    /// </summary>
    void DrawJammingSMSites( Canvas canvas )
    {
      MakeSMPie();

      // i starts at -1 and is incremented before any skip, so it stays equal to the site's
      // position in SMSites, which indexes _sm_pie.
      int i = -1;
      foreach( SMSite site in _scenario.SMSites )
      {
        i++;
        SideValue side = site.Side;
        if( !_scenario.VisibleSM( site ) || !site.IsSAM() )
        {
          continue;
        }
        if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        double range = StealthRange( site.MaxRange(), site.HasXFlag( SMSite.XXSMVHF ) );
        DrawJammingRange( canvas, site.Coor, range, _sm_pie[i] );
      }
    }

    void DrawJammingRadarSites( Canvas canvas )
    {
      MakeRadarPie();
      int i = -1;
      foreach( RadarSite site in _scenario.RadarSites )
      {
        i++;
        bool is_vhf = site.HasFlag( RadarSite.XRadarVHF );
        double range = StealthRange( site.Range(), is_vhf );
        SideValue side = site.Side;
        if( !_scenario.VisibleRadarSite( site ) )
        {
          continue;
        }
        if( site.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
        {
          continue;
        }
        DrawJammingRange( canvas, site.Coor, range, _radar_pie[i] );
      }
    }

    /// <summary>
    /// Round robin: one site per frame, chosen by _iteration%size. Non-SAM sites are not rebuilt.
    /// Errors, such as a site list that has grown past the pie array, are swallowed.
    /// </summary>
    void MakeSMPie()
    {
      int size  = _scenario.SMSites.Count;
      if( size == 0 )
      {
        return;
      }
      int idx = _iteration % size;

      try
      {
        SMSite site = _scenario.SMSites[idx];

        if( !site.IsSAM() )
        {
          return;
        }

        MakePie( ref _sm_pie[idx], site.Coor, site.Side );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Same round robin over radar sites, without the SAM filter.
    /// </summary>
    void MakeRadarPie()
    {
      int size  = _scenario.RadarSites.Count;
      if( size == 0 )
      {
        return;
      }
      int idx = _iteration % size;

      try
      {
        RadarSite site = _scenario.RadarSites[idx];
        MakePie( ref _radar_pie[idx], site.Coor, site.Side );
      }
      catch
      {
      }
    }

    /// <summary>
    /// Clears the list and adds one wedge for each airborne enemy jammer that CanJam and that
    /// InSecondarySector finds in range of the site. Each wedge stores the jammer's position and
    /// the BurnThrough fraction.
    /// </summary>
    void MakePie( ref List<JPie> list_pie, Coordinate site_coor, SideValue side )
    {
      double site_x = site_coor.X;
      double site_y = site_coor.Y;

      list_pie.Clear();

      foreach( Counter counter in _scenario.Counters )
      {
        UnitItem unit = counter.Unit;
        Aircraft plane = unit.Base;
        double counter_x = counter.Coor.X;
        double counter_y = counter.Coor.Y;
        double secondary = counter.Secondary();
        if( counter.HasFlag( Counter.XOffMap + Counter.XInHangar + Counter.XOnGround ) || !counter.CanJam() 
            || unit.Side == side || !_scenario.InSecondarySector( counter, site_coor ) )
        {
          continue;
        }

        double angle = 180*Math.Atan2( site_y - counter_y, site_x - counter_x )/Math.PI; 
        double fraction = _scenario.BurnThrough( counter, site_coor );
        JPie pie = new JPie( counter.Coor, fraction );
        list_pie.Add( pie );
      }
    }

    /// <summary>
    /// Draws one wedge per stored jammer on the site's ring, with JamAngle as the half-width and
    /// the burn-through distance as the inner radius. Example: fraction 0.4 on a 100 px ring starts
    /// the wedge edges 40 px from the site.
    /// </summary>
    void DrawJammingRange( Canvas canvas, Coordinate site_coor, double site_range, List<JPie> list_pie )
    {
      double site_x = site_coor.X;
      double site_y = site_coor.Y;
      float xsite = MilesToPixels( site_x );
      float ysite = MilesToPixels( site_y );
      float site_radius = MilesToPixels( site_range );

      foreach( JPie pie in list_pie )
      {
        Coordinate coor = pie.Coor;
        double fraction = pie.Fraction;
        double jammer_x = coor.X;
        double jammer_y = coor.Y;
        // Atan2 gives the bearing from the jammer to the site. Subtracting 90 here, and again
        // inside DrawPie, turns it by 180 degrees, so the wedge opens from the site toward the
        // jammer. Example: a jammer due east gives 180-90 = 90, and DrawPie centers the wedge on
        // 0, pointing east.
        double angle = 180*Math.Atan2( site_y - jammer_y, site_x - jammer_x )/Math.PI - Perpendicular;

        DrawPie( canvas, xsite, ysite, site_radius, angle, _scenario.Parameter.JamAngle, (int)(fraction*site_radius) );
      }
    }

    /// <summary>
    /// The jamming form of DrawPie. It draws two radial edges from min_radius to radius, 0.5 added
    /// for rounding, as separate subpaths, then arcs across the wedge at radius and at min_radius.
    /// If both outer ends round to the same pixel the arcs are left out, and a half-angle of 180 or
    /// more gives a full circle.
    /// </summary>
    void DrawPie( Canvas canvas, float x_center, float y_center, float radius, double direction, double angle, int min_radius )
    {
      if( radius == 0 )
      {
        return;
      }

      if( angle < Supplementary )
      {
        _polygon.Reset();
        double site_angle = Math.PI*( direction + angle - Perpendicular )/180;

        float xstart = (float)( x_center + min_radius*Math.Cos( site_angle ) + 0.5 );
        float ystart = (float)( y_center + min_radius*Math.Sin( site_angle ) + 0.5 );

        _polygon.MoveTo( xstart, ystart );

        float xstop = (float)( x_center + radius*Math.Cos( site_angle ) + 0.5 );
        float ystop = (float)( y_center + radius*Math.Sin( site_angle ) + 0.5 );

        _polygon.LineTo( xstop, ystop );

        float xfirst = xstop;
        float yfirst = ystop;

        site_angle = Math.PI*( direction - angle - Perpendicular )/180;

        xstart = (float)( x_center + min_radius*Math.Cos( site_angle ) + 0.5 );
        ystart = (float)( y_center + min_radius*Math.Sin( site_angle ) + 0.5 );
        _polygon.MoveTo( xstart, ystart );

        xstop = (float)( x_center + radius*Math.Cos( site_angle ) + 0.5 );
        ystop = (float)( y_center + radius*Math.Sin( site_angle ) + 0.5 );

        _polygon.LineTo( xstop, ystop );

        canvas.DrawPath( _polygon, _conceal_pen );
        //bottom of jamming pie wedge has now been drawn

        //top of jamming pie wedge
        if( xfirst == xstop && yfirst == ystop )
          return;

        _rect_dest.Set( x_center - radius, y_center - radius, x_center + radius, y_center + radius );
        float start_angle = (float)( direction - angle - Perpendicular );
        float end_angle = (float)( 2*angle );
        canvas.DrawArc( _rect_dest, start_angle, end_angle, false, _conceal_pen );
        if( min_radius != 0 )
        {
          _rect_dest.Set( x_center - min_radius, y_center - min_radius, x_center + min_radius, y_center + min_radius );
          canvas.DrawArc( _rect_dest, start_angle, end_angle, false, _conceal_pen );
        }

      }
      else
      {
        canvas.DrawCircle( x_center, y_center, radius, _conceal_pen );
      }
    }

    /// <summary>
    /// Drawn in screen space near the bottom-right corner at double the bitmap size. When
    /// MajorDefeat equals MajorVictory there is no gauge. The fill runs from the frame's left edge
    /// and grows with the distance of the points from the middle between the two minor thresholds.
    /// </summary>
    void DrawVictory( Canvas canvas )
    {
      if( _scenario.MajorDefeat == _scenario.MajorVictory )
      {// hidden or no victory condition
        return;
      }

      canvas.Save();
      NominalCanvas( canvas );
      //draw outline
      int victory_w = _victory[0].Width;
      int victory_h = _victory[0].Height;
      int flag_w = _flag[0].Width;
      int flag_h = _flag[1].Height;
      _rect_src.Set( 0, 0, victory_w, victory_h );
      float xcoor = Width - 2*victory_w - 2*flag_w/2;
      float ycoor = Height - 6*victory_h/2;
      _rect_dest.Set( xcoor, ycoor, xcoor+2*victory_w, ycoor + 2*victory_h); 
      canvas.DrawBitmap( _victory[0], _rect_src, _rect_dest, null );

      // Victory points are fetched only every 10 frames, so between refreshes the gauge
      // shows the value from the last fetch.
      if( _iteration%10 == 0 )
      {
        _points = _scenario.VPoints();
      }

      int max_defeat = _scenario.MajorDefeat;
      int low_defeat = _scenario.MinorDefeat;
      int low_victory = _scenario.MinorVictory;
      int max_victory = _scenario.MajorVictory;
      // Example: with thresholds -100/-20/20/100, middle is 0. Points -50 give a side B fill of
      // 2*(w*50)/100 = w pixels, half of the 2w frame. Points 25 give a side A fill of 2*w*25/100
      // = w/2. Points of exactly 0 draw no fill.
      int middle = ( low_defeat + low_victory )/2;

      _rect_src.Set( 0, 0, flag_w, flag_h );

      if( _points < max_defeat ) // maximum defeat
      {
        canvas.DrawBitmap( _victory[2], _rect_src, _rect_dest, null ); //full left red
      }
      else if( _points < middle ) // minor defeat
      {
        int diff = 2*( victory_w*( middle - _points ) )/( middle - max_defeat );
        _rect_dest.Set( xcoor, ycoor, xcoor+diff, ycoor + 2*victory_h); 
        canvas.DrawBitmap( _victory[2], _rect_src, _rect_dest, null ); //mostly right red
      }
      else if( _points > max_victory ) // maximum victory
      {
        canvas.DrawBitmap( _victory[1], _rect_src, _rect_dest, null ); // full right blue
      }
      else if( _points > middle ) // minor victory
      {
        int diff = 2*victory_w*(_points - middle )/( max_victory - middle );
        _rect_dest.Set( xcoor, ycoor, xcoor+diff, ycoor + 2*victory_h); 
        canvas.DrawBitmap( _victory[1], _rect_src, _rect_dest, null ); // mostly left blue
      }

      float xflag = Width - 2*victory_w - 14*flag_w/4;

      _rect_dest.Set( xflag, ycoor, xflag+2*flag_w, ycoor + 2*flag_h );

      // Flags: side B leads below both minor thresholds, side A leads at or above the minor
      // victory, and between them no flag is drawn.
      if( _points < low_defeat && _points < low_victory )
      {
        canvas.DrawBitmap( _flag[(int)SideValue.XSideB], _rect_src, _rect_dest, null ); // B leading
      }
      else if( _points >= low_victory && _points > low_defeat )
      {
        canvas.DrawBitmap( _flag[(int)SideValue.XSideA], _rect_src, _rect_dest, null ); // A leading
      }

      canvas.Restore();
    }

		/// <summary>
		/// Site and base labels show when names or status are on. Each group then also needs its
		/// own name flag.
		/// </summary>
		void DrawNames( Canvas canvas )
		{
			if( IsNames || IsStatus )
			{
				DrawBaseNames( canvas );
				DrawTargetNames( canvas );
				DrawSMSiteNames( canvas );
				DrawAAASiteNames( canvas );
				DrawRadarNames( canvas );
				DrawCommandNames( canvas );
			}
		}

		/// <summary>
		/// Unit type labels follow the outline visibility rules. Land units get none.
		/// </summary>
		void DrawUnitNames( Canvas canvas )
		{
			if( IsNames && HasNameFlag( XUnitNames ) )
			{
				foreach( Counter counter in _scenario.Counters )
				{
					if( counter.HasFlag( Counter.XOffMap ) ) continue;

					SideValue side = counter.Unit.Side;
					if( counter.HasXFlagTS( Counter.XXPhantom ) && _scenario.IsFOW( side ) ) continue;
					if( !_scenario.KnownFlight( counter ) ) continue;
					Aircraft plane = counter.Unit.Base;
					if( plane.IsLand() )
					{
						continue;
					}

					DrawName( canvas, plane.Notation, counter.Coor, Color.Rgb( 255, 255, 255 ) );
				}
			}
		}

		/// <summary>
		/// Status mode draws base damage and counts. Hangar totals are refreshed for one base per
		/// frame, the one at idx == _iteration%size, so a list of 10 bases renews each total every
		/// tenth frame.
		/// </summary>
		void DrawBaseNames( Canvas canvas )
		{
			if( HasNameFlag( XBaseNames ) )
			{
				int size = _scenario.AirBases.Count;
				int idx = -1;
				foreach( AirBase air_base in _scenario.AirBases )
				{
					idx++;
					SideValue side = air_base.Side;

					if( !_scenario.VisibleAirBase( air_base ) )
					{
						continue;
					}

					if( air_base.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) )
					{
						continue;
					}

					if( IsStatus )
					{
						if( _iteration%size == idx )
						{
							_tih[idx] = _scenario.TotalAtHangar( air_base.Coor );
						}
						
						DrawBaseStatus( canvas, air_base, idx ); // A3 if not FOW else just Name
					}
					else
					{
						DrawName( canvas, air_base.Name, air_base.Coor, Color.Rgb( 0, 235, 0 ) ); 
					}
				}
			}
		}

		/// <summary>
		/// Fills the hangar cache at Startup so status labels have numbers before the round robin
		/// reaches each base. Hidden bases keep -1, which shows as "??".
		/// </summary>
		void InitTIH()
		{
			int size = _scenario.AirBases.Count;
			_tih = new int[size];
			for( int i = 0; i < size; i++ ) _tih[i] = -1;
			int idx = -1;
			foreach( AirBase air_base in _scenario.AirBases )
			{
				++idx;
				SideValue side = air_base.Side;
				if( !_scenario.VisibleAirBase( air_base ) ) continue;
				if( air_base.HasFlagTS( AirBase.XBasePhantom ) && _scenario.IsFOW( side ) ) continue;
				_tih[idx] = _scenario.TotalAtHangar( air_base.Coor );
			}
		}

		/// <summary>
		/// Draws up to three green lines stepped half an icon apart. A fog-of-war side shows only
		/// the runway, ramp and building percentages. Otherwise the text starts a quarter icon
		/// higher, then adds aircraft over capacity and, if there is anything to report,
		/// passengers, medical care and construction.
		/// </summary>
		void DrawBaseStatus( Canvas canvas, AirBase air_base, int idx )
		{
			_builder.Clear();

			SideValue side = air_base.Side;
			double xcoor = air_base.Coor.X;
			double ycoor = air_base.Coor.Y;
			double diff = PixelsToMiles( XHalfIcon );

			if( !_scenario.IsFOW( side ) )
			{ // move above Xs
				ycoor -= diff/2;
			}
			Coordinate coor = Coordinate.Set( xcoor, ycoor );

			int percent_r = (int)air_base.Runway;
			int percent_p = (int)air_base.Ramp;
			int percent_b = (int)air_base.Buildings;

			_builder.AppendFormat( "{0}%R/{1}%P/{2}%B", percent_r, percent_p, percent_b );

			DrawName( canvas, _builder.ToString(), coor, Color.Rgb( 0, 235, 0 ) );
			ycoor += diff;

			if( !_scenario.IsFOW( side ) )
			{
				_builder.Clear();

				Coordinate second_coor = Coordinate.Set( xcoor, ycoor );

				// Capacity is reduced by ramp damage. Example: Capacity 20 at Ramp 75 gives 15.
				int capacity = (int)(air_base.Capacity*air_base.Ramp)/100;
				if( _tih[idx] == -1 )
					_builder.AppendFormat( "??A/{0}C", capacity );
				else
					_builder.AppendFormat( "{0}A/{1}C", _tih[idx], capacity );

				DrawName( canvas, _builder.ToString(), second_coor, Color.Rgb( 0, 235, 0 ) );
				ycoor += diff;

				int passengers = air_base.Passengers;
				int medical = air_base.TotalMedicalCare();
				int construction = air_base.TotalConstruction();

				if( passengers != 0 || medical != -1 || construction != 0 )
				{
					_builder.Clear();
					Coordinate third_coor = Coordinate.Set( xcoor, ycoor );

					_builder.AppendFormat( "{0}P/{1}M/{2}C", passengers, medical, construction );

					DrawName( canvas, _builder.ToString(), third_coor, Color.Rgb( 0, 235, 0 ) );
				}
			}
		}

		/// <summary>
		/// Only known targets are labelled. Captured crews and crash sites get fixed labels, empty
		/// civilian sites get none, and crew and civilian sites show the survivors left,
		/// Size*Status/100 (12 at 50% gives 6), in front of the name. Other sites in status mode
		/// show percent, GPS jamming and collateral.
		/// </summary>
		void DrawTargetNames( Canvas canvas )
		{
			if( HasNameFlag( XTargetNames ) )
			{
				foreach( Target site in _scenario.Targets )
				{
					SideValue side = site.Side;

					if( !_scenario.KnownTarget( site ) )
					{
						continue;
					}

					if( site.HasFlagTS( Target.XTargetPhantom ) && _scenario.IsFOW( side ) )
					{
						continue;
					}

					string name = site.Name;
					if( site.HasFlag( Target.XTargetCaptured ) )
					{
						name = MsgCapturedCrew;
					}
					else if( Target.IsEmptySite( site ) )
					{
						if( site.Asset == AssetValue.XCivilianAsset )
						{
							continue;
						}
						name = MsgCrashSite;
					}
					else
					{
						if( site.Asset == AssetValue.XCrewAsset || site.Asset == AssetValue.XCivilianAsset )
						{
							_builder.Clear();
							int size = site.Size*site.Status/100;
							_builder.AppendFormat( "{0} {1}", size, name );
							name = _builder.ToString();
						}
						else if( IsStatus )
						{
							_builder.Clear();
							int size = site.Size*site.Status/100;
							if( site.Asset == AssetValue.XCivilianAsset )
							{
								_builder.AppendFormat( "{0}X", size );
							}
							else
							{
								_builder.AppendFormat( "{0}%", site.Status );
							}
							if( site.HasFlag( Target.XTargetGPSJammer ) )
							{
								_builder.Append( " GPS" );
							}
							if( site.Collateral != 0 )
							{
								_builder.AppendFormat( " COL={0:f1}", site.Collateral );
							}
							name = _builder.ToString();
						}
					}

					DrawName( canvas, name, site.Coor, Color.Rgb( 255, 128, 0 ) );
				}
			}
		}

		/// <summary>
		/// Sites of a fog-of-war side need a spotted, reconned or seen flag. The label is "N x
		/// weapon", wrapped as "name (N x weapon)" when the site has a name. Status mode replaces
		/// it with a percentage, and WMD sites are labelled white instead of yellow.
		/// </summary>
		void DrawSMSiteNames( Canvas canvas )
		{
			if( HasNameFlag( XSMSiteNames ) )
			{
				foreach( SMSite site in _scenario.SMSites )
				{
					SideValue side = site.Side;

					if( !_scenario.VisibleSM( site ) )
					{
						continue;
					}
					if( _scenario.IsFOW( side ) && !site.HasFlag( SMSite.XSMSpotted+SMSite.XSMReconned+SMSite.XSMHasBeenSeen ) )
					{
						continue;
					}
					if( site.HasFlagTS( SMSite.XSMPhantom ) && _scenario.IsFOW( side ) )
					{
						continue;
					}

					Ordnance weapon = site.Weapon;

					_builder.Clear();
					if( site.Name.Length != 0 )
					{
						_builder.Append( site.Name );
						_builder.Append( " (" );
					}
					_builder.Append( site.Number );
					_builder.Append( " x " );
					_builder.Append( weapon.Notation );
					if( site.Name.Length != 0 )
					{
						_builder.Append( ")" );
					}

					string name = _builder.ToString();

					if( IsStatus )
					{
						_builder.Clear();
						_builder.AppendFormat( "{0}%", site.Status );
						name = _builder.ToString();
					}

					Color color = Color.Rgb( 255, 255, 0 );

					if( Ordnance.IsWMD( site.Weapon ) )
					{
						color = Color.Rgb( 255, 255, 255 );
					}

					DrawName( canvas, name, site.Coor, color );
				}
			}
		}

		/// <summary>
		/// Labels show the weapon's notation, or the status percentage in status mode. Fog-of-war
		/// sites must pass both spotted checks.
		/// </summary>
		void DrawAAASiteNames( Canvas canvas )
		{
			if( HasNameFlag( XAAASiteNames ) )
			{
				foreach( AAASite site in _scenario.AAASites )
				{
					SideValue side = site.Side;

					if( _scenario.IsFOW( side ) && !site.HasFlag( AAASite.XAAASpotted ) )
					{
						continue;
					}
					if( _scenario.IsFOW( side ) && !site.HasFlag( AAASite.XAAASpotted + AAASite.XAAAReconned ) )
					{
						continue;
					}

					Ordnance weapon = site.Weapon;

					_builder.Clear();
					_builder.Append( weapon.Notation );
					string name = _builder.ToString();

					if( IsStatus )
					{
						_builder.Clear();
						_builder.AppendFormat( "{0}%", site.Status );
						name = _builder.ToString();
					}

					Color color = Color.Rgb( 255, 255, 0 );

					if( Ordnance.IsWMD( site.Weapon ) )
					{
						color = Color.Rgb( 255, 255, 255 );
					}

					DrawName( canvas, name, site.Coor, color );
				}
			}
		}

		/// <summary>
		/// Radar status shows the bare Status number with no percent sign, unlike the other site
		/// labels.
		/// </summary>
		void DrawRadarNames( Canvas canvas )
		{
			if( HasNameFlag( XRadarNames ) )
			{
				foreach( RadarSite site in _scenario.RadarSites )
				{
					SideValue side = site.Side;

					if( !_scenario.VisibleRadarSite( site ) )
					{
						continue;
					}

					if( site.HasFlagTS( RadarSite.XRadarPhantom ) && _scenario.IsFOW( side ) )
					{
						continue;
					}

					if( IsStatus )
					{
						_builder.Clear();
						_builder.AppendFormat( "{0}", site.Status );
						DrawName( canvas, _builder.ToString(), site.Coor, Color.Rgb( 0, 0, 255 ) );
					}
					else
					{
						DrawName( canvas, site.Name, site.Coor, Color.Rgb( 0, 0, 255 ) ); 
					}
				}
			}
		}

		void DrawCommandNames( Canvas canvas )
		{
			if( HasNameFlag( XCommandNames ) )
			{
				foreach( CommandNode site in _scenario.CommandNodes )
				{
					SideValue side = site.Side;

					if( !_scenario.VisibleCommandNode( site ) )
					{
						continue;
					}

					if( site.HasFlagTS( CommandNode.XNodePhantom ) && _scenario.IsFOW( side ) )
					{
						continue;
					}

					if( IsStatus )
					{
						_builder.Clear();
						_builder.AppendFormat( "{0}%", site.Status );
						DrawName( canvas, _builder.ToString(), site.Coor, Color.Rgb( 255, 0, 255 ) );
					}
					else
					{
						DrawName( canvas, site.Name, site.Coor, Color.Rgb( 255, 0, 255 ) );
					}
				}
			}
		}

		/// <summary>
		/// Three black copies offset 2 px right, down and diagonally form a drop shadow, then the
		/// colored text goes on top. This leaves _name_font set to the last color, which the next
		/// call overwrites.
		/// </summary>
		void DrawName( Canvas canvas, string name, Coordinate coor, Color color )
		{
			float xcoor = MilesToPixels( coor.X );
			float ycoor = MilesToPixels( coor.Y );

			_name_font.Color = Color.Black;
			canvas.DrawText( name, xcoor + XDeltaName, ycoor + XDeltaName, _name_font );
			canvas.DrawText( name, xcoor, ycoor + XDeltaName, _name_font );
			canvas.DrawText( name, xcoor + XDeltaName, ycoor, _name_font );

			_name_font.Color = color;
			canvas.DrawText( name, xcoor, ycoor, _name_font );
		}

		/// <summary>
		/// A mission square is drawn for every on-map unit whose side can be seen, or that has the
		/// CYREC flag.
		/// </summary>
		void DrawMissions( Canvas canvas )
		{
			if( _is_missions )
			{
				foreach( Counter counter in _scenario.Counters )
				{
					SideValue side = counter.Unit.Side;

					if( counter.HasFlag( Counter.XOffMap ) ) continue;

					if( _scenario.IsFOW( side ) && !counter.HasXFlag( Counter.XXIsCYREC ) ) continue;

					DrawMission( canvas, counter, counter.Coor );
				}
			}
		}

		/// <summary>
		/// A 32 px square (half-icon 16 each way) drawn in the color for the unit's mission. Units
		/// with no mission get nothing.
		/// </summary>
		void DrawMission( Canvas canvas, Counter counter, Coordinate coor )
		{
			UnitItem unit = counter.Unit;
			MissionValue mission = counter.Mission;
			if( mission == MissionValue.XNoMission )
			{
				return;
			}

			int diff = XHalfIcon;
			float xcoor = MilesToPixels( coor.X );
			float ycoor = MilesToPixels( coor.Y );
			_polygon.Reset();
			_polygon.MoveTo( xcoor - diff, ycoor - diff );
			_polygon.LineTo( xcoor + diff, ycoor - diff );
			_polygon.LineTo( xcoor + diff, ycoor + diff );
			_polygon.LineTo( xcoor - diff, ycoor + diff );
			_polygon.LineTo( xcoor - diff, ycoor - diff );
			canvas.DrawPath( _polygon, _mission_pen[(int)mission] );
		}

		/// <summary>
		/// next is saved before the node may be removed. Each line is drawn, then Remain is counted
		/// down. MakeLaser starts it at 8, so a line is drawn on 8 passes and removed on the last.
		/// </summary>
		void DrawLasers( Canvas canvas )
		{
			LinkedListNode<LaserLine> node;

			for( node = _lasers.First; node != null; )
			{
				LinkedListNode<LaserLine> next = node.Next;
				LaserLine laser = node.Value;

				DrawLaser( canvas, laser );
				int time = laser.Remain;
				time--;
				if( time <= 0 )
				{
					_lasers.Remove( node );
				}
				else
				{
					laser.Remain = time;
				}

				node = next;
			}
		}

		/// <summary>
		/// The shooter's position is looked up again on each pass. The target's is too, unless it
		/// was a shot, in which case the coordinate stored at creation is used. If either lookup
		/// fails the line is skipped this pass but still counts down.
		/// </summary>
		void DrawLaser( Canvas canvas, LaserLine laser )
		{
			Coordinate scoor = Coordinate.Invalid;
			if( !_scenario.GetIndexCoor( laser.Shooter, laser.ShooterIndex, out scoor, true ) )
			{
				return;
			}
			Coordinate tcoor = laser.Coor;
			if( laser.TargetIndex != IndexValue.XShotIndex
					&& !_scenario.GetIndexCoor( laser.Target, laser.TargetIndex, out tcoor, true ) )
			{
				return;
			}

			Paint paint = laser.IsLaser ? _laser_pen : _emp_pen;

			float xa = MilesToPixels( scoor.X );
			float ya = MilesToPixels( scoor.Y );
			float xb = MilesToPixels( tcoor.X );
			float yb = MilesToPixels( tcoor.Y );

			canvas.DrawLine( xa, ya, xb, yb, paint );
		}

		/// <summary>
		/// Stacks the text readouts in screen space from (5, 28), 28 px per line. Each readout that
		/// prints moves yoff down, so later ones move up when earlier ones are absent.
		/// </summary>
		void DrawLimits( Canvas canvas )
		{
			int xoff = 5;
			int yoff = XTimeOff;

			canvas.Save();
			NominalCanvas( canvas );

			DrawNuclearLimit( canvas, SideValue.XSideA, ref xoff, ref yoff );
			DrawNuclearLimit( canvas, SideValue.XSideB, ref xoff, ref yoff );
			DrawNuclearTimer( canvas, ref xoff, ref yoff );
			DrawSatcomLimit( canvas, SideValue.XSideA, ref xoff, ref yoff );
			DrawSatcomLimit( canvas, SideValue.XSideB, ref xoff, ref yoff );

			canvas.Restore();
		}

    /// <summary>
    /// Hold takes precedence over release. Release is set by the trigger or timer ROE. Release
    /// without hold shows red, hold shows white, and neither prints nothing.
    /// </summary>
    void DrawNuclearLimit( Canvas canvas, SideValue side, ref int xoff, ref int yoff )
    {
      bool is_hold = _scenario.HasROE( Scenario.XROENuclearHold, side );
      bool is_release = _scenario.HasROE( Scenario.XROENuclearTrigger, side ) || _scenario.HasROE( Scenario.XROENuclearTimer, side );

      _builder.Clear();
      if( is_hold )
      {
        _builder.AppendFormat( "{0} {1}", _scenario.SideString( side ), MsgNuclearHold );
      }
      else if( is_release )
      {
        _builder.AppendFormat( "{0} {1}", _scenario.SideString( side ), MsgNuclearRelease );
      }
      else
      {
        return;
      }

      string message = _builder.ToString();
      _time_font.Color = Color.Black;
      canvas.DrawText( message, xoff + XDeltaName, yoff + XDeltaName, _time_font );
      canvas.DrawText( message, xoff, yoff + XDeltaName, _time_font );
      canvas.DrawText( message, xoff + XDeltaName, yoff, _time_font );
      if( !is_hold && is_release )
      {
        _time_font.Color = Color.Rgb( 235, 0, 0 );
      }
      else
      {
        _time_font.Color = Color.White;
      }

      canvas.DrawText( message, xoff, yoff, _time_font );
      yoff += XTimeOff;
    }

		/// <summary>
		/// Loops over sides 0 and 1 and shows a countdown for each side with time left. Example:
		/// 3725 s gives 1 h, then 2 min, then 5 s, shown as 01:02:05. Under one minute it turns
		/// red.
		/// </summary>
		void DrawNuclearTimer( Canvas canvas, ref int xoff, ref int yoff )
		{
			for(int i = 0; i < 2; i++ )
			{
				SideValue side = (SideValue)i;
				double secs = _scenario.NuclearTimer( side );
				if( secs <= 0 ) continue;

				_builder.Clear();
				int hours = (int)(secs/(60*60));
				secs -= hours*60*60;
				int minutes = (int)(secs/60);
				secs -= minutes*60;
				int seconds = (int)secs;
				_builder.AppendFormat( "{0} {1} {2:d2}:{3:d2}:{4:d2}", _scenario.SideString( side ), MsgNuclearTimer, hours, minutes, seconds );
				string message = _builder.ToString();
				_time_font.Color = Color.Black;
				canvas.DrawText( message, xoff + XDeltaName, yoff + XDeltaName, _time_font );
				canvas.DrawText( message, xoff, yoff + XDeltaName, _time_font );
				canvas.DrawText( message, xoff + XDeltaName, yoff, _time_font );
				if( hours==0 && minutes==0 )
				{
					_time_font.Color = Color.Rgb( 235, 0, 0 );
				}
				else
				{
					_time_font.Color = Color.White;
				}
				canvas.DrawText( message, xoff, yoff, _time_font );
				yoff += XTimeOff;
			}
		}

		/// <summary>
		/// Hidden for a fog-of-war side or when Satcom is -1. Shown red when airborne UAVs have
		/// reached the limit and yellow at half or more, e.g. 2 of 4. Otherwise white.
		/// </summary>
		void DrawSatcomLimit( Canvas canvas, SideValue side, ref int xoff, ref int yoff )
		{
			int satcom = _scenario.Satcom( side );
			int airborne_uav = _scenario.AirborneUAV( side );

			if( _scenario.IsFOW( side ) || satcom == -1 )
			{
				return;
			}

			_builder.Clear();
			_builder.AppendFormat( "{0} {1}: {2} of {3}", _scenario.SideString( side ), MsgSatcom, airborne_uav, satcom );
			string message = _builder.ToString();
			_time_font.Color = Color.Black;
			canvas.DrawText( message, xoff + XDeltaName, yoff + XDeltaName, _time_font );
			canvas.DrawText( message, xoff, yoff + XDeltaName, _time_font );
			canvas.DrawText( message, xoff + XDeltaName, yoff, _time_font );
			if( airborne_uav >= satcom )
			{
				_time_font.Color = Color.Rgb( 235, 0, 0 );
			}
			else if( 2*airborne_uav >= satcom )
			{
				_time_font.Color = Color.Rgb( 255, 255, 0 );
			}
			else
			{
				_time_font.Color = Color.White;
			}
			canvas.DrawText( message, xoff, yoff, _time_font );
			yoff += XTimeOff;
		}

    /// <summary>
    /// The cyber formatters below append one line to the shared _builder when the object carries
    /// its disruption flag, using a newline separator and a generic label for nameless objects.
    /// SetCyber clears the builder first and reads it afterwards.
    /// </summary>
    void SetAAASiteCyber( int target )
    {
      AAASite site = _scenario.AAASites[target];

      if( site.HasFlag( AAASite.XAAAIsCYDIS ) )
      {
        SideValue side = site.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        _builder.Append( MsgAAASite );
        _builder.Append( MsgCyberAttack );
      }
    }

    void SetAirBaseCyber( int target )
    {
      AirBase air_base = _scenario.AirBases[target];

      if( air_base.HasFlag( AirBase.XBaseIsCYDIS ) )
      {
        SideValue side = air_base.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        _builder.Append( air_base.Name );
        _builder.Append( MsgCyberAttack );
      }
    }

    void SetCommandNodeCyber( int target )
    {
      CommandNode command_node = _scenario.CommandNodes[target];

      if( command_node.HasFlag( CommandNode.XNodeIsCYDIS ) )
      {
        SideValue side = command_node.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        if( command_node.Name != "" )
        {
          _builder.Append( command_node.Name );
        }
        else
        {
          _builder.Append( MsgCommandNode );
        }
        _builder.Append( MsgCyberAttack );
      }
    }

    void SetRadarSiteCyber( int target )
    {
      RadarSite site = _scenario.RadarSites[target];

      if( site.HasFlag( RadarSite.XRadarIsCYDIS ) )
      {
        SideValue side = site.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        if( site.Name != "" )
        {
          _builder.Append( site.Name );
        }
        else
        {
          _builder.Append( MsgRadarSite );
        }
        _builder.Append( MsgCyberAttack );
      }
    }

    void SetTargetCyber( int target )
    {
      Target site = _scenario.Targets[target];

      if( site.HasFlag( Target.XTargetIsCYDIS ) )
      {
        SideValue side = site.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        _builder.Append( site.Name );
        _builder.Append( MsgCyberAttack );
      }
    }

    /// <summary>
    /// Units count as under attack with either disruption flag. The name falls back to the type
    /// notation.
    /// </summary>
    void SetCounterCyber( int target )
    {
      Counter counter = _scenario.Counters[target];

      if( counter.HasFlag( Counter.XIsCYDIS1 + Counter.XIsCYDIS2 ) )
      {
        UnitItem unit = counter.Unit;
        SideValue side = unit.Side;
        Aircraft plane = unit.Base;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        if( counter.Name != "" )
        {
          _builder.Append( counter.Name );
        }
        else
        {
          _builder.Append( plane.Notation );
        }
        _builder.Append( MsgCyberAttack );
      }
    }

    void SetSMSiteCyber( int target )
    {
      SMSite site = _scenario.SMSites[target];

      if( site.HasFlag( SMSite.XSMIsCYDIS ) )
      {
        SideValue side = site.Side;

        if( _builder.Length != 0 )
        {
          _builder.Append( "\n" );
        }
        _builder.Append( _scenario.SideString( side ) );
        _builder.Append( " " );
        if( site.Name != "" )
        {
          _builder.Append( site.Name );
        }
        else
        {
          _builder.Append( MsgSMSite );
        }
        _builder.Append( MsgCyberAttack );
      }
    }

    /// <summary>
    /// Under fog of war only electrical links of a node are shown, unless the node is reconned,
    /// disrupted or has been seen. Nodes with no side always show every link.
    /// </summary>
    void DrawCommandLinks( Canvas canvas )
    {
      foreach( CommandNode site in _scenario.CommandNodes )
      {
        SideValue side = site.Side;

        bool is_fow = side != SideValue.XNoSide && _scenario.IsFOW( side ) && !site.HasFlag( CommandNode.XNodeReconned+CommandNode.XNodeIsCYDIS1+CommandNode.XNodeHasBeenSeen );

        DrawLink( canvas, site.Coor, site.Links, is_fow );
      }
    }
    
    /// <summary>
    /// Target links are cut down to electrical only whenever the target's side is under fog of war.
    /// </summary>
    void DrawTargetLinks( Canvas canvas )
    {
      List<Target> targets = _scenario.Targets;

      for( int i = 0; i < targets.Count; ++i )
      {
        Target site = targets[i];
        SideValue side = site.Side;

        bool is_fow = side != SideValue.XNoSide && _scenario.IsFOW( side );

        DrawLink( canvas, site.Coor, site.Links, is_fow );
      }
    }

    void DrawSMSiteLinks( Canvas canvas )
    {
      foreach( SMSite site in _scenario.SMSites )
      {
        if( !_scenario.VisibleSM( site ) )
        {
          continue;
        }
        SideValue side = site.Side;
        bool is_fow = side != SideValue.XNoSide && _scenario.IsFOW( side );

        DrawLink( canvas, site.Coor, site.Links, is_fow );
      }
    }

    /// <summary>
    /// Each link runs from the owner to the position that LinkCoor resolves, in the pen for its
    /// link type.
    /// </summary>
    void DrawLink( Canvas canvas, Coordinate coor, List<NodeLink> list, bool is_fow )
    {
      foreach( NodeLink child in list )
      {
        LinkTypeValue link_type = child.LinkType;

        if( is_fow && link_type != LinkTypeValue.XElectricalLink )
        {
          continue;
        }

        Paint paint = _link_pen[(int)link_type];

        Coordinate link = _scenario.LinkCoor( child );
        float xa = MilesToPixels( coor.X );
        float ya = MilesToPixels( coor.Y );
        float xb = MilesToPixels( link.X );
        float yb = MilesToPixels( link.Y );

        canvas.DrawLine( xa, ya, xb, yb, paint );
      }
    }

    /// <summary>
    /// Cloud cover is taken from the scenario.
    /// </summary>
    protected override bool InCloud( Coordinate coor )
    {
      return _scenario.InCloud( coor );
    }

    /// <summary>
    /// After a layout change, while tracking is on, the view is brought back to the selected unit.
    /// </summary>
    protected override void OnLayout( bool changed, int left, int top, int right, int bottom )
    {
      base.OnLayout( changed, left, top, right, bottom );
      Counter sel_counter = _sel_counter;
      if( _is_track && sel_counter != null )
      {
        MinimalTo( sel_counter.Coor ); // can select on map
      }
    }

		/// <summary>
		/// The order sets the stacking. Site layers sit under clouds, clouds under surface units,
		/// ranges and orders under airborne units, and names, shots and screen overlays on top.
		/// Moving a call changes what hides what.
		/// </summary>
		protected override void DrawAll( Canvas canvas )
		{
			base.DrawAll( canvas );
			Counter sel_counter = _sel_counter;
			if( sel_counter != null )
			{
				// Hot follows the selection unless the selected unit is cyber and not flagged on
				// the ground.
				if( !sel_counter.Unit.Base.IsCyber() || sel_counter.HasFlag( Counter.XOnGround ) )
				{
					Hot = sel_counter.Coor; // track both surface and airborne aircraft, also cyber when airborne
				}
			}

			DrawCommandLinks( canvas );
			DrawTargetLinks( canvas );
			DrawSMSiteLinks( canvas );
			DrawFZone( canvas );
			DrawBases( canvas );
			DrawAAASites( canvas );
			DrawTargets( canvas );
			DrawSMSites( canvas );
			DrawCommandNodes( canvas );
			DrawRadarSites( canvas );
			DrawClouds( canvas );
			DrawHighlight( canvas, true );
			DrawOutlines( canvas, true );
			DrawChaff( canvas );
			DrawRange( canvas, sel_counter ); // just the selected aircraft
			DrawSMSiteRange( canvas );
			DrawRadarRanges( canvas );
			DrawAAARanges( canvas );
			DrawJammingRange( canvas );
			DrawOrders( canvas );
			DrawGenerics( canvas ); // before manual drawings
			DrawMissions( canvas );
			DrawHighlight( canvas, false );
			DrawOutlines( canvas, false );
			DrawUnitNames( canvas );
			DrawNames( canvas );
			DrawTrails( canvas );
			DrawShots( canvas );
			DrawLasers( canvas );
			DrawLimits( canvas );
			DrawHits( canvas );
			DrawVictory( canvas );
		}

		/// <summary>
		/// A long press clears the selection, which removes range rings and target highlights on
		/// the next pass.
		/// </summary>
		protected override void OnLongDown( float pixel_x, float pixel_y )
		{
			base.OnLongDown( pixel_x, pixel_y );
			_sel_counter = null;
		}

		public delegate void Picker();
		public event Picker OnSelect;

		/// <summary>
		/// Searches around Hot within half an icon, converted to miles, for a base, a ship and an
		/// SM site. OnSelect fires when any of them is found.
		/// </summary>
		protected override void OnDoubleUp( float pixel_x, float pixel_y )
		{
			// range is passed by ref through all three finders, so any change one makes carries
			// into the next search.
			double range = PixelsToMiles( XHalfIcon );

			AirBase air_base = _scenario.FindAirBase( Hot, ref range );
			Counter counter = _scenario.FindShip( Hot, ref range );
			SMSite site = _scenario.FindSMSite( Hot, ref range, false );
			if( OnSelect != null )
			{
				if( air_base != null || counter != null || site != null )
				{
					OnSelect();
				}
			}
		}

    /// <summary>
    /// Both constructors defer all setup to Initialize. Startup must still run before drawing.
    /// </summary>
    public ForcesDraw( Context context, Scenario scenario )
      : base( context, scenario )
    {
      Initialize( context, scenario );
    }

    public ForcesDraw( Context context, IAttributeSet attrs, Scenario scenario )
      : base( context, attrs, scenario )
    {
      Initialize( context, scenario );
    }

    /// <summary>
    /// Setting the selection changes the stealth scaling in StealthRange. The cached envelopes keep
    /// the old scaling until their next scheduled rebuild.
    /// </summary>
    public Counter SelCounter
    {
      set
      {
        _sel_counter = value;
      }
      get
      {
        return( _sel_counter );
      }
    }

    /// <summary>
    /// These toggles only store a value. The drawing passes read it on the next DrawAll.
    /// </summary>
    public bool IsRadar
    {
      set
      {
        _is_radar = value;
      }
      get
      {
        return( _is_radar );
      }
    }

    public bool IsStatus
    {
      set
      {
        _is_status = value;
      }
      get
      {
        return( _is_status );
      }
    }

    public bool IsZone
    {
      set
      {
        _is_zone = value;
      }
      get
      {
        return( _is_zone );
      }
    }

    public bool IsGeneric
    {
      set
      {
        _is_generic = value;
      }
      get
      {
        return( _is_generic );
      }
    }

    public bool IsCommands
    {
      set
      {
        _is_commands = value;
      }
      get
      {
        return( _is_commands );
      }
    }

    public bool IsRange
    {
      set
      {
        _is_range = value;
      }
      get
      {
        return( _is_range );
      }
    }

    public bool IsWeapon
    {
      set
      {
        _is_weapon = value;
      }
      get
      {
        return( _is_weapon );
      }
    }

    public bool IsEnvelopes
    {
      set
      {
        _is_envelopes = value;
      }
      get
      {
        return( _is_envelopes );
      }
    }

    public bool IsTrack
    {
      set
      {
        _is_track = value;
      }
      get
      {
        return( _is_track );
      }
    }

    public bool IsMissions
    {
      set
      {
        _is_missions = value;
      }
      get
      {
        return( _is_missions );
      }
    }

    HighlightValue _highlight;

    public HighlightValue Highlight
    {
      get
      {
        return( _highlight );
      }
    }

    /// <summary>
    /// Picking the mode already active switches highlighting off. Any other value replaces the
    /// mode.
    /// </summary>
    public void SetHighlight( HighlightValue highlight )
    {
      if( highlight == _highlight )
      {
        _highlight = HighlightValue.XNoHigh;
      }
      else
      {
        _highlight = highlight;
      }
    }

    /// <summary>
    /// Organisation used by the org highlight mode. It stays null until set, and while null that
    /// mode highlights nothing.
    /// </summary>
    Item _org;

    public Item Org
    {
      set
      {
        _org = value;
      }
      get
      {
        return( _org );
      }
    }

    /// <summary>
    /// Resets per-scenario state: trails, lasers, hit text and the frame counter, all envelope
    /// caches, hangar totals, outline sprites and jamming arrays. It then recenters on any kept
    /// selection. It must run after the scenario's lists are loaded.
    /// </summary>
    public override void Startup()
    {
      base.Startup();
      _trails.Clear();
      _lasers.Clear();
      _iteration = 0;
      _hits.Clear();

      for( int i = 0; i < 2; i++ )
      {
        _aaa_arcs[i].Clear();
        for( int j = 0; j < XNumRadarArc; ++j )
        {
          _radar_arcs[i, j].Clear();
        }
        for( int j = 0; j < 2; ++j )
        {
          _sm_arcs[i, j].Clear();
        }
      }
      InitTIH();
      SetOutlines();
      ResetPie();

			Counter sel_counter = _sel_counter;
			if( sel_counter != null )
      {
        MinimalTo( sel_counter.Coor ); // can select on map
      }
    }

    /// <summary>
    /// _points caches victory points between refreshes. _tih holds hangar totals per base by
    /// position, -1 until known.
    /// </summary>
    int _points;
    int[] _tih;

    /// <summary>
    /// Builds the message prefix plus crash and hit lines into _hit_message. It returns "" and
    /// leaves the display alone if nothing was built; otherwise it shows the text through
    /// AddMessage and returns it.
    /// </summary>
    public string SetCrashedHits( List<Crashed> crashed, List<Shot> hits, string message )
    {
      _hit_message.Clear();

      _hit_message.Append( message );

      SetCrashed( _hit_message, crashed );

      SetHits( _hit_message, hits );

      if( _hit_message.Length == 0 ) return( "" );

      string result = _hit_message.ToString();

      AddMessage( result );

      return( result );
    }

    /// <summary>
    /// The target position is resolved once here and stored, which keeps shot targets fixed. An
    /// earlier line from the same shooter is removed first, so each shooter has at most one line.
    /// </summary>
    public void MakeLaser( Shot shot )
    {
      Coordinate coor = Coordinate.Invalid;
      if( !_scenario.GetIndexCoor( shot.Target, shot.TargetIndex, out coor, true ) )
      {
        return;
      }
      Ordnance weapon = shot.Weapon;
      bool is_laser = weapon != null && weapon.HasFlag( Ordnance.XLaser );
      LaserLine laser = new LaserLine( shot.Shooter, shot.ShooterIndex, coor, shot.Target, shot.TargetIndex, 8, is_laser );

      for( LinkedListNode<LaserLine> node = _lasers.First; node != null; )
      {
        LinkedListNode<LaserLine> next = node.Next;
        LaserLine line = node.Value;
        if( line.Shooter == laser.Shooter && line.ShooterIndex == laser.ShooterIndex )
        {
          _lasers.Remove( node );
        }
        node = next;
      }
      _lasers.AddLast( laser );
    }

		/// <summary>
		/// Resetting _iteration restarts the flash, and it also shifts every modulo-based rebuild
		/// schedule that shares the counter.
		/// </summary>
		public void AddMessage( string message )
		{
			TrimHits(); // shared

			_hits.Append( message );
			_iteration = 0; // flash period
		}

		/// <summary>
		/// Joins the per-attack results with no separator. Each non-empty one has already passed
		/// through AddMessage on its own.
		/// </summary>
		public String SetCyber( List<PTarget> cyberattacks )
		{
			string result = "";
			foreach( PTarget attack in cyberattacks )
			{
				result += SetCyber( attack );
			}
			return( result );
		}

		/// <summary>
		/// Sends the attack to the formatter for its index kind. Other kinds, or objects without
		/// the disruption flag, produce "" and nothing is displayed.
		/// </summary>
		public string SetCyber( PTarget ptarget )
		{
			_builder.Clear();

			int target = ptarget.Target;
			switch( ptarget.Index )
			{
				case IndexValue.XAirBaseIndex:
					SetAirBaseCyber( target );
					break;
				case IndexValue.XCommandNodeIndex:
					SetCommandNodeCyber( target );
					break;
				case IndexValue.XRadarSiteIndex:
					SetRadarSiteCyber( target );
					break;
				case IndexValue.XSMSiteIndex:
					SetSMSiteCyber( target );
					break;
				case IndexValue.XAAASiteIndex:
					SetAAASiteCyber( target );
					break;
				case IndexValue.XGroundIndex:
					SetTargetCyber( target );
					break;
				case IndexValue.XAirIndex:
					SetCounterCyber( target );
					break;
			}
			string result = _builder.ToString();
			if( result == "" ) return( "" );
			AddMessage( result );
			return( result );
		}

		/// <summary>
		/// Static helper. It draws three black copies offset by delta (right, diagonal, down), then
		/// the text in the paint's own color, and restores that color so the caller's paint is left
		/// as it was.
		/// </summary>
		public static void DrawShadow( Canvas canvas, string text, float xcoor, float ycoor, int delta, Paint paint )
		{
			Color original = paint.Color;

			paint.Color = Color.Black;
			canvas.DrawText( text, xcoor + delta, ycoor, paint );
			canvas.DrawText( text, xcoor + delta, ycoor + delta, paint );
			canvas.DrawText( text, xcoor, ycoor + delta, paint );
			paint.Color = original;
			canvas.DrawText( text, xcoor, ycoor, paint );
		}
  }
}
