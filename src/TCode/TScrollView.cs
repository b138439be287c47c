using System;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Java.Util;

namespace TCode
{
    /// <summary>
    /// View that scrolls and zooms content of a given size, redraws itself every period while
    /// resumed, and turns touches into taps, double taps, long presses, scrolls and pinches.
    /// Edges are in view pixels at the current scale; the hooks get content pixels at scale 1.
    /// </summary>
    public class TScrollView: View
    {
        /// <summary>
        /// A press held this long without leaving the touch slop is a long press.
        /// </summary>
        public const long XLongPressTime=500;

        /// <summary>
        /// A second press this soon after a tap, and this near it, makes a double tap.
        /// </summary>
        public const long XDoubleTapTime=300;

        public const float XDoubleTapSlop=100;

        /// <summary>
        /// A finger that moves farther than this from where it went down scrolls.
        /// </summary>
        public const float XTouchSlop=16;

        private enum TouchValue { XNoTouch, XPressTouch, XScrollTouch, XLongTouch, XPinchTouch };

        private int   _period;
        private Timer _timer;

        private float _scale;
        private float _min_scale;
        private float _max_scale;
        private float _left_edge;
        private float _top_edge;
        private int   _width;
        private int   _height;
        private bool  _is_zoom_in;

        // A point that MinimalTo was asked for before the view had its size, brought into view
        // at the first layout.
        private bool  _is_minimal_pending;
        private float _minimal_x;
        private float _minimal_y;

        private TouchValue _touch=TouchValue.XNoTouch;
        private float _down_x;
        private float _down_y;
        private float _last_x;
        private float _last_y;
        private bool  _is_double;

        private bool  _has_tap;
        private long  _tap_time;
        private float _tap_x;
        private float _tap_y;

        private float _pinch_distance;
        private float _pinch_scale;
        private float _pinch_x;
        private float _pinch_y;

        /// <summary>
        /// Redraws the view from the timer's thread.
        /// </summary>
        private class RedrawTask: TimerTask
        {
            private TScrollView _view;

            public RedrawTask(TScrollView view)
            {
                _view=view;
            }

            public override void Run()
            {
                _view.PostInvalidate();
            }
        }

        private void Initialize(int period)
        {
            _period=period;

            _scale=_min_scale=_max_scale=1;

            _left_edge=_top_edge=0;

            _width=_height=0;

            _is_zoom_in=false;
        }

        public TScrollView(Context context, int period) : base(context)
        {
              Initialize(period);
        }

        public TScrollView(Context context, IAttributeSet attrs, int period) : base(context,attrs)
        {
              Initialize(period);
        }

        // redraw

        /// <summary>
        /// Stops the periodic redraw.
        /// </summary>
        public void Pause()
        {
            if(_timer!=null)
            {
                _timer.Cancel();

                _timer=null;
            }
        }

        /// <summary>
        /// Starts the periodic redraw; a cancelled timer cannot be scheduled again, so each resume
        /// makes a new one.
        /// </summary>
        public void Resume()
        {
            Pause();

            _timer=new Timer();

            _timer.Schedule(new RedrawTask(this),_period,_period);
        }

        // scroll and zoom

        public float Scale
        {
            get
            {
                return _scale;
            }
        }

        public float LeftEdge
        {
            get
            {
                return _left_edge;
            }
        }

        public float TopEdge
        {
            get
            {
                return _top_edge;
            }
        }

        /// <summary>
        /// Called after the scale changed when the change is to be reported.
        /// </summary>
        protected virtual void OnScaleChange()
        {
        }

        /// <summary>
        /// Zooms so that the content under view pixel (x,y) stays there; is_notify reports a
        /// change through OnScaleChange.
        /// </summary>
        private void ZoomAbout(float scale, float x, float y, bool is_notify)
        {
            ZoomAbout(scale,ContentX(x),ContentY(y),x,y,is_notify);
        }

        /// <summary>
        /// Zooms, within the limits, so that content pixel (content_x,content_y) comes under view
        /// pixel (x,y).
        /// </summary>
        private void ZoomAbout(float scale, float content_x, float content_y, float x, float y, bool is_notify)
        {
            if(scale>_max_scale)
                scale=_max_scale;

            if(scale<_min_scale)
                scale=_min_scale;

            bool is_change=scale!=_scale;

            _scale=scale;

            _left_edge=content_x*_scale-x;
            _top_edge=content_y*_scale-y;

            ClampEdges();

            if(is_change&&is_notify)
                OnScaleChange();
        }

        /// <summary>
        /// Sets the zoom about the middle of the view, within the limits.
        /// </summary>
        public void SetScale(float scale, bool is_notify)
        {
            ZoomAbout(scale,Width/2f,Height/2f,is_notify);
        }

