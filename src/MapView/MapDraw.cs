/*
 * Draws a map in a scrollable, zoomable view: a chart bitmap, translucent terrain contours with
 * roads, coloured place labels, and a red circle marking a hot position kept in map miles.
 * SetMainBitmap loads the chart into static fields shared by all instances and sizes the view, and
 * DrawAll reads that bitmap and its window on every draw. Touch callbacks from the base view
 * convert pixels to miles through the map, snap taps with the map's Quantum, move the hot position
 * and raise OnPeek, OnPoke or OnPump. The bit flags in NameFlags, together with IsNames, govern
 * which label kinds appear.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

using MapModel;
using Clash;
using TCode;

namespace MapView
{
    public class MapDraw: TScrollView
    {
        /// <summary>
        /// Each name flag is a distinct bit, so flags combine with |; XAllNames, 255, is all eight
        /// bits set.
        /// </summary>
        public const  uint XLocationNames=1;

        public const  uint XUnitNames=2;

        public const  uint XBaseNames=4;

        public const  uint XTargetNames=8;

        public const  uint XSMSiteNames=16;

        public const  uint XAAASiteNames=32;

        public const  uint XRadarNames=64;

        public const  uint XCommandNames=128;

        public const  uint XAllNames=255;

        /// <summary>
        /// Default hot circle radius in pixels; also the snapping quantum for taps.
        /// </summary>
        private const int XHotRadius=16;

        private Map          _map;

        private Rect         _window;

        private Paint        _hot_paint;

        /// <summary>
        /// Drawn radius of the hot circle in pixels: 32 while a long press is held, otherwise
        /// XHotRadius.
        /// </summary>
        private int          _hot_radius;

        /// <summary>
        /// Hot position in map miles; OnDraw converts it to pixels with MilesToPixels at each draw.
        /// </summary>
        private Coordinate   _hot;

        private bool _is_map;

        private bool _is_names;
        private bool _is_elevations;
        private uint _name_flags;

        private Paint    _elevation_brush;
        private Paint    _rough_brush;
        private Paint    _forest_brush;
        private Paint    _urban_brush;

        private Paint     _road_pen;

        public event Picker OnPeek;

        public event Picker OnPoke;

        public event Picker OnPump;

        /// <summary>
        /// One Path reused for every contour and road; each draw resets it first.
        /// </summary>
        private Android.Graphics.Path   _polygon=new Android.Graphics.Path();

        /// <summary>
        /// Label paints indexed by label size, with text sizes 8, 12, 16 and 20; labels of size 4
        /// or more are not drawn.
        /// </summary>
        private Paint[] _map_font=new Paint[4];

        /// <summary>
        /// Shared by both constructors: sets the base view's scale limits from 0.1 to 2 starting at
        /// 1, builds the hot marker and layer paints, and turns map, names and elevations on.
        /// </summary>
        private void Initialize(Context context, Map map)
        {
                 _map=map;

                SetMaxScale(2,true);

                SetMinScale(.1f,true);

                 SetScale(1,true);

                 SetZoomIn(false);

             _hot=new Coordinate(0,0);

         _hot_paint=new Paint();

         _hot_paint.Color=Color.Red;

        _hot_paint.StrokeWidth=2;

        _hot_paint.SetStyle(Paint.Style.Stroke);

        _hot_radius=XHotRadius;

                _elevation_brush=new Paint();

                  // Alpha 128 makes each terrain fill half transparent, so overlapping layers and
                  // the chart stay visible.
                  _elevation_brush.Color=Color.Argb(128,128,128,128);

                  _elevation_brush.SetStyle(Paint.Style.Fill);

                              _rough_brush=new Paint();

                              _rough_brush.Color=Color.Argb(128,255,128,0);

                              _rough_brush.SetStyle(Paint.Style.Fill);

                              _forest_brush=new Paint();

                              _forest_brush.Color=Color.Argb(128,0,255,0);

                              _forest_brush.SetStyle(Paint.Style.Fill);

                              _urban_brush=new Paint();

                              _urban_brush.Color=Color.Argb(128,255,255,0);

                              _urban_brush.SetStyle(Paint.Style.Fill);

            _road_pen=new Paint();

                              _road_pen.Color=Color.Rgb(0,0,0);

                              _road_pen.SetStyle(Paint.Style.Stroke);

                              _is_map=_is_names=_is_elevations=true;

                              // All name kinds except unit names, i.e. 253.
                              _name_flags=XLocationNames|XBaseNames|XTargetNames|XSMSiteNames|XAAASiteNames|XRadarNames|XCommandNames;

                    _map_font[0]=new Paint();
                    _map_font[0].TextSize=8;

                    _map_font[1]=new Paint();
                    _map_font[1].TextSize=12;

                    _map_font[2]=new Paint();
                    _map_font[2].TextSize=16;

                    _map_font[3]=new Paint();
                    _map_font[3].TextSize=20;
        }

        /// <summary>
        /// Layer order sets what lies on top: elevation, rough, forest and urban fills, then roads
        /// stroked over them. All of them are skipped when IsElevations is false.
        /// </summary>
        private void DrawElevation(Canvas canvas)
        {
            if(_is_elevations)
            {
                DrawContour(canvas,_map.Elevation,_elevation_brush);

                DrawContour(canvas,_map.Rough,    _rough_brush);

                DrawContour(canvas,_map.Forest,   _forest_brush);

                DrawContour(canvas,_map.Urban,    _urban_brush);

                DrawPath(  canvas,_map.Roads,     _road_pen);
            }
        }

        private void DrawContour(Canvas canvas, LinkedList<Contour> contours, Paint paint)
        {
            foreach(var contour in contours)
                DrawContour(canvas,contour,paint);
        }

        /// <summary>
        /// The first vertex starts the path and each later one adds a line; an empty contour draws
        /// nothing.
        /// </summary>
        private void DrawContour(Canvas canvas, Contour contour, Paint paint)
        {
            _polygon.Reset();

            bool is_first=true;

            foreach(var c in contour)
            {
                if(is_first)
                {
                    _polygon.MoveTo((float)c.X,(float)c.Y);
                }
                else
                {
                    _polygon.LineTo((float)c.X,(float)c.Y);
                }

                is_first=false;
            }

            canvas.DrawPath(_polygon, paint);
        }

        private void DrawPath(Canvas canvas, LinkedList<MapModel.Path> paths, Paint paint)
        {
            foreach(var path in paths)
                DrawPath(canvas,path,paint);
        }

        /// <summary>
        /// Same vertex walk as a contour, but the road pen has stroke style, so the path is drawn
        /// as an open line.
        /// </summary>
        private void DrawPath(Canvas canvas, MapModel.Path path, Paint paint)
        {
            _polygon.Reset();

            bool is_first=true;

            foreach(var c in path)
            {
                if(is_first)
                {
                    _polygon.MoveTo((float)c.X,(float)c.Y);
                }
                else
                {
                    _polygon.LineTo((float)c.X,(float)c.Y);
                }

                is_first=false;
            }

            canvas.DrawPath(_polygon, paint);
        }

        private void DrawLocation(Canvas canvas)
        {
            if(IsNames&&HasNameFlag(XLocationNames))
            {
                foreach(MapLabel map_label in _map.Location)
                    DrawLocation(canvas,map_label);
            }
        }

        private void DrawLocation(Canvas canvas, MapLabel label)
        {
            int size=label.Size;
            // Keeps the index within the four label paints.
            if(size>=4)
                return;

            Paint paint=_map_font[size];
            // The paints are shared between labels, so an alignment not listed here keeps whatever
            // the previous label of that size set.
            switch(label.Alignment)
            {
            case AlignValue.XLeftAlign:
                paint.TextAlign=Paint.Align.Left;
                break;

            case AlignValue.XCenterAlign:
                paint.TextAlign=Paint.Align.Center;
                break;

            case AlignValue.XRightAlign:
                paint.TextAlign=Paint.Align.Right;
                break;
            }

            string text=label.Value;

             float x=(float)label.XLoc;

             float y=(float)label.YLoc;

             paint.Color=Color.Rgb(0,0,0);

             // Black copies offset one pixel along each diagonal form an outline under the
             // coloured text drawn last.
             canvas.DrawText(text,x+1,y-1,paint);
             canvas.DrawText(text,x-1,y-1,paint);
             canvas.DrawText(text,x+1,y+1,paint);
             canvas.DrawText(text,x-1,y+1,paint);

             // Plain labels and any unlisted type stay black from above; water labels are blue and
             // forest labels dark green.
             switch(label.Type)
             {
             case LabelType.XPlainLabel:
                   paint.Color=Color.Rgb(0,0,0);
                   break;

             case LabelType.XWaterLabel:
                   paint.Color=Color.Rgb(0,0,255);
                   break;

             case LabelType.XForestLabel:
                   paint.Color=Color.Rgb(0,102,0);
                   break;
             }

            canvas.DrawText(text,x,y,paint);
        }

        /// <summary>
        /// Hook for subclasses; when it returns true for the hot position, OnDraw uses a 1 pixel
        /// stroke instead of 2.
        /// </summary>
        protected virtual bool InCloud(Coordinate coor)
        {
            return false;
        }

        /// <summary>
        /// The hot circle is drawn after DrawAll, so it sits above every map layer.
        /// </summary>
        protected override void OnDraw (Canvas canvas)
        {
            base.OnDraw (canvas);

            DrawAll(canvas);

            float x=MilesToPixels(_hot.X);
            float y=MilesToPixels(_hot.Y);

            _hot_paint.StrokeWidth=(InCloud(_hot))?1:2;

            canvas.DrawCircle(x,y,_hot_radius,_hot_paint);
        }

        /// <summary>
        /// With the map off, only a gray fill is drawn, but elevations and labels still follow. A
        /// chart decoded at reduced size is drawn on a canvas scaled by _chart_scaling so it fills
        /// the enlarged view; Save and Restore keep that scaling off the layers drawn after it.
        /// </summary>
        protected virtual void DrawAll(Canvas canvas)
        {
            if(!_is_map)
            {
                canvas.DrawColor(Color.Gray);
            }
            else
            if(_chart_scaling!=1)
            {
                canvas.Save();

                canvas.Scale(_chart_scaling,_chart_scaling);

                canvas.DrawBitmap(_main_chart,_window,_window,null);

                canvas.Restore();
            }
            else
            {
                canvas.DrawBitmap(_main_chart,_window,_window,null);
            }

            DrawElevation(canvas);
            DrawLocation(canvas);
        }

        /// <summary>
        /// A tap moves the hot position and snaps it with the map's Quantum, using XHotRadius
        /// pixels converted to miles as the step, before raising OnPeek.
        /// </summary>
        protected override void OnSingleUp(float pixel_x, float pixel_y)
        {
            base.OnSingleUp(pixel_x,pixel_y);

            _hot.X=PixelsToMiles(pixel_x);
            _hot.Y=PixelsToMiles(pixel_y);

            double quantum=PixelsToMiles(XHotRadius);

            _map.Quantum(ref _hot, quantum);

            if(OnPeek!=null)
                OnPeek();
        }

        /// <summary>
        /// A long press enlarges the hot circle to 32 pixels and places and snaps it like a tap,
        /// also raising OnPeek.
        /// </summary>
        protected override void OnLongDown(float pixel_x, float pixel_y)
        {
            base.OnLongDown(pixel_x,pixel_y);

            _hot_radius=32;

            _hot.X=PixelsToMiles(pixel_x);
            _hot.Y=PixelsToMiles(pixel_y);

            double quantum=PixelsToMiles(XHotRadius);

            _map.Quantum(ref _hot, quantum);

            if(OnPeek!=null)
                OnPeek();
        }

        /// <summary>
        /// While dragging, the hot position follows the finger unsnapped and no event is raised.
        /// </summary>
        protected override void OnLongMove(float pixel_x, float pixel_y)
        {
            base.OnLongMove(pixel_x,pixel_y);

            _hot.X=PixelsToMiles(pixel_x);
            _hot.Y=PixelsToMiles(pixel_y);
        }
        /// <summary>
        /// Release after a long press restores the normal radius and keeps the unsnapped position,
        /// then raises OnPoke.
        /// </summary>
        protected override void OnLongSingleUp(float pixel_x, float pixel_y)
        {
            base.OnLongSingleUp(pixel_x,pixel_y);

            _hot_radius=XHotRadius;

            _hot.X=PixelsToMiles(pixel_x);
            _hot.Y=PixelsToMiles(pixel_y);

            if(OnPoke!=null)
                OnPoke();
        }

        /// <summary>
        /// Same as OnLongSingleUp, but raises OnPump.
        /// </summary>
        protected override void OnLongDoubleUp(float pixel_x, float pixel_y)
        {
            base.OnLongDoubleUp(pixel_x,pixel_y);

            _hot_radius=XHotRadius;

            _hot.X=PixelsToMiles(pixel_x);
            _hot.Y=PixelsToMiles(pixel_y);

            if(OnPump!=null)
                OnPump();
        }

        public MapDraw(Context context, Map map) : base(context,30)
        {
              Initialize(context,map);
        }

        public MapDraw(Context context, IAttributeSet attrs, Map map) : base(context,attrs,30)
        {
              Initialize(context,map);
        }

        // public methods
        private static Bitmap _main_chart;

        /// <summary>
        /// Static, so the chart and its scaling are shared by every MapDraw.
        /// </summary>
        private static int    _chart_scaling;

        public void SetMainBitmap(int id,int scale)
        {
              // Once a bitmap is loaded, later calls reuse it whatever id they pass.
              if(_main_chart==null)
              {
                   BitmapFactory.Options options=
                   new BitmapFactory.Options();

                   // For some reason Android (or Mono) recompesses the bitmap instead of taking them as they are.
                   options.InScaled=false;

                   _chart_scaling=1;

                   // Decoding retries at lower resolution: a failure doubles _chart_scaling and
                   // uses it as InSampleSize, so the next decode is that many times smaller; a
                   // success multiplies it by scale. E.g. one failure followed by a success with
                   // scale 1 leaves 2, so the half-size bitmap is drawn at twice its size and the
                   // view keeps the full-resolution extent. The loop gives up once the scaling
                   // reaches 16.
                   while(_main_chart==null&&_chart_scaling<16)
                   {
                         try
                         {
                             _main_chart=BitmapFactory.DecodeResource(Resources,id,options);

                             _chart_scaling*=scale;

                                                          Console.WriteLine("SetMainBitmap {0}",_chart_scaling);
                         }
                         catch
                         {
                             _chart_scaling*=2;

                             options.InSampleSize=_chart_scaling;
                         }
                   }
              }

              int width= _main_chart.Width;
              int height=_main_chart.Height;

              // The whole bitmap is both source and destination, so DrawAll copies it 1:1 before
              // any canvas scaling.
              _window=new Android.Graphics.Rect(0,0,width,height);

              // Content size is the decoded size times the scaling.
              SetWidth( _chart_scaling*width);
              SetHeight(_chart_scaling*height);
              }

        /// <summary>
        /// Conversion between map miles and view pixels is left to the map; every touch handler and
        /// OnDraw goes through these two methods.
        /// </summary>
        public float MilesToPixels(double miles)
        {
            return (float)_map.ScaleI(miles);
        }

        public double PixelsToMiles(float pixels)
        {
            return _map.IScale(pixels);
        }

        /// <summary>
        /// The setter only assigns; unlike a tap, it does not snap with Quantum or raise any event.
        /// </summary>
        public Coordinate Hot
        {
            get
            {
                return _hot;
            }
            set
            {
                _hot=value;
            }
        }

        /// <summary>
        /// False replaces the chart with a gray fill in DrawAll.
        /// </summary>
        public bool IsMap
        {
            get
            {
                return _is_map;
            }

            set
            {
                _is_map=value;
            }
        }

        public bool IsElevations
        {
            get
            {
                return _is_elevations;
            }

            set
            {
                _is_elevations=value;
            }
        }

        public bool IsNames
        {
            get
            {
                return _is_names;
            }

            set
            {
                _is_names=value;
            }
        }

        /// <summary>
        /// Sets the hot position and passes its pixel location to the base MinimalTo overload.
        /// </summary>
        public void MinimalTo(Coordinate hot)
        {
            _hot=hot;

            float x=MilesToPixels(_hot.X);
            float y=MilesToPixels(_hot.Y);

            MinimalTo(x,y);
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void Startup()
        {
        }

        public uint NameFlags
        {
            get
            {
                return _name_flags;
            }
            set
            {
                _name_flags=value;
            }
        }

        /// <summary>
        /// True if any of the given bits is set; e.g. HasNameFlag(XBaseNames|XUnitNames) is true
        /// with the default flags even though unit names are off.
        /// </summary>
        public bool HasNameFlag(uint name_flag)
        {
            return (_name_flags&name_flag)!=0;
        }

       public void AddNameFlag(uint name_flag)
       {
           _name_flags|=name_flag;
       }

       public void DelNameFlag(uint name_flag)
       {
           // Clears only the given bits; e.g. removing XBaseNames from the default 253 leaves 249.
           _name_flags&=~name_flag;
       }
    }
}
