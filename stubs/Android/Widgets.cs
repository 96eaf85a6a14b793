// Stand-in for Mono.Android's views, widgets and graphics (Android.Views, Android.Widget, Android.Graphics): they keep
// the state that code sets on them and draw nothing; the screen (PhoneStandIn.Screen) shows the Xamarin.Forms
// elements. Bitmaps are real pictures, over SkiaSharp (what Android itself draws with).
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using SkiaSharp;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public class View : Java.Lang.Object
    {
        IOnClickListener clickListener;
        public View(Context context) { Context = context; }
        public Context Context { get; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; } = true;
        public Drawable Background { get; set; }

        /// <summary>
        /// Ignores all four values, whereas Android's View stores the padding and lays its content
        /// out inside it.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackground(Drawable background) => Background = background;
        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;
        public bool PerformClick() { clickListener?.OnClick(this); return clickListener != null; }
        public virtual void Draw(Canvas canvas) { }
        /// <summary>
        /// Always false and never calls the click listener, whereas Android's View consumes touches
        /// on a clickable view and turns a tap into a click.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public PaintFlags PaintFlags { get; set; } = PaintFlags.AntiAlias;
        /// <summary>The error that Android shows beside a field; the screen prints it.</summary>
        public string Error { get; set; }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class AbsListView : ViewGroup
    {
        internal IOnScrollListener ScrollListener;
        public AbsListView(Context context) : base(context) { }
        public int SelectedItemPosition { get; private set; }
        public void SetOnScrollListener(IOnScrollListener listener) => ScrollListener = listener;
        public void SetSelection(int position) => SelectedItemPosition = position;

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }
    }

    public class ListView : AbsListView { public ListView(Context context) : base(context) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }
        public Drawable ProgressDrawable { get; set; } = new ColorDrawable(Color.Black);
        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Black);
    }

    public class RatingBar : ProgressBar
    {
        float rating;
        public RatingBar(Context context) : base(context) { }
        public float StepSize { get; set; } = 0.5f;
        public int NumStars { get; set; } = 5;
        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public float Rating
        {
            get => rating;
            set { if (rating == value) return; rating = value; RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(value)); }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float rating) { Rating = rating; }
            public float Rating { get; }
        }
    }
}

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16 }

    public readonly struct Color
    {
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
        public static implicit operator int(Color color) => color.ToArgb();
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Left, Top, Right, Bottom;
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        /// <summary>
        /// Kept apart from Color.A, so setting one leaves the other as it was; on Android, a
        /// Paint's alpha is the alpha of its color.
        /// </summary>
        public int Alpha { get; set; } = 255;
        public bool AntiAlias { get; set; }
        public float TextSize { get; set; } = 12;
        public void SetShadowLayer(float radius, float dx, float dy, Color shadowColor) { }
        /// <summary>
        /// Estimates 0.55 × TextSize per character ("abc" at 12 gives 19.8), and Ascent and Descent
        /// are fixed ratios too; Android reads the typeface's glyph widths and metrics.
        /// </summary>
        public float MeasureText(string text) => (text ?? "").Length * TextSize * 0.55f;
        public float Ascent() => -TextSize * 0.93f;
        public float Descent() => TextSize * 0.24f;
    }

    /// <summary>Draws nothing: there is no display.</summary>
    public class Canvas : Java.Lang.Object
    {
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, SrcIn, SrcAtop, Multiply }
    }

    /// <summary>A picture, over SkiaSharp.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Pixels;
        internal Bitmap(SKBitmap pixels) { Pixels = pixels ?? throw new ArgumentException("The picture could not be decoded"); }
        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            var pixels = new SKBitmap(width, height);
            // A new bitmap here is opaque white and Config is ignored; on Android, a new ARGB_8888
            // bitmap starts fully transparent.
            pixels.Erase(SKColors.White);
            return new Bitmap(pixels);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.High : SKFilterQuality.None));

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Webp takes the JPEG branch, so it writes JPEG bytes where Android writes WebP.
            using var data = Pixels.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(stream);
            return true;
        }

        public void Recycle() => Pixels.Dispose();
        protected override void Dispose(bool disposing) { if (disposing) Pixels.Dispose(); }

        public enum CompressFormat { Jpeg, Png, Webp }
        public enum Config { Argb8888, Rgb565 }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName, Options opts = null) => Decode(SKData.Create(pathName), opts);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts = null) =>
            Decode(SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length)), opts);

        /// <summary>InJustDecodeBounds fills OutWidth/OutHeight and gives no bitmap; InSampleSize divides both sides.</summary>
        static Bitmap Decode(SKData data, Options opts)
        {
            using var codec = data == null ? null : SKCodec.Create(data);
            if (codec == null) return null;
            // OutWidth and OutHeight always hold the full image size, whereas Android reports the
            // sampled size once a bitmap is decoded.
            if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
            if (opts?.InJustDecodeBounds == true) return null;
            var bitmap = SKBitmap.Decode(codec);
            // Divides by InSampleSize as given, so 3 turns 300×300 into 100×100; Android rounds it
            // down to a power of two, which gives 2 and 150×150.
            int sample = Math.Max(1, opts?.InSampleSize ?? 1);
            if (sample > 1) { var small = bitmap.Resize(new SKImageInfo(bitmap.Width / sample, bitmap.Height / sample), SKFilterQuality.Medium); bitmap.Dispose(); bitmap = small; }
            return new Bitmap(bitmap);
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }
        /// <summary>
        /// Keeps only the color and tints nothing, ignoring the mode; Android blends the color in
        /// by that PorterDuff mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public void SetShape(ShapeType shape) => Shape = shape;
        public void SetColor(int argb) => Color = Color.Argb(argb >> 24 & 255, argb >> 16 & 255, argb >> 8 & 255, argb & 255);
        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}
