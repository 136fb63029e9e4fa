// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android (Bitmap, BitmapFactory, Canvas,
// Paint, Rect, Typeface, Matrix, Color, PorterDuff, Drawable, BitmapDrawable, LayerDrawable). Decoding, scaling,
// rotating, drawing and encoding hand on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int pintRed, int pintGreen, int pintBlue, int pintAlpha) { R = (byte)pintRed; G = (byte)pintGreen; B = (byte)pintBlue; A = (byte)pintAlpha; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Red => new Color(255, 0, 0, 255);
        public static Color White => new Color(255, 255, 255, 255);
        internal SKColor ToSkia() => new SKColor(R, G, B, A);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        internal SKTypeface mskiTypeface;
        public static Typeface Create(string pstrFamilyName, TypefaceStyle penmStyle) => new Typeface
        {
            mskiTypeface = SKTypeface.FromFamilyName(pstrFamilyName,
                penmStyle == TypefaceStyle.Bold || penmStyle == TypefaceStyle.BoldItalic ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal,
                SKFontStyleWidth.Normal,
                penmStyle == TypefaceStyle.Italic || penmStyle == TypefaceStyle.BoldItalic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright)
        };
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay }

        internal static SKBlendMode ToSkia(Mode penmMode)
        {
            switch (penmMode)
            {
                case Mode.Lighten: return SKBlendMode.Lighten;
                case Mode.Darken: return SKBlendMode.Darken;
                case Mode.Src: return SKBlendMode.Src;
                case Mode.Clear: return SKBlendMode.Clear;
                case Mode.Multiply: return SKBlendMode.Multiply;
                case Mode.Screen: return SKBlendMode.Screen;
                // Add, SrcAtop and DstAtop match no SKBlendMode name exactly, so this
                // case-sensitive parse throws for them, where Android blends them.
                default: return (SKBlendMode)Enum.Parse(typeof(SKBlendMode), penmMode.ToString());
            }
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style { Fill, Stroke, FillAndStroke }
        public enum Align { Left, Center, Right }

        internal readonly SKPaint mskiPaint = new SKPaint();

        public void SetStyle(Style penmStyle) => mskiPaint.Style = penmStyle == Style.Fill ? SKPaintStyle.Fill : penmStyle == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.StrokeAndFill;
        public Color Color { set => mskiPaint.Color = value.ToSkia(); }
        public void SetTypeface(Typeface pandTypeface) => mskiPaint.Typeface = pandTypeface?.mskiTypeface;
        public Align TextAlign { get => (Align)(int)mskiPaint.TextAlign; set => mskiPaint.TextAlign = (SKTextAlign)(int)value; }
        public float TextSize { get => mskiPaint.TextSize; set => mskiPaint.TextSize = value; }
        public bool AntiAlias { get => mskiPaint.IsAntialias; set => mskiPaint.IsAntialias = value; }
        public bool FilterBitmap { get => mskiPaint.FilterQuality != SKFilterQuality.None; set => mskiPaint.FilterQuality = value ? SKFilterQuality.Medium : SKFilterQuality.None; }
        public bool Dither { get => mskiPaint.IsDither; set => mskiPaint.IsDither = value; }

        /// <summary>The bounds of the text's characters from START to END, relative to the origin at (0,0).</summary>
        public void GetTextBounds(string pstrText, int pintStart, int pintEnd, Rect pandBounds)
        {
            var rect = new SKRect();
            mskiPaint.MeasureText(pstrText.Substring(pintStart, pintEnd - pintStart), ref rect);
            pandBounds.Left = (int)Math.Floor(rect.Left);
            pandBounds.Top = (int)Math.Floor(rect.Top);
            pandBounds.Right = (int)Math.Ceiling(rect.Right);
            pandBounds.Bottom = (int)Math.Ceiling(rect.Bottom);
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix mskiMatrix = SKMatrix.CreateIdentity();
        public bool PostRotate(float pfltDegrees) { mskiMatrix = mskiMatrix.PostConcat(SKMatrix.CreateRotationDegrees(pfltDegrees)); return true; }
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }
        public enum CompressFormat { Jpeg, Png, Webp }

        internal SKBitmap mskiBitmap;
        internal Bitmap(SKBitmap pskiBitmap) { mskiBitmap = pskiBitmap; }

        public int Width => mskiBitmap.Width;
        public int Height => mskiBitmap.Height;
        public bool IsRecycled => mskiBitmap == null;

        public void Recycle()
        {
            mskiBitmap?.Dispose();
            mskiBitmap = null;
        }

        /// <summary>
        /// The mutable flag is ignored in this stub; Android returns an immutable copy when it is
        /// false.
        /// </summary>
        public Bitmap Copy(Config penmConfig, bool pblnMutable) => new Bitmap(mskiBitmap.Copy(ColorType(penmConfig)));

        public bool Compress(CompressFormat penmFormat, int pintQuality, Stream psysStream)
        {
            using (var image = SKImage.FromBitmap(mskiBitmap))
            using (var data = image.Encode(penmFormat == CompressFormat.Png ? SKEncodedImageFormat.Png : penmFormat == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg, pintQuality))
            {
                if (data == null) return false;
                data.SaveTo(psysStream);
                return true;
            }
        }

        public static Bitmap CreateScaledBitmap(Bitmap pandSource, int pintWidth, int pintHeight, bool pblnFilter)
        {
            if (pintWidth <= 0 || pintHeight <= 0) throw new ArgumentException("width and height must be > 0");
            return new Bitmap(pandSource.mskiBitmap.Resize(new SKImageInfo(pintWidth, pintHeight, pandSource.mskiBitmap.ColorType, pandSource.mskiBitmap.AlphaType), pblnFilter ? SKFilterQuality.Medium : SKFilterQuality.None));
        }

        public static Bitmap CreateBitmap(int pintWidth, int pintHeight, Config penmConfig) => new Bitmap(new SKBitmap(pintWidth, pintHeight, ColorType(penmConfig), SKAlphaType.Premul));

        /// <summary>The part of SOURCE at X,Y of WIDTH x HEIGHT, transformed by MATRIX (rotated, scaled).</summary>
        public static Bitmap CreateBitmap(Bitmap pandSource, int pintX, int pintY, int pintWidth, int pintHeight, Matrix pandMatrix, bool pblnFilter)
        {
            var rectBounds = pandMatrix.mskiMatrix.MapRect(new SKRect(0, 0, pintWidth, pintHeight));
            var skiResult = new SKBitmap((int)Math.Round(rectBounds.Width), (int)Math.Round(rectBounds.Height), pandSource.mskiBitmap.ColorType, pandSource.mskiBitmap.AlphaType);
            using (var canvas = new SKCanvas(skiResult))
            using (var paint = new SKPaint { FilterQuality = pblnFilter ? SKFilterQuality.Medium : SKFilterQuality.None })
            {
                canvas.Translate(-rectBounds.Left, -rectBounds.Top);
                canvas.Concat(ref pandMatrix.mskiMatrix);
                // Android throws when the region runs past the source; this stub has no such
                // check.
                canvas.DrawBitmap(pandSource.mskiBitmap, new SKRect(pintX, pintY, pintX + pintWidth, pintY + pintHeight), new SKRect(0, 0, pintWidth, pintHeight), paint);
            }
            return new Bitmap(skiResult);
        }

        static SKColorType ColorType(Config penmConfig) => penmConfig == Config.Alpha8 ? SKColorType.Alpha8 : penmConfig == Config.Rgb565 ? SKColorType.Rgb565 : penmConfig == Config.Argb4444 ? SKColorType.Argb4444 : SKColorType.Rgba8888;
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
        }

        /// <summary>The decoded image, or null when the data is no image.</summary>
        public static Bitmap DecodeByteArray(byte[] parrData, int pintOffset, int pintLength, Options pandOptions)
        {
            using (var skiData = SKData.CreateCopy(new ReadOnlySpan<byte>(parrData, pintOffset, pintLength)))
            using (var skiCodec = SKCodec.Create(skiData))
            {
                var skiBitmap = skiCodec == null ? null : SKBitmap.Decode(skiCodec);
                return skiBitmap == null ? null : new Bitmap(skiBitmap);
            }
        }

        public static Bitmap DecodeByteArray(byte[] parrData, int pintOffset, int pintLength) => DecodeByteArray(parrData, pintOffset, pintLength, null);
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap mandBitmap;
        readonly SKCanvas mskiCanvas;

        public Canvas(Bitmap pandBitmap) { mandBitmap = pandBitmap; mskiCanvas = new SKCanvas(pandBitmap.mskiBitmap); }

        public int Height => mandBitmap.Height;

        public void DrawColor(Color pandColor, PorterDuff.Mode penmMode) { mskiCanvas.DrawColor(pandColor.ToSkia(), PorterDuff.ToSkia(penmMode)); mskiCanvas.Flush(); }
        public void DrawBitmap(Bitmap pandBitmap, float pfltLeft, float pfltTop, Paint pandPaint) { mskiCanvas.DrawBitmap(pandBitmap.mskiBitmap, pfltLeft, pfltTop, pandPaint?.mskiPaint); mskiCanvas.Flush(); }
        public void DrawText(string pstrText, float pfltX, float pfltY, Paint pandPaint) { mskiCanvas.DrawText(pstrText, pfltX, pfltY, pandPaint.mskiPaint); mskiCanvas.Flush(); }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn: a view's background, an icon.</summary>
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        /// <summary>
        /// Resources are ignored here; Android takes the target density from them.
        /// </summary>
        public BitmapDrawable(Android.Content.Res.Resources pandResources, Bitmap pandBitmap) { Bitmap = pandBitmap; }
        public Bitmap Bitmap { get; }
        public Android.Views.GravityFlags Gravity { get; set; } = Android.Views.GravityFlags.Fill;
    }

    /// <summary>Drawables drawn one over another, each inset within the bounds.</summary>
    public class LayerDrawable : Drawable
    {
        readonly Drawable[] marrLayers;
        readonly Rect[] marrInsets;

        public LayerDrawable(Drawable[] parrLayers) { marrLayers = parrLayers; marrInsets = new Rect[parrLayers.Length]; }

        public int NumberOfLayers => marrLayers.Length;
        public Drawable GetDrawable(int pintIndex) => marrLayers[pintIndex];
        /// <summary>
        /// Insets are only stored, and this stub draws no layers, unlike Android.
        /// </summary>
        public void SetLayerInset(int pintIndex, int pintLeft, int pintTop, int pintRight, int pintBottom) => marrInsets[pintIndex] = new Rect { Left = pintLeft, Top = pintTop, Right = pintRight, Bottom = pintBottom };
    }
}