        /// <summary>
        /// A current scale below the new limit is raised to it.
        /// </summary>
        public void SetMinScale(float scale, bool is_notify)
        {
            _min_scale=scale;

            if(_max_scale<_min_scale)
                _max_scale=_min_scale;

            SetScale(_scale,is_notify);
        }

        public void SetMaxScale(float scale, bool is_notify)
        {
            _max_scale=scale;

            if(_min_scale>_max_scale)
                _min_scale=_max_scale;

            SetScale(_scale,is_notify);
        }

        public void SetLeftEdge(float left_edge)
        {
            _left_edge=left_edge;

            ClampEdges();
        }

        public void SetTopEdge(float top_edge)
        {
            _top_edge=top_edge;

            ClampEdges();
        }

        /// <summary>
        /// Content width in pixels at scale 1.
        /// </summary>
        public void SetWidth(int width)
        {
            _width=width;

            ClampEdges();
        }

        public void SetHeight(int height)
        {
            _height=height;

            ClampEdges();
        }

        /// <summary>
        /// With zoom-in on, a double tap toggles between the largest and smallest scale instead
        /// of calling OnDoubleUp.
        /// </summary>
        public void SetZoomIn(bool is_zoom_in)
        {
            _is_zoom_in=is_zoom_in;
        }

        /// <summary>
        /// Scrolls by the least amount that brings content pixel (x,y) into view.
        /// </summary>
        public void MinimalTo(float x, float y)
        {
            if(Width==0)
            {
                _is_minimal_pending=true;
                _minimal_x=x;
                _minimal_y=y;

                return;
            }

            float view_x=x*_scale;
            float view_y=y*_scale;

            if(view_x<_left_edge)
                _left_edge=view_x;
            else
            if(view_x>_left_edge+Width)
                _left_edge=view_x-Width;

            if(view_y<_top_edge)
                _top_edge=view_y;
            else
            if(view_y>_top_edge+Height)
                _top_edge=view_y-Height;

            ClampEdges();
        }

        /// <summary>
        /// Keeps the edges between 0 and the part of the scaled content that does not fit.
        /// </summary>
        private void ClampEdges()
        {
            float max_left=Math.Max(0,_width*_scale-Width);
            float max_top=Math.Max(0,_height*_scale-Height);

            _left_edge=Math.Max(0,Math.Min(_left_edge,max_left));
            _top_edge=Math.Max(0,Math.Min(_top_edge,max_top));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed,left,top,right,bottom);

            ClampEdges();

            if(_is_minimal_pending&&Width>0)
            {
                _is_minimal_pending=false;

                MinimalTo(_minimal_x,_minimal_y);
            }
        }

        // drawing

