// Stand-in for the SharpDX.Direct2D1, SharpDX.Direct3D11 and SharpDX.DXGI 4.0.1 assemblies, which
// call Windows' DirectX: off Windows the project compiles this file in their place. It holds only
// the types and members that Drawer2D and Boardview.Draw call, and draws with System.Drawing into
// a bitmap of the window's client size, which Present paints onto the window.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SharpDX.Mathematics.Interop;

namespace SharpDX.DXGI
{
    public enum Format { Unknown = 0, R8G8B8A8_UNorm = 28 }

    [Flags]
    public enum Usage { RenderTargetOutput = 32 }

    [Flags]
    public enum SwapChainFlags { None = 0, AllowModeSwitch = 2 }

    public enum SwapEffect { Discard = 0 }

    [Flags]
    public enum PresentFlags { None = 0 }

    public struct Rational
    {
        public int Numerator;
        public int Denominator;

        public Rational(int numerator, int denominator)
        {
            Numerator = numerator;
            Denominator = denominator;
        }
    }

    public struct ModeDescription
    {
        public int Width;
        public int Height;
        public Rational RefreshRate;
        public Format Format;

        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            Format = format;
        }
    }

    public struct SampleDescription
    {
        public int Count;
        public int Quality;

        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }
    }

    public struct SwapChainDescription
    {
        public ModeDescription ModeDescription;
        public SampleDescription SampleDescription;
        public Usage Usage;
        public int BufferCount;
        public IntPtr OutputHandle;
        public RawBool IsWindowed;
        public SwapEffect SwapEffect;
        public SwapChainFlags Flags;
    }

    public class SwapChain : IDisposable
    {
        private readonly Control window;
        internal readonly Bitmap Buffer;

        internal SwapChain(SwapChainDescription description)
        {
            window = Control.FromHandle(description.OutputHandle);
            // Drawer2D gives a width and height of 0, which take the window's client size.
            Buffer = new Bitmap(Math.Max(window.ClientSize.Width, 1), Math.Max(window.ClientSize.Height, 1));
        }

        /// <summary>
        /// syncInterval and flags are ignored here, and the buffer is painted at once on every
        /// call. DXGI with a nonzero sync interval waits for vertical blanks before presenting.
        /// </summary>
        public Result Present(int syncInterval, PresentFlags flags)
        {
            using (var graphics = window.CreateGraphics())
            {
                graphics.DrawImageUnscaled(Buffer, 0, 0);
            }
            return Result.Ok;
        }

        public void Dispose() => Buffer.Dispose();
    }

    public class Surface : IDisposable
    {
        internal Bitmap Bitmap;

        public static Surface FromSwapChain(SwapChain swapChain, int index) => new Surface { Bitmap = swapChain.Buffer };

        public void Dispose() { }
    }
}

namespace SharpDX.Direct3D11
{
    [Flags]
    public enum DeviceCreationFlags { None = 0, BgraSupport = 32 }

    public class Device : IDisposable
    {
        /// <summary>
        /// The driver type and creation flags are ignored, and the Device is an empty object.
        /// Direct3D 11 creates a real device on the chosen driver.
        /// </summary>
        public static void CreateWithSwapChain(Direct3D.DriverType driverType, DeviceCreationFlags flags, DXGI.SwapChainDescription swapChainDescription, out Device device, out DXGI.SwapChain swapChain)
        {
            device = new Device();
            swapChain = new DXGI.SwapChain(swapChainDescription);
        }

        public void Dispose() { }
    }
}

namespace SharpDX.Direct2D1
{
    public enum FeatureLevel { Level_DEFAULT = 0 }

    public enum AlphaMode { Unknown = 0, Ignore = 3 }

    public enum RenderTargetType { Default = 0 }

    public enum RenderTargetUsage { None = 0 }

    public enum FigureBegin { Filled = 0, Hollow = 1 }

    public enum FigureEnd { Open = 0, Closed = 1 }

    public struct PixelFormat
    {
        public DXGI.Format Format;
        public AlphaMode AlphaMode;

        public PixelFormat(DXGI.Format format, AlphaMode alphaMode)
        {
            Format = format;
            AlphaMode = alphaMode;
        }
    }

    public struct RenderTargetProperties
    {
        public RenderTargetType Type;
        public PixelFormat PixelFormat;
        public float DpiX;
        public float DpiY;
        public RenderTargetUsage Usage;
        public FeatureLevel MinLevel;
    }

    public struct Ellipse
    {
        public RawVector2 Point;
        public float RadiusX;
        public float RadiusY;

