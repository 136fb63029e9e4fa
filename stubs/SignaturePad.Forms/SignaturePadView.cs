// Stand-in for SignaturePad.Forms.SignaturePadView and SignatureImageFormat (package SignaturePad.Forms,
// not served here): a pad (a Grid, so XAML can put a caption inside it) that keeps the strokes it is
// given, each a list of points in the pad's units, and draws them into a PNG or JPEG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : Grid
    {
        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);

        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);

        public static readonly BindableProperty ClearTextProperty =
            BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "clear");

        List<Point[]> mlstStrokes = new List<Point[]>();

        /// <summary>The colour the pad draws in on screen.</summary>
        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        /// <summary>The width of a stroke, in the pad's units, on screen and in the image.</summary>
        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        /// <summary>The text of the pad's clear link.</summary>
        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        /// <summary>Raised when the strokes are erased.</summary>
        public event EventHandler Cleared;

        /// <summary>The strokes drawn, each the points of one touch from down to up; setting them replaces the drawing.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => mlstStrokes.Select(farrStroke => (IEnumerable<Point>)farrStroke.ToArray()).ToArray();
            set
            {
                mlstStrokes = (value ?? Enumerable.Empty<IEnumerable<Point>>())
                    .Where(fenmStroke => fenmStroke != null)
                    .Select(fenmStroke => fenmStroke.ToArray())
                    .Where(farrStroke => farrStroke.Length > 0)
                    .ToList();
                OnPropertyChanged(nameof(Strokes));
            }
        }

        /// <summary>True while nothing is drawn.</summary>
        public bool IsBlank => mlstStrokes.Count == 0;

        /// <summary>Erases the strokes.</summary>
        public void Clear()
        {
            mlstStrokes = new List<Point[]>();
            OnPropertyChanged(nameof(Strokes));
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// An image of the strokes in pxamStrokeColor on pxamFillColor, or null when nothing is drawn. trimCanvas cuts
        /// the image to the strokes (plus a stroke width around them), else it starts at the pad's corner and
        /// covers the pad. resize fits the image into the pad's size, keeping its shape; else one unit is one pixel.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat penmFormat, Color pxamStrokeColor, Color pxamFillColor, bool trimCanvas, bool resize)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);

            List<Point> llstPoints = mlstStrokes.SelectMany(farrStroke => farrStroke).ToList();
            double ldblMargin = Math.Max(1, StrokeWidth);
            double ldblLeft = 0, ldblTop = 0;
            double ldblRight = Math.Max(Width, llstPoints.Max(fpt => fpt.X) + ldblMargin);
            double ldblBottom = Math.Max(Height, llstPoints.Max(fpt => fpt.Y) + ldblMargin);
            if (trimCanvas)
            {
                ldblLeft = llstPoints.Min(fpt => fpt.X) - ldblMargin;
                ldblTop = llstPoints.Min(fpt => fpt.Y) - ldblMargin;
                ldblRight = llstPoints.Max(fpt => fpt.X) + ldblMargin;
                ldblBottom = llstPoints.Max(fpt => fpt.Y) + ldblMargin;
            }
            double ldblScale = 1;
            if (resize && Width > 0 && Height > 0)
            {
                ldblScale = Math.Min(Width / (ldblRight - ldblLeft), Height / (ldblBottom - ldblTop));
            }
            int lintWidth = Math.Max(1, (int)Math.Ceiling((ldblRight - ldblLeft) * ldblScale));
            int lintHeight = Math.Max(1, (int)Math.Ceiling((ldblBottom - ldblTop) * ldblScale));

            using (SKSurface lskSurface = SKSurface.Create(new SKImageInfo(lintWidth, lintHeight)))
            using (SKPaint lskPaint = new SKPaint { Color = ToSKColor(pxamStrokeColor), StrokeWidth = StrokeWidth, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, Style = SKPaintStyle.Stroke })
            {
                SKCanvas lskCanvas = lskSurface.Canvas;
                lskCanvas.Clear(ToSKColor(pxamFillColor));
                lskCanvas.Scale((float)ldblScale);
                lskCanvas.Translate((float)-ldblLeft, (float)-ldblTop);
                foreach (Point[] larrStroke in mlstStrokes)
                {
                    if (larrStroke.Length == 1)
                    {
                        lskCanvas.DrawPoint((float)larrStroke[0].X, (float)larrStroke[0].Y, lskPaint);
                        continue;
                    }
                    using (SKPath lskPath = new SKPath())
                    {
                        lskPath.MoveTo((float)larrStroke[0].X, (float)larrStroke[0].Y);
                        foreach (Point lpt in larrStroke.Skip(1)) lskPath.LineTo((float)lpt.X, (float)lpt.Y);
                        lskCanvas.DrawPath(lskPath, lskPaint);
                    }
                }
                lskCanvas.Flush();
                using (SKImage lskImage = lskSurface.Snapshot())
                using (SKData lskData = lskImage.Encode(penmFormat == SignatureImageFormat.Jpeg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100))
                {
                    Stream lsysStream = new MemoryStream(lskData.ToArray());
                    return Task.FromResult(lsysStream);
                }
            }
        }

        static SKColor ToSKColor(Color pxamColor) =>
            new SKColor((byte)(pxamColor.R * 255), (byte)(pxamColor.G * 255), (byte)(pxamColor.B * 255), (byte)(pxamColor.A * 255));
    }
}
