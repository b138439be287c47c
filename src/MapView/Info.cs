/*
 * Draws the info strip under the map for the selected counter and turns taps on it into events.
 * The layout is fixed in pixels at scale 1. OnDraw paints the picture over its status background,
 * the flight text, the load slots and the fixed buttons. OnSingleUp maps a tap to the same boxes
 * and raises OnAltitude, OnSpeed, OnOrdnance, OnMultiple, OnLoad or OnSelChange, or opens a menu
 * dialog whose pick comes back through OnMenu. The owner sets SelCounter, Speed and the sound and
 * auto flags, and calls Startup after a scenario loads so each aircraft gets a picture index from
 * the names registered with AddPicture.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;

using MapModel;
using TCode;

namespace MapView
{
    /// <summary>
    /// Info panel under the map: shows the selected flight and takes taps on its controls. The
    /// content is one strip of XInfoWidth by XInfoHeight pixels at scale 1, and the view is as
    /// high as the strip at the current scale, so it scrolls sideways only.
    /// </summary>
    public class Info: TScrollView
    {
        // Content layout in pixels at scale 1, from left to right:
        // picture (tap: altitude), flight text, previous/next flight, speed up/down, loads (tap:
        // make active), game speed (stop, 1X, 5X, 10X), new scenario and game speed text, menus.
        public const int XInfoWidth=1000;
        public const int XInfoHeight=80;

        /// <summary>
        /// Four rows of 20 fill the 80-pixel strip; the flight text lines, game speed buttons and
        /// load slots each use one row.
        /// </summary>
        public const int XRowHeight=20;
        public const int XHalfHeight=XInfoHeight/2;

        /// <summary>
        /// Each left edge is where the previous box ends: picture 0-80, text 80-240, step buttons
        /// 240-280, speed buttons 280-320, loads 320-520, game speeds 520-600, Load button 600-680
        /// and menus 680-1000 (four of XMenuWidth), so the boxes fill exactly XInfoWidth.
        /// </summary>
        public const int XPictureLeft=0;
        public const int XTextLeft=80;
        public const int XStepLeft=240;
        public const int XSpeedLeft=280;
        public const int XLoadLeft=320;
        public const int XGameLeft=520;
        public const int XLoadButtonLeft=600;
        public const int XMenuLeft=680;

        public const int XButtonWidth=40;
        public const int XLoadWidth=100;
        public const int XGameWidth=80;
        public const int XMenuWidth=80;

        /// <summary>
        /// Loads are shown in two columns of four rows; index = column*4+row.
        /// </summary>
        public const int XLoadRows=4;
        /// <summary>
        /// Eight slots at four rows give two columns, 2*100 = 200 pixels from XLoadLeft, which ends
        /// where XGameLeft starts.
        /// </summary>
        public const int XLoadSlots=8;

        /// <summary>
        /// Menu buttons in two rows of four; index = row*4+column.
        /// </summary>
        public const int XMenuColumns=4;

        /// <summary>
        /// The aircraft picture sheet has 6 columns of 64-pixel cells; picture n is column n%6,
        /// row n/6, so the 36 pictures make a 384 by 384 sheet.
        /// </summary>
        public const int XPictureSrc=64;
        public const int XPictureColumns=6;

        const string MsgHigh="High";
        const string MsgLow="Low";
        const string MsgSpeed="Speed ";
        const string MsgFuel="Fuel ";
        const string MsgInf="Inf";
        const string MsgLoad="Load";
        const string MsgPaused="Paused";
        const string MsgReal="Real Time";
        const string MsgTime="{0}X Time";
        const string MsgNoFlight="No flight selected";
        const string MsgOn=" (on)";
        const string MsgOff=" (off)";

        static readonly string[] XGameNames=new string[] { "Stop", "1X", "5X", "10X" };
        /// <summary>
        /// Parallel to XGameNames: the tapped row picks the multiple sent with OnMultiple, and the
        /// button whose value equals the shown speed is framed as active.
        /// </summary>
        static readonly int[] XGameSpeeds=new int[] { 0, 1, 5, 10 };

        /// <summary>
        /// Seven names in rows of four leave the last bottom place empty; an index into this array
        /// is also cast to the MenuValue given to ShowMenu and used for the dialog title.
        /// </summary>
        static readonly string[] XMenuNames=new string[] { "Command", "Function", "Status", "View", "Display", "Settings", "Help" };

        // Item orders follow MainLayout's OnCommandMenu ... OnHelpMenu.
        static readonly string[] XCommandItems=new string[] { "Drop Fuel Tanks", "Dispense Chaff", "Load/Unload Passengers", "Load Cargo", "Unload Cargo" };
        static readonly string[] XFunctionItems=new string[] { "Auto-Fire", "Auto-Return", "Auto-Intercept", "Auto-Rescue", "Auto-Refuel" };
        /// <summary>
        /// Same order as XFunctionItems: entry i is the auto flag whose state is shown next to item
        /// i.
        /// </summary>
        static readonly uint[] XFunctionAutos=new uint[] { Counter.XAutoFire, Counter.XAutoReturn, Counter.XAutoIntercept, Counter.XAutoRescue, Counter.XAutoRefuel };
        static readonly string[] XStatusItems=new string[] { "Rules-of-Engagement", "Timed Arrivals", "Victory", "Cyber Assets" };
        /// <summary>
        /// Must keep the order of the views array built in MenuItems, which pairs each name with
        /// its ForcesDraw flag by index.
        /// </summary>
        static readonly string[] XViewItems=new string[] { "Range", "Radar", "Weapon", "Names", "Status", "Elevations", "Map", "Commands", "Generic", "Missions", "Zones" };
        static readonly string[] XDisplayItems=new string[] { "Highlight Organization", "Highlight Bingo", "Highlight Winchester", "Highlight Package",
                                                              "Location Names", "Unit Names", "Air Base Names", "Target Names",
                                                              "SM Site Names", "AAA Site Names", "Radar Names", "Command Node Names" };
        static readonly string[] XSettingsItems=new string[] { "Aircraft Sounds", "Combat Sounds", "Initial Auto-Fire", "Initial Auto-Return", "Envelopes" };
        static readonly string[] XHelpItems=new string[] { "Quick Reference", "Scenario Briefing", "Getting Started", "User Manual", "About" };

        /// <summary>
        /// Status backgrounds of the picture, [kind, 0 high / 1 low].
        /// </summary>
        enum StatusValue { XCloudsStatus, XGroundStatus, XWaterStatus, XCarrierStatus, XHangarStatus, XSpaceStatus, XCyberStatus };

        private Control    _control;
        private ForcesDraw _draw;

        /// <summary>
        /// The flight shown and acted on; null shows the no-flight text, and every flight control
        /// also checks IsOwn before acting on it.
        /// </summary>
        private Counter _sel_counter;
        private int     _speed;
        /// <summary>
        /// Master sound switch: the Settings menu shows aircraft and combat sounds as on only while
        /// this is also on.
        /// </summary>
        private bool    _sound_on;
        private bool    _aircraft_snds;
        private bool    _combat_snds;
        private bool    _auto_fire;
        private bool    _auto_return;

        /// <summary>
        /// Menu of the dialog last opened; MenuClicked reports it together with the picked item.
        /// </summary>
        private MenuValue _menu;

        /// <summary>
        /// Aircraft notations, or their beginnings, mapped to cells of the picture sheet.
        /// </summary>
        private Dictionary<string, int> _lookup=new Dictionary<string, int>();
        /// <summary>
        /// Reused for every text line drawn and cleared before each.
        /// </summary>
        private StringBuilder _builder=new StringBuilder();

        private Paint _back_brush;
        private Paint _button_brush;
        private Paint _frame_pen;
        private Paint _active_pen;
        private Paint _text_font;

        /// <summary>
        /// Shared scratch rectangles: each draw helper sets them before use, so no helper can rely
        /// on a value another one left.
        /// </summary>
        private Rect  _rect_src=new Rect();
        private RectF _rect_dest=new RectF();

        /// <summary>
        /// InScaled false keeps bitmaps at their file size instead of scaling them to screen
        /// density, so sheet cells stay 64 pixels.
        /// </summary>
        private BitmapFactory.Options _options=new BitmapFactory.Options() { InScaled=false };

        /// <summary>
        /// Static, so the bitmaps are decoded once and shared by every Info; a null left by a
        /// failed decode is skipped when drawing.
        /// </summary>
        private static Bitmap   _pictures;
        private static Bitmap   _blankbox;
        private static Bitmap[,] _status;

        public event InfoAction OnScaling;
        public event InfoAction OnSelChange;
        public event InfoActionInt OnMultiple;
        public event InfoActionDouble OnSpeed;
        public event InfoAction OnAltitude;
        public event InfoActionInt OnOrdnance;
        public event InfoAction OnLoad;
        public event InfoActionMenuInt OnMenu;

        /// <summary>
        /// Shared by both constructors: sets defaults, the strip size and scale range and the
        /// paints, and loads the static bitmaps if no earlier instance did.
        /// </summary>
        private void Initialize(Control control, ForcesDraw draw)
        {
            _control=control;
            _draw=draw;

            _speed=0;
            // Speed starts at 0, shown as Paused, and every toggle starts on until the owner sets
            // it.
            _sound_on=_aircraft_snds=_combat_snds=_auto_fire=_auto_return=true;

            SetWidth(XInfoWidth);
            SetHeight(XInfoHeight);

            SetMaxScale(2,true);
            SetMinScale(1,true);
            // Starts at the largest scale, so the panel first takes 2*80 = 160 view pixels of
            // height.
            SetScale(2,true);

            // A double tap toggles between the smallest and the largest scale.
            SetZoomIn(true);

            _back_brush=new Paint();
            _back_brush.Color=Color.Rgb(32,32,32);
            _back_brush.SetStyle(Paint.Style.Fill);

            _button_brush=new Paint();
            _button_brush.Color=Color.Rgb(96,96,96);
            _button_brush.SetStyle(Paint.Style.Fill);

            _frame_pen=new Paint();
            _frame_pen.Color=Color.White;
            _frame_pen.StrokeWidth=1;
            _frame_pen.SetStyle(Paint.Style.Stroke);

            _active_pen=new Paint();
            _active_pen.Color=Color.Rgb(255,255,0);
            _active_pen.StrokeWidth=2;
            _active_pen.SetStyle(Paint.Style.Stroke);

            _text_font=new Paint();
            _text_font.Color=Color.White;
            _text_font.TextSize=12;

            // Only the first Info loads the bitmaps; later ones reuse the static ones.
            if(_pictures==null)
            {
                _pictures=BitmapFactory.DecodeResource(Resources,Resource.Drawable.Aircraft,_options);
            }

            if(_blankbox==null)
            {
                _blankbox=BitmapFactory.DecodeResource(Resources,Resource.Drawable.BlankboxH,_options);
            }

            if(_status==null)
            {
                // Seven kinds by two heights; rows follow StatusValue, so StatusOf's result can
                // index them through a cast.
                _status=new Bitmap[7,2];
                _status[(int)StatusValue.XCloudsStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CloudsHigh,_options);
                _status[(int)StatusValue.XCloudsStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CloudsLow,_options);
                _status[(int)StatusValue.XGroundStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.GroundHigh,_options);
                _status[(int)StatusValue.XGroundStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.GroundLow,_options);
                _status[(int)StatusValue.XWaterStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.WaterHigh,_options);
                _status[(int)StatusValue.XWaterStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.WaterLow,_options);
                _status[(int)StatusValue.XCarrierStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CarrierHigh,_options);
                _status[(int)StatusValue.XCarrierStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CarrierLow,_options);
                _status[(int)StatusValue.XHangarStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.HangarHigh,_options);
                _status[(int)StatusValue.XHangarStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.HangarLow,_options);
                _status[(int)StatusValue.XSpaceStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.SpaceHigh,_options);
                _status[(int)StatusValue.XSpaceStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.SpaceLow,_options);
                _status[(int)StatusValue.XCyberStatus,0]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CyberHigh,_options);
                _status[(int)StatusValue.XCyberStatus,1]=BitmapFactory.DecodeResource(Resources,Resource.Drawable.CyberLow,_options);
            }
        }

        public Info(Context context, Control control, ForcesDraw draw) : base(context,100)
        {
              Initialize(control,draw);
        }

        public Info(Context context, IAttributeSet attrs, Control control, ForcesDraw draw) : base(context,attrs,100)
        {
              Initialize(control,draw);
        }

        // properties

        public Counter SelCounter
        {
            get
            {
                return _sel_counter;
            }
            set
            {
                _sel_counter=value;
            }
        }

        /// <summary>
        /// Game speed shown: 0 paused, 1 real time, n times real time.
        /// </summary>
        public int Speed
        {
            set
            {
                _speed=value;
            }
        }

        public bool SoundOn
        {
            get
            {
                return _sound_on;
            }
            set
            {
                _sound_on=value;
            }
        }

        public bool AircraftSnds
        {
            get
            {
                return _aircraft_snds;
            }
            set
            {
                _aircraft_snds=value;
            }
        }

        public bool CombatSnds
        {
            get
            {
                return _combat_snds;
            }
            set
            {
                _combat_snds=value;
            }
        }

        public bool AutoFire
        {
            get
            {
                return _auto_fire;
            }
            set
            {
                _auto_fire=value;
            }
        }

        public bool AutoReturn
        {
            get
            {
                return _auto_return;
            }
            set
            {
                _auto_return=value;
            }
        }

        /// <summary>
        /// Height of the panel in view pixels: the strip at the current scale.
        /// </summary>
        public float InfoHeight()
        {
            // For example 80 at scale 1 and 160 at scale 2; the height follows the scale because
            // the content is only one strip high.
            return XInfoHeight*Scale;
        }

        protected override void OnScaleChange()
        {
            // OnScaling is raised only after the base handler has run.
            base.OnScaleChange();

            if(OnScaling!=null)
                OnScaling();
        }

        // pictures

        /// <summary>
        /// The first index registered for a name wins.
        /// </summary>
        public void AddPicture(string name, int index)
        {
            // Later registrations of the same name are ignored instead of replacing the first or
            // making Dictionary.Add throw.
            if(_lookup.ContainsKey(name))
            {
                return;
            }

            _lookup.Add(name,index);
        }

        /// <summary>
        /// Tries the whole notation, then shorter and shorter beginnings of it; -1 when none is
        /// registered.
        /// </summary>
        private int FindPicture(string name)
        {
            // The longest registered beginning wins: for notation "AB12X" with only "AB12"
            // registered, "AB12X" fails and "AB12" matches. An empty notation skips the loop and
            // gives -1, and a null one throws on Length.
            for(int n=name.Length; n>0; --n)
            {
                int index;

                if(_lookup.TryGetValue(name.Substring(0,n),out index))
                    return index;
            }

            return -1;
        }

        /// <summary>
        /// Called for every new scenario: gives each aircraft type its picture.
        /// </summary>
        public void Startup()
        {
            // Must run after the AddPicture calls, since the index is stored on the aircraft here
            // and not looked up again when drawing.
            foreach(Counter counter in _control.Counters)
            {
                Aircraft plane=counter.Unit.Base;

                // -1 when nothing matches, which DrawPicture treats as no picture.
                plane.Picture=FindPicture(plane.Notation);
            }
        }

        // flights

        private bool IsOwn(Counter counter)
        {
            // A flight counts as own when _control.IsFOW is false for its side and it has not
            // crashed; stepping and every flight control require this.
            return !_control.IsFOW(counter.Unit.Side)&&!counter.HasFlag(Counter.XCrashed);
        }

        /// <summary>
        /// Selects the previous (step -1) or next (step 1) flight of one's own side, wrapping
        /// around the list of counters.
        /// </summary>
        private void StepFlight(int step)
        {
            List<Counter> counters=_control.Counters;
            int n=counters.Count;

            if(n==0)
                return;

            // -1 when nothing is selected or the selection is no longer in the list.
            int start=counters.IndexOf(_sel_counter);

            // Starts just outside the walk, so the first candidate is index 0 going forward or n-1
            // going back.
            if(start<0)
                start=(step>0)?n-1:0;

            // i runs up to n, so the walk ends on the start itself: with one own flight it is
            // selected again and OnSelChange still fires; with none, nothing changes.
            for(int i=1; i<=n; ++i)
            {
                // Adding n before the second modulo keeps the index positive when stepping back:
                // with n=5, start=0 and step -1, (0-1)%5 is -1 and (-1+5)%5 gives 4.
                Counter counter=counters[((start+i*step)%n+n)%n];

                if(IsOwn(counter))
                {
                    _sel_counter=counter;

                    if(OnSelChange!=null)
                        OnSelChange();

                    return;
                }
            }
        }

        // taps

        private static bool InBox(float x, float y, float left, float top, float width, float height)
        {
            // Left and top edges are inside and right and bottom edges are outside, so
            // neighbouring boxes never both claim a tap on their shared edge.
            return x>=left&&x<left+width&&y>=top&&y<top+height;
        }

        protected override void OnSingleUp(float pixel_x, float pixel_y)
        {
            base.OnSingleUp(pixel_x,pixel_y);

            float x=pixel_x;
            float y=pixel_y;

            // The coordinates are compared with the unscaled layout constants, so they are taken
            // as content pixels at scale 1; taps outside the strip's height are ignored.
            if(y<0||y>=XInfoHeight)
                return;

            // Two-button columns use the upper half for the first action (previous, faster) and
            // the lower half for the second.
            bool is_top=y<XHalfHeight;

            Counter counter=_sel_counter;

            // Boxes are tried from left to right and none overlap; a tap on the flight text
            // between 80 and 240 matches none and does nothing.
            if(InBox(x,y,XPictureLeft,0,XTextLeft-XPictureLeft,XInfoHeight))
            {
                if(counter!=null&&IsOwn(counter)&&OnAltitude!=null)
                    OnAltitude();
            }
            else
            if(InBox(x,y,XStepLeft,0,XButtonWidth,XInfoHeight))
            {
                StepFlight(is_top?-1:1);
            }
            else
            if(InBox(x,y,XSpeedLeft,0,XButtonWidth,XInfoHeight))
            {
                if(counter!=null&&IsOwn(counter))
                {
                    // IncSpeed and DecSpeed only compute the new value; the panel sends it with
                    // OnSpeed and does not set it on the counter.
                    double speed=is_top?Counter.IncSpeed(counter.Speed,counter):Counter.DecSpeed(counter.Speed,counter);

                    if(OnSpeed!=null)
                        OnSpeed(speed);
                }
            }
            else
            if(InBox(x,y,XLoadLeft,0,XLoadWidth*XLoadSlots/XLoadRows,XInfoHeight))
            {
                // The cast applies to x-XLoadLeft before the integer division: x=450, y=45 gives
                // (130/100)*4 + 45/20 = 4+2 = slot 6, the third row of the second column, where
                // DrawLoads draws load 6.
                int idx=(int)(x-XLoadLeft)/XLoadWidth*XLoadRows+(int)y/XRowHeight;

                // Slots past the current load count are ignored.
                if(counter!=null&&IsOwn(counter)&&idx<counter.CurrentLoad().Count&&OnOrdnance!=null)
                    OnOrdnance(idx);
            }
            else
            if(InBox(x,y,XGameLeft,0,XGameWidth,XInfoHeight))
            {
                // y is below 80 here, so the row is 0 to 3, one per entry of XGameSpeeds; y=65
                // gives row 3 and the 10X multiple.
                int idx=(int)y/XRowHeight;

                if(OnMultiple!=null)
                    OnMultiple(XGameSpeeds[idx]);
            }
            else
            if(InBox(x,y,XLoadButtonLeft,0,XMenuWidth,XHalfHeight))
            {
                // Only the upper half is the Load button; the lower half shows the game speed text
                // and takes no tap.
                if(OnLoad!=null)
                    OnLoad();
            }
            else
            if(InBox(x,y,XMenuLeft,0,XMenuWidth*XMenuColumns,XInfoHeight))
            {
                // The top row gives 0 to 3 and the bottom row 4 to 7: x=850, y=50 gives 4 + 170/80
                // = 6, Help.
                int idx=(is_top?0:XMenuColumns)+(int)(x-XMenuLeft)/XMenuWidth;

                // Index 7, the empty last place, opens nothing.
                if(idx<XMenuNames.Length)
                    ShowMenu((MenuValue)idx);
            }
        }

        // menus

        private string OnOff(string item, bool is_on)
        {
            // "Auto-Fire" with true becomes "Auto-Fire (on)".
            return item+(is_on?MsgOn:MsgOff);
        }

        /// <summary>
        /// The items of a menu; toggles show their current state.
        /// </summary>
        private string[] MenuItems(MenuValue menu)
        {
            string[] items=null;

            switch(menu)
            {
            case MenuValue.XCommandMenu:
                  return XCommandItems;

            case MenuValue.XFunctionMenu:
                  // Cloned so the state suffixes never end up in the static arrays.
                  items=(string[])XFunctionItems.Clone();
                  Counter counter=_sel_counter;
                  // Without a selected flight the names are shown without a state.
                  if(counter!=null)
                  {
                      for(int i=0; i<items.Length; ++i)
                          items[i]=OnOff(items[i],counter.HasAuto(XFunctionAutos[i]));
                  }
                  return items;

            case MenuValue.XStatusMenu:
                  return XStatusItems;

            case MenuValue.XViewMenu:
                  items=(string[])XViewItems.Clone();
                  // Built fresh on each call from ForcesDraw, in the same order as XViewItems.
                  bool[] views=new bool[] { _draw.IsRange, _draw.IsRadar, _draw.IsWeapon, _draw.IsNames, _draw.IsStatus, _draw.IsElevations,
                                            _draw.IsMap, _draw.IsCommands, _draw.IsGeneric, _draw.IsMissions, _draw.IsZone };
                  for(int i=0; i<items.Length; ++i)
                      items[i]=OnOff(items[i],views[i]);
                  return items;

            case MenuValue.XDisplayMenu:
                  // Items 4 to 11 toggle the name flags 1, 2, 4 ... 128.
                  items=(string[])XDisplayItems.Clone();
                  // Item 7, Target Names, checks 1u<<3 = 8; items 0 to 3 keep their plain names.
                  for(int i=4; i<items.Length; ++i)
                      items[i]=OnOff(items[i],_draw.HasNameFlag(1u<<(i-4)));
                  return items;

            case MenuValue.XSettingsMenu:
                  items=(string[])XSettingsItems.Clone();
                  // Each sound shows as on only while the master switch is also on.
                  items[0]=OnOff(items[0],_sound_on&&_aircraft_snds);
                  items[1]=OnOff(items[1],_sound_on&&_combat_snds);
                  items[2]=OnOff(items[2],_auto_fire);
                  items[3]=OnOff(items[3],_auto_return);
                  items[4]=OnOff(items[4],_draw.IsEnvelopes);
                  return items;

            case MenuValue.XHelpMenu:
                  return XHelpItems;
            }

            // Reached only for a menu value that no case handles, giving an empty list.
            return new string[0];
        }

        /// <summary>
        /// Shows the menu as a list dialog; the item picked is raised with OnMenu.
        /// </summary>
        private void ShowMenu(MenuValue menu)
        {
            // Kept because the click handler receives only the item index.
            _menu=menu;

            AlertDialog.Builder builder=new AlertDialog.Builder(Context);

            builder.SetTitle(XMenuNames[(int)menu]);
            // The shown items, and so args.Which, follow the array order that MenuItems returns.
            builder.SetItems(MenuItems(menu),MenuClicked);
            builder.Show();
        }

        private void MenuClicked(object sender, DialogClickEventArgs args)
        {
            // Which is the picked position in the list, for example 2 for the third item.
            if(OnMenu!=null)
                OnMenu(_menu,args.Which);
        }

        // drawing

        /// <summary>
        /// Text is drawn over a black shadow one pixel down and right, so it reads on any art.
        /// </summary>
        private void DrawLabel(Canvas canvas, string text, float x, float y)
        {
            ForcesDraw.DrawShadow(canvas,text,x,y,1,_text_font);
        }

        private void DrawButton(Canvas canvas, string text, float left, float top, float width, float height, bool is_active)
        {
            // Inset by one pixel on each side, so the frames of boxes that touch, such as the load
            // slots, keep a gap instead of overlapping.
            _rect_dest.Set(left+1,top+1,left+width-1,top+height-1);

            canvas.DrawRect(_rect_dest,_button_brush);

            // The blank box art is stretched over the fill when it was loaded; otherwise the plain
            // fill shows.
            if(_blankbox!=null)
            {
                _rect_src.Set(0,0,_blankbox.Width,_blankbox.Height);

                canvas.DrawBitmap(_blankbox,_rect_src,_rect_dest,null);
            }

            // Active boxes get the 2-pixel yellow frame, all others the 1-pixel white one.
            canvas.DrawRect(_rect_dest,is_active?_active_pen:_frame_pen);

            // The baseline sits 5 below the middle: a 40-high button at top 0 has its text drawn
            // at y=25.
            DrawLabel(canvas,text,left+4,top+height/2+5);
        }

        private StatusValue StatusOf(Counter counter)
        {
            // Tests run in order and the first match wins, so a cyber or space unit never shows a
            // hangar and a ship never shows a carrier deck.
            Aircraft plane=counter.Unit.Base;

            if(plane.IsCyber())
                return StatusValue.XCyberStatus;

            if(plane.IsSatellite())
                return StatusValue.XSpaceStatus;

            if(counter.HasFlag(Counter.XInHangar))
                return StatusValue.XHangarStatus;

            if(plane.IsShip())
                return StatusValue.XWaterStatus;

            if(counter.HasFlag(Counter.XOnCarrier))
                return StatusValue.XCarrierStatus;

            if(plane.IsLand()||counter.HasFlag(Counter.XOnGround|Counter.XOnRunway))
                return StatusValue.XGroundStatus;

            return StatusValue.XCloudsStatus;
        }

        private void DrawPicture(Canvas canvas, Counter counter)
        {
            bool is_low=counter.HasFlag(Counter.XLowFlying);

            // Column 1 holds the low-flying art and column 0 the high.
            Bitmap status=_status[(int)StatusOf(counter),is_low?1:0];

            // The whole 80 by 80 picture box is filled first, under the status art.
            _rect_dest.Set(XPictureLeft,0,XTextLeft,XInfoHeight);

            canvas.DrawRect(_rect_dest,_button_brush);

            if(status!=null)
            {
                _rect_src.Set(0,0,status.Width,status.Height);

                canvas.DrawBitmap(status,_rect_src,_rect_dest,null);
            }

            object picture=counter.Unit.Base.Picture;

            // Picture is read as an object, so anything other than a non-negative int, including
            // -1 from FindPicture, leaves only the status art.
            if(_pictures!=null&&picture is int&&(int)picture>=0)
            {
                int index=(int)picture;
                // Index 8 gives column 2 and row 1, so the source cell starts at x=128, y=64.
                int x_picture=index%XPictureColumns*XPictureSrc;
                int y_picture=index/XPictureColumns*XPictureSrc;

                _rect_src.Set(x_picture,y_picture,x_picture+XPictureSrc,y_picture+XPictureSrc);
                // Drawn one to one at 64 by 64, eight pixels in from the left and at the top,
                // leaving the bottom rows for the High or Low label.
                _rect_dest.Set(XPictureLeft+8,0,XPictureLeft+8+XPictureSrc,XPictureSrc);

                canvas.DrawBitmap(_pictures,_rect_src,_rect_dest,null);
            }

            // Set again because the picture step changed _rect_dest, and the frame must surround
            // the whole box.
            _rect_dest.Set(XPictureLeft,0,XTextLeft,XInfoHeight);

            canvas.DrawRect(_rect_dest,_frame_pen);

            DrawLabel(canvas,is_low?MsgLow:MsgHigh,XPictureLeft+4,XInfoHeight-5);
        }

        private void DrawFlight(Canvas canvas, Counter counter)
        {
            UnitItem unit=counter.Unit;
            Aircraft plane=unit.Base;

            _builder.Clear();
            // The four lines have baselines at 15, 35, 55 and 75, five above the bottom of each
            // row.
            _builder.AppendFormat("{0} ({1} x {2})",counter.Desc(),counter.Number,plane.Notation);
            DrawLabel(canvas,_builder.ToString(),XTextLeft+4,XRowHeight-5);

            _builder.Clear();
            _builder.AppendFormat("{0} {1}",_control.SideString(unit.Side),MissionClass.MissionName(counter.Mission));
            DrawLabel(canvas,_builder.ToString(),XTextLeft+4,2*XRowHeight-5);

            _builder.Clear();
            _builder.AppendFormat("{0}{1} {2}",MsgSpeed,Misc.ISpeed(counter.Speed),Misc.SpeedName());
            DrawLabel(canvas,_builder.ToString(),XTextLeft+4,3*XRowHeight-5);

            _builder.Clear();
            // Fuel goes through Misc.ValueScale and is cut to a whole number for display.
            _builder.AppendFormat("{0}{1} {2}",MsgFuel,(int)Misc.ValueScale(counter.Fuel),Misc.DistName());
            DrawLabel(canvas,_builder.ToString(),XTextLeft+4,4*XRowHeight-5);
        }

        private void DrawLoads(Canvas canvas, Counter counter)
        {
            List<Load> loads=counter.CurrentLoad();
            int[] count=counter.Count;

            // At most eight slots are drawn, even when the load has more entries.
            for(int i=0; i<loads.Count&&i<XLoadSlots; ++i)
            {
                Ordnance weapon=loads[i].Weapon;

                // A load without a weapon leaves its slot empty.
                if(weapon==null)
                    continue;

                // Counts are matched to loads by index; a missing count shows as 0, and -1 shows
                // as Inf.
                int number=(count!=null&&i<count.Length)?count[i]:0;

                _builder.Clear();
                _builder.Append(weapon.Notation);
                _builder.Append(' ');
                _builder.Append(number==-1?MsgInf:number.ToString());

                // Fills a column of four before starting the next: i=5 is at left 420, top 20.
                float left=XLoadLeft+i/XLoadRows*XLoadWidth;
                float top=i%XLoadRows*XRowHeight;

                // The load at counter.Active is framed in yellow.
                DrawButton(canvas,_builder.ToString(),left,top,XLoadWidth,XRowHeight,i==counter.Active);
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // Clears the whole strip, so nothing from the previous frame is left.
            _rect_dest.Set(0,0,XInfoWidth,XInfoHeight);

            canvas.DrawRect(_rect_dest,_back_brush);

            Counter counter=_sel_counter;

            // Any exception while drawing the flight is dropped here, so the fixed buttons below
            // are still drawn.
            try
            {
                if(counter!=null)
                {
                    DrawPicture(canvas,counter);
                    DrawFlight(canvas,counter);
                    DrawLoads(canvas,counter);
                }
                else
                {
                    DrawLabel(canvas,MsgNoFlight,XTextLeft+4,XRowHeight-5);
                }
            }
            catch
            {
            }

            DrawButton(canvas,"<",XStepLeft,0,XButtonWidth,XHalfHeight,false);
            DrawButton(canvas,">",XStepLeft,XHalfHeight,XButtonWidth,XHalfHeight,false);
            DrawButton(canvas,"+",XSpeedLeft,0,XButtonWidth,XHalfHeight,false);
            DrawButton(canvas,"-",XSpeedLeft,XHalfHeight,XButtonWidth,XHalfHeight,false);

            int speed=_speed;

            for(int i=0; i<XGameNames.Length; ++i)
            {
                // Only the button whose multiple equals the speed is framed; a speed such as 2
                // frames none.
                DrawButton(canvas,XGameNames[i],XGameLeft,i*XRowHeight,XGameWidth,XRowHeight,XGameSpeeds[i]==speed);
            }

            DrawButton(canvas,MsgLoad,XLoadButtonLeft,0,XMenuWidth,XHalfHeight,false);

            // 0 gives Paused, 1 gives Real Time, and 5, for example, gives "5X Time".
            string time=(speed==0)?MsgPaused:(speed==1)?MsgReal:String.Format(MsgTime,speed);

            // Placed in the lower half of the Load column, under the Load button.
            DrawLabel(canvas,time,XLoadButtonLeft+4,XHalfHeight+XHalfHeight/2+5);

            for(int i=0; i<XMenuNames.Length; ++i)
            {
                // Rows of four: i=5 is at left 760, top 40, and the eighth place stays empty.
                float left=XMenuLeft+i%XMenuColumns*XMenuWidth;
                float top=i/XMenuColumns*XHalfHeight;

                DrawButton(canvas,XMenuNames[i],left,top,XMenuWidth,XHalfHeight,false);
            }
        }
    }
}