        public Ellipse(RawVector2 center, float radiusX, float radiusY)
        {
            Point = center;
            RadiusX = radiusX;
            RadiusY = radiusY;
        }
    }

    public class Factory : IDisposable
    {
        /// <summary>
        /// This stub always gives 96 by 96, whatever the screen's setting. Direct2D reports the
        /// system DPI, which is higher on scaled displays.
        /// </summary>
        public Size2F DesktopDpi => new Size2F(96, 96);

        public void Dispose() { }
    }

    public abstract class Brush : IDisposable
    {
        internal System.Drawing.Color DrawingColor;

        internal static System.Drawing.Color ToDrawingColor(RawColor4 color) =>
            System.Drawing.Color.FromArgb((int)(color.A * 255), (int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));

        public void Dispose() { }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(RenderTarget renderTarget, RawColor4 color)
        {
            DrawingColor = ToDrawingColor(color);
        }
    }

    public abstract class Geometry : IDisposable
    {
        internal readonly GraphicsPath Path = new GraphicsPath();

        public void Dispose() => Path.Dispose();
    }

    public class PathGeometry : Geometry
    {
        public PathGeometry(Factory factory) { }

        public GeometrySink Open() => new GeometrySink(Path);
    }

    public class GeometrySink : IDisposable
    {
        private readonly GraphicsPath path;
        private PointF last;

        internal GeometrySink(GraphicsPath path)
        {
            this.path = path;
        }

        public void BeginFigure(RawVector2 startPoint, FigureBegin figureBegin)
        {
            path.StartFigure();
            last = new PointF(startPoint.X, startPoint.Y);
        }

        public void AddLine(RawVector2 point)
        {
            var next = new PointF(point.X, point.Y);
            path.AddLine(last, next);
            last = next;
        }

        public void EndFigure(FigureEnd figureEnd)
        {
            if (figureEnd == FigureEnd.Closed)
                path.CloseFigure();
        }

        public void Close() { }

        public void Dispose() { }
    }

    public class RenderTarget : IDisposable
    {
        private readonly Graphics graphics;

        // Direct2D takes any transform, and under one that isn't finite or invertible nothing
        // shows; GDI+ refuses such a transform, so drawing is left out instead.
        private bool visible = true;

        /// <summary>
        /// The properties are ignored, and drawing is in bitmap pixels with no DPI scaling.
        /// Direct2D scales drawing units by the DpiX and DpiY given here.
        /// </summary>
        public RenderTarget(Factory factory, DXGI.Surface surface, RenderTargetProperties properties)
        {
            Factory = factory;
            graphics = Graphics.FromImage(surface.Bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public Factory Factory { get; }

        public RawMatrix3x2 Transform
        {
            set
            {
                var determinant = (value.M11 * value.M22) - (value.M12 * value.M21);
                visible = determinant != 0 && !float.IsNaN(determinant) && !float.IsInfinity(determinant)
                    && !float.IsNaN(value.M31 + value.M32) && !float.IsInfinity(value.M31 + value.M32);
                if (visible)
                    graphics.Transform = new System.Drawing.Drawing2D.Matrix(value.M11, value.M12, value.M21, value.M22, value.M31, value.M32);
            }
        }

        public void BeginDraw() { }

        public void EndDraw() => graphics.Flush();

        public void Clear(RawColor4? clearColor)
        {
            graphics.Clear(Brush.ToDrawingColor(clearColor ?? new RawColor4(0, 0, 0, 0)));
        }

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth)
        {
            if (!visible) return;
            using (var pen = new Pen(brush.DrawingColor, strokeWidth))
                graphics.DrawPath(pen, geometry.Path);
        }

        public void DrawEllipse(Ellipse ellipse, Brush brush, float strokeWidth)
        {
            if (!visible) return;
            using (var pen = new Pen(brush.DrawingColor, strokeWidth))
                graphics.DrawEllipse(pen, Bounds(ellipse));
        }

        public void FillEllipse(Ellipse ellipse, Brush brush)
        {
            if (!visible) return;
            using (var fill = new System.Drawing.SolidBrush(brush.DrawingColor))
                graphics.FillEllipse(fill, Bounds(ellipse));
        }

        private static System.Drawing.RectangleF Bounds(Ellipse ellipse) =>
            new System.Drawing.RectangleF(ellipse.Point.X - ellipse.RadiusX, ellipse.Point.Y - ellipse.RadiusY, ellipse.RadiusX * 2, ellipse.RadiusY * 2);

        public void Dispose() => graphics.Dispose();
    }
}