        /// <summary>
        /// Leaves the canvas scrolled and zoomed, so the subclass draws in content pixels.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            canvas.Translate(-_left_edge,-_top_edge);
            canvas.Scale(_scale,_scale);
        }

        /// <summary>
        /// Undoes the transform of OnDraw, so the canvas is in view pixels again.
        /// </summary>
        protected void NominalCanvas(Canvas canvas)
        {
            canvas.Scale(1/_scale,1/_scale);
            canvas.Translate(_left_edge,_top_edge);
        }

        // touch hooks: content pixels at scale 1

        protected virtual void OnSingleUp(float pixel_x, float pixel_y)
        {
        }

        protected virtual void OnDoubleUp(float pixel_x, float pixel_y)
        {
        }

        protected virtual void OnLongDown(float pixel_x, float pixel_y)
        {
        }

        protected virtual void OnLongMove(float pixel_x, float pixel_y)
        {
        }

        protected virtual void OnLongSingleUp(float pixel_x, float pixel_y)
        {
        }

        protected virtual void OnLongDoubleUp(float pixel_x, float pixel_y)
        {
        }

        private float ContentX(float x)
        {
            return (x+_left_edge)/_scale;
        }

        private float ContentY(float y)
        {
            return (y+_top_edge)/_scale;
        }

        private static float Distance(float x0, float y0, float x1, float y1)
        {
            float dx=x1-x0;
            float dy=y1-y0;

            return (float)Math.Sqrt(dx*dx+dy*dy);
        }

        /// <summary>
        /// A press turns into a long press once it has been held XLongPressTime, judged by the
        /// event times, so no timer is needed.
        /// </summary>
        private bool IsLongPress(MotionEvent e)
        {
            return e.EventTime-e.DownTime>=XLongPressTime;
        }

        private void StartLong()
        {
            _touch=TouchValue.XLongTouch;

            OnLongDown(ContentX(_down_x),ContentY(_down_y));
        }

        private void StartPinch(MotionEvent e)
        {
            float x0=e.GetX(0);
            float y0=e.GetY(0);
            float x1=e.GetX(1);
            float y1=e.GetY(1);

            _touch=TouchValue.XPinchTouch;

            _has_tap=false;

            _pinch_distance=Distance(x0,y0,x1,y1);
            _pinch_scale=_scale;

            // The content point under the middle of the fingers stays under it.
            _pinch_x=ContentX((x0+x1)/2);
            _pinch_y=ContentY((y0+y1)/2);
        }

        private void MovePinch(MotionEvent e)
        {
            float x0=e.GetX(0);
            float y0=e.GetY(0);
            float x1=e.GetX(1);
            float y1=e.GetY(1);

            if(_pinch_distance<1)
                return;

            float scale=_pinch_scale*Distance(x0,y0,x1,y1)/_pinch_distance;

            ZoomAbout(scale,_pinch_x,_pinch_y,(x0+x1)/2,(y0+y1)/2,true);
        }

        private void Release(MotionEvent e)
        {
            float x=e.GetX();
            float y=e.GetY();

            switch(_touch)
            {
            case TouchValue.XPressTouch:
                  if(IsLongPress(e))
                  {
                      StartLong();

                      Release(e);

                      return;
                  }

                  if(_is_double)
                  {
                      _has_tap=false;

                      if(_is_zoom_in)
                          ZoomAbout((_scale<_max_scale)?_max_scale:_min_scale,x,y,true);
                      else
                          OnDoubleUp(ContentX(x),ContentY(y));
                  }
                  else
                  {
                      _has_tap=true;
                      _tap_time=e.EventTime;
                      _tap_x=x;
                      _tap_y=y;

                      OnSingleUp(ContentX(x),ContentY(y));
                  }
                  break;

            case TouchValue.XLongTouch:
                  if(_is_double)
                      OnLongDoubleUp(ContentX(x),ContentY(y));
                  else
                      OnLongSingleUp(ContentX(x),ContentY(y));
                  break;
            }

            _touch=TouchValue.XNoTouch;
        }

        /// <summary>
        /// Press, move and release scroll; two fingers zoom; a tap, double tap and long press
        /// call the hooks.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            switch(e.ActionMasked)
            {
            case MotionEventActions.Down:
                  _down_x=_last_x=e.GetX();
                  _down_y=_last_y=e.GetY();

                  _is_double=_has_tap&&e.EventTime-_tap_time<=XDoubleTapTime
                             &&Distance(_tap_x,_tap_y,_down_x,_down_y)<=XDoubleTapSlop;

                  _has_tap=false;

                  _touch=TouchValue.XPressTouch;
                  break;

            case MotionEventActions.PointerDown:
                  if(_touch!=TouchValue.XLongTouch&&e.PointerCount>=2)
                      StartPinch(e);
                  break;

            case MotionEventActions.Move:
                  float x=e.GetX();
                  float y=e.GetY();

                  switch(_touch)
                  {
                  case TouchValue.XPressTouch:
                        if(IsLongPress(e))
                        {
                            StartLong();

                            OnLongMove(ContentX(x),ContentY(y));
                        }
                        else
                        if(Distance(_down_x,_down_y,x,y)>XTouchSlop)
                        {
                            _touch=TouchValue.XScrollTouch;

                            SetLeftEdge(_left_edge-(x-_last_x));
                            SetTopEdge(_top_edge-(y-_last_y));
                        }
                        break;

                  case TouchValue.XScrollTouch:
                        SetLeftEdge(_left_edge-(x-_last_x));
                        SetTopEdge(_top_edge-(y-_last_y));
                        break;

                  case TouchValue.XLongTouch:
                        OnLongMove(ContentX(x),ContentY(y));
                        break;

                  case TouchValue.XPinchTouch:
                        if(e.PointerCount>=2)
                            MovePinch(e);
                        break;
                  }

                  // While still a press the last point stays the down point, so a scroll starts
                  // with the whole distance from it.
                  if(_touch!=TouchValue.XPressTouch)
                  {
                      _last_x=x;
                      _last_y=y;
                  }
                  break;

            case MotionEventActions.PointerUp:
                  // Lifting one of two fingers ends the pinch; the rest of the touch is ignored.
                  if(_touch==TouchValue.XPinchTouch)
                      _touch=TouchValue.XNoTouch;
                  break;

            case MotionEventActions.Up:
                  Release(e);
                  break;

            case MotionEventActions.Cancel:
                  _touch=TouchValue.XNoTouch;
                  _has_tap=false;
                  break;
            }

            return true;
        }
    }
}
