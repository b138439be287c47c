// Stand-in for the Android API (Android.Views): only the members the project calls, plus what the
// host needs to lay out, draw and touch the content view.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	public class View
	{
		private Context _context;
		private int _left, _top, _right, _bottom;
		private bool _invalidated = true;

		public View(Context context) { _context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) {}

		public Context Context { get { return _context; } }
		public Resources Resources { get { return _context.Resources; } }

		public int Left { get { return _left; } }
		public int Top { get { return _top; } }
		public int Right { get { return _right; } }
		public int Bottom { get { return _bottom; } }
		public int Width { get { return _right - _left; } }
		public int Height { get { return _bottom - _top; } }

		// Sets the frame (in the parent's coordinates), then calls OnLayout, as Android's layout() does.
		public void Layout(int l, int t, int r, int b)
		{
			bool changed = l != _left || t != _top || r != _right || b != _bottom;
			_left = l; _top = t; _right = r; _bottom = b;
			OnLayout(changed, l, t, r, b);
			_invalidated = true;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) {}
		protected virtual void OnDraw(Canvas canvas) {}

		// Draws the view (OnDraw) and then its children (DispatchDraw), in the view's own coordinates.
		public virtual void Draw(Canvas canvas)
		{
			_invalidated = false;
			OnDraw(canvas);
			DispatchDraw(canvas);
		}

		protected virtual void DispatchDraw(Canvas canvas) {}

		public virtual bool OnTouchEvent(MotionEvent e) { return false; }

		// Delivers a touch in the view's own coordinates.
		public virtual bool DispatchTouchEvent(MotionEvent e) { return OnTouchEvent(e); }

		public void PostInvalidate() { _invalidated = true; }

		// Stand-in only: whether PostInvalidate was called since the last Draw.
		public bool IsInvalidated { get { return _invalidated; } }

		public void Dispose() {}
	}

	public class ViewGroup : View
	{
		public class LayoutParams
		{
			public const int MatchParent = -1;

			public LayoutParams(int width, int height) {}
		}

		private List<View> _children = new List<View>();
		private View _touch_target;

		public ViewGroup(Context context) : base(context) {}
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) {}

		public int ChildCount { get { return _children.Count; } }
		public View GetChildAt(int index) { return index >= 0 && index < _children.Count ? _children[index] : null; }

		public virtual void AddView(View child, LayoutParams lp) { _children.Add(child); }

		// Draws each child translated to its frame and clipped to it.
		protected override void DispatchDraw(Canvas canvas)
		{
			foreach (View child in _children.ToArray())
			{
				if (child.Width <= 0 || child.Height <= 0) continue;
				int saved = canvas.Save();
				canvas.Translate(child.Left, child.Top);
				canvas.ClipRect(0, 0, child.Width, child.Height);
				child.Draw(canvas);
				canvas.RestoreToCount(saved);
			}
		}

		// A Down goes to the topmost child under it (in the child's coordinates); the rest of that
		// gesture goes to the same child. Touches no child takes go to the group's OnTouchEvent.
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			MotionEventActions action = e.ActionMasked;
			if (action == MotionEventActions.Down)
			{
				_touch_target = null;
				float x = e.GetX(), y = e.GetY();
				for (int i = _children.Count - 1; i >= 0; i--)
				{
					View child = _children[i];
					if (x >= child.Left && x < child.Right && y >= child.Top && y < child.Bottom)
					{
						if (DispatchToChild(child, e))
						{
							_touch_target = child;
							return true;
						}
					}
				}
				return OnTouchEvent(e);
			}
			bool handled;
			if (_touch_target != null) handled = DispatchToChild(_touch_target, e);
			else handled = OnTouchEvent(e);
			if (action == MotionEventActions.Up || action == MotionEventActions.Cancel) _touch_target = null;
			return handled;
		}

		private static bool DispatchToChild(View child, MotionEvent e)
		{
			MotionEvent copy = MotionEvent.Obtain(e);
			copy.OffsetLocation(-child.Left, -child.Top);
			return child.DispatchTouchEvent(copy);
		}
	}

	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		PointerDown = 5,
		PointerUp = 6,
		Mask = 0xff,
	}

	public sealed class MotionEvent
	{
		private long _down_time;
		private long _event_time;
		private MotionEventActions _action;
		private float[] _x;
		private float[] _y;

		private MotionEvent() {}

		// Stand-in form of the multi-pointer obtain: pointer i at (xs[i], ys[i]). For PointerDown/PointerUp
		// put the pointer index in the action: (MotionEventActions)((index << 8) | (int)MotionEventActions.PointerUp).
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float[] xs, float[] ys)
		{
			MotionEvent e = new MotionEvent();
			e._down_time = downTime;
			e._event_time = eventTime;
			e._action = action;
			e._x = (float[])xs.Clone();
			e._y = (float[])ys.Clone();
			return e;
		}

		public static MotionEvent Obtain(MotionEvent other)
		{
			return Obtain(other._down_time, other._event_time, other._action, other._x, other._y);
		}

		public MotionEventActions ActionMasked { get { return _action & MotionEventActions.Mask; } }
		public int PointerCount { get { return _x.Length; } }
		public long DownTime { get { return _down_time; } }
		public long EventTime { get { return _event_time; } }

		public float GetX() { return _x[0]; }
		public float GetY() { return _y[0]; }
		public float GetX(int pointerIndex) { return _x[pointerIndex]; }
		public float GetY(int pointerIndex) { return _y[pointerIndex]; }

		public void OffsetLocation(float deltaX, float deltaY)
		{
			for (int i = 0; i < _x.Length; i++) { _x[i] += deltaX; _y[i] += deltaY; }
		}
	}

	[Flags]
	public enum GravityFlags
	{
		Top = 48,
		CenterHorizontal = 1,
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		IMenuItem SetTitle(int titleRes);
		// Stand-in: the title text as shown.
		string Title { get; }
	}

	public interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		int Size();
	}
}
