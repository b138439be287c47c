// Stand-in for the Android API (Android.Graphics): only the members the project calls, drawn with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		private uint _argb;

		public Color(int r, int g, int b) : this(r, g, b, 255) {}
		public Color(int r, int g, int b, int a)
		{
			_argb = ((uint)(a & 0xff) << 24) | ((uint)(r & 0xff) << 16) | ((uint)(g & 0xff) << 8) | (uint)(b & 0xff);
		}

		public byte A { get { return (byte)(_argb >> 24); } set { _argb = (_argb & 0x00ffffff) | ((uint)value << 24); } }

		public int ToArgb() { return unchecked((int)_argb); }

		public static Color Rgb(int r, int g, int b) { return new Color(r, g, b); }
		public static Color Argb(int a, int r, int g, int b) { return new Color(r, g, b, a); }

		public static Color Black { get { return new Color(0, 0, 0); } }
		public static Color White { get { return new Color(255, 255, 255); } }
		public static Color Gray { get { return new Color(0x88, 0x88, 0x88); } }
		public static Color Red { get { return new Color(255, 0, 0); } }

		internal SKColor ToSK() { return new SKColor(_argb); }
	}

	public class Paint
	{
		public enum Style { Fill, Stroke, FillAndStroke }
		public enum Align { Left, Center, Right }

		// Android's defaults: opaque black, Fill, hairline stroke, text size 12, left aligned, no anti-aliasing.
		private Color _color = Color.Black;
		private Style _style = Style.Fill;
		private float _stroke_width = 0;
		private float _text_size = 12;
		private Align _text_align = Align.Left;

		public Paint() {}

		public Color Color { get { return _color; } set { _color = value; } }
		public int Alpha { get { return _color.A; } set { _color.A = (byte)Math.Max(0, Math.Min(255, value)); } }
		public float StrokeWidth { get { return _stroke_width; } set { _stroke_width = value; } }
		public float TextSize { get { return _text_size; } set { _text_size = value; } }
		public Align TextAlign { get { return _text_align; } set { _text_align = value; } }

		public void SetStyle(Style style) { _style = style; }

		public float MeasureText(string text)
		{
			using (SKFont font = ToSKFont())
			{
				return font.MeasureText(text ?? "");
			}
		}

		internal SKPaint ToSK()
		{
			SKPaint p = new SKPaint();
			p.Color = _color.ToSK();
			p.StrokeWidth = _stroke_width;
			p.Style = _style == Style.Fill ? SKPaintStyle.Fill :
			          _style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill;
			return p;
		}

		internal SKFont ToSKFont()
		{
			SKFont f = new SKFont(SKTypeface.Default, _text_size);
			f.Edging = SKFontEdging.Alias;
			return f;
		}

		internal SKTextAlign ToSKAlign()
		{
			return _text_align == Align.Left ? SKTextAlign.Left :
			       _text_align == Align.Center ? SKTextAlign.Center : SKTextAlign.Right;
		}
	}

	public class Path
	{
		internal SKPath _path = new SKPath();

		public Path() {}

		public void Reset() { _path.Reset(); }
		public void MoveTo(float x, float y) { _path.MoveTo(x, y); }
		public void LineTo(float x, float y) { _path.LineTo(x, y); }
		public void Close() { _path.Close(); }
	}

	public class Rect
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Rect() {}
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		internal SKRect ToSK() { return new SKRect(Left, Top, Right, Bottom); }
	}

	public class RectF
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;

		public RectF() {}

		public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		internal SKRect ToSK() { return new SKRect(Left, Top, Right, Bottom); }
	}

	public class Bitmap
	{
		public enum Config { Argb8888 }
		public enum CompressFormat { Png }

		internal SKBitmap _bitmap;

		internal Bitmap(SKBitmap bitmap) { _bitmap = bitmap; }

		public int Width { get { return _bitmap.Width; } }
		public int Height { get { return _bitmap.Height; } }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			SKBitmap b = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
			b.Erase(SKColors.Transparent);
			return new Bitmap(b);
		}

		// Colour of one pixel as Android's int ARGB.
		public int GetPixel(int x, int y)
		{
			SKColor c = _bitmap.GetPixel(x, y);
			return new Color(c.Red, c.Green, c.Blue, c.Alpha).ToArgb();
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (SKData data = _bitmap.Encode(SKEncodedImageFormat.Png, quality))
			{
				if (data == null) return false;
				data.SaveTo(stream);
				return true;
			}
		}
	}

	public static class BitmapFactory
	{
		public class Options
		{
			public bool InScaled { get; set; } = true;
			public int InSampleSize { get; set; } = 1;
		}

		// Reads Resources/drawable/NAME.png next to the app's assembly; an unknown id throws
		// Resources.NotFoundException as on Android. InSampleSize > 1 decodes at 1/n of the size.
		public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id, Options opts)
		{
			string file = res.DrawableFile(id);
			SKBitmap b;
			using (FileStream s = File.OpenRead(file))
			{
				b = SKBitmap.Decode(s);
			}
			if (b == null) return null;
			// InScaled is never read, so the bitmap keeps the file's pixel size, where Android,
			// with InScaled true (its default), scales a drawable resource to the screen density.
			int n = opts == null ? 1 : opts.InSampleSize;
			// n is used as given, where Android rounds InSampleSize down to a power of two: n = 3
			// gives a third of each side here but half on Android.
			if (n > 1)
			{
				SKBitmap small = b.Resize(new SKImageInfo(Math.Max(1, b.Width / n), Math.Max(1, b.Height / n), b.ColorType, b.AlphaType), new SKSamplingOptions(SKFilterMode.Linear));
				b.Dispose();
				b = small;
			}
			return new Bitmap(b);
		}

		public static Bitmap DecodeFile(string path)
		{
			SKBitmap b = SKBitmap.Decode(path);
			return b == null ? null : new Bitmap(b);
		}
	}

	public class Canvas
	{
		internal SKCanvas _canvas;

		// Draws into the bitmap, as Android's Canvas(Bitmap).
		public Canvas(Bitmap bitmap)
		{
			_canvas = new SKCanvas(bitmap._bitmap);
		}

		public int Save() { return _canvas.Save(); }
		public void Restore() { _canvas.Restore(); }
		public void RestoreToCount(int count) { _canvas.RestoreToCount(count); }

		public void Translate(float dx, float dy) { _canvas.Translate(dx, dy); }
		public void Scale(float sx, float sy) { _canvas.Scale(sx, sy); }
		public void Rotate(float degrees, float px, float py) { _canvas.RotateDegrees(degrees, px, py); }

		public bool ClipRect(int left, int top, int right, int bottom) { _canvas.ClipRect(new SKRect(left, top, right, bottom)); return !_canvas.LocalClipBounds.IsEmpty; }

		// Fills the clip with the colour, blended src-over as on Android.
		public void DrawColor(Color color) { _canvas.DrawColor(color.ToSK(), SKBlendMode.SrcOver); }

		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
		{
			using (SKPaint p = paint.ToSK())
			{
				p.Style = SKPaintStyle.Stroke;	// Android strokes lines whatever the style
				_canvas.DrawLine(startX, startY, stopX, stopY, p);
			}
		}

		public void DrawRect(RectF rect, Paint paint) { using (SKPaint p = paint.ToSK()) _canvas.DrawRect(rect.ToSK(), p); }
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { using (SKPaint p = paint.ToSK()) _canvas.DrawCircle(cx, cy, radius, p); }
		public void DrawPath(Path path, Paint paint) { using (SKPaint p = paint.ToSK()) _canvas.DrawPath(path._path, p); }

		// Angles in degrees, clockwise from +x, as on Android.
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
		{
			using (SKPaint p = paint.ToSK())
			{
				_canvas.DrawArc(oval.ToSK(), startAngle, sweepAngle, useCenter, p);
			}
		}

		// y is the baseline; Paint.TextAlign places the text about x.
		public void DrawText(string text, float x, float y, Paint paint)
		{
			if (text == null) return;
			using (SKPaint p = paint.ToSK())
			using (SKFont f = paint.ToSKFont())
			{
				_canvas.DrawText(text, x, y, paint.ToSKAlign(), f, p);
			}
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
			DrawBitmap(bitmap, src, dst.ToSK(), paint);
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
		{
			DrawBitmap(bitmap, src, dst.ToSK(), paint);
		}

		private void DrawBitmap(Bitmap bitmap, Rect src, SKRect dst, Paint paint)
		{
			SKRect s = src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : src.ToSK();
			using (SKPaint p = BitmapPaint(paint))
			using (SKImage image = SKImage.FromBitmap(bitmap._bitmap))
			{
				_canvas.DrawImage(image, s, dst, new SKSamplingOptions(SKFilterMode.Linear), p);
			}
		}

		// The paint's alpha modulates the bitmap; a null paint draws it opaque.
		private static SKPaint BitmapPaint(Paint paint)
		{
			SKPaint p = new SKPaint();
			if (paint != null) p.Color = new SKColor(0, 0, 0, paint.Color.A);
			return p;
		}
	}
}
