/*
 * Renders onto a WinForms control through Direct2D, with panning by left-button drag, zooming by
 * mouse wheel around the cursor, and rotation about the control's center. Every view change is
 * folded into one cumulative TransformMatrix by right-multiplication and then calls Draw, which
 * also runs on Paint and Resize. Draw builds a fresh Direct3D device, swap chain and Direct2D
 * render target on each call, applies the matrix, hands the target to DrawMethod, presents and
 * releases everything. Dispose detaches the five event handlers the constructor attaches.
 */
using System;
using System.Windows.Forms;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace BoardViewer
{
    public class Drawer2D
    {
        /// <summary>
        /// The callback gets a render target that already carries TransformMatrix, so shapes drawn
        /// in board coordinates appear panned, zoomed and rotated.
        /// </summary>
        public delegate void DrawFunction(RenderTarget renderTarget);

        public Control Canvas;

        /// <summary>
        /// ShiftX, ShiftY, Scale and Angle only record running totals; the drawing itself uses
        /// TransformMatrix alone.
        /// </summary>
        public float ShiftX;
        public float ShiftY;
        public float Scale = 1;
        public float Angle;

        public bool MouseShiftEnabled = true;
        public bool MouseScaleEnabled = true;

        public DrawFunction DrawMethod;

        public Matrix3x2 TransformMatrix = Matrix3x2.Identity;

        /// <summary>
        /// Last mouse position during a left drag, refreshed on every move so each step shifts only
        /// by the delta since the previous event.
        /// </summary>
        private int mouseLeftButtonDownX;
        private int mouseLeftButtonDownY;

        public Vector2 ZoomCenterVector;

        public Drawer2D(Control control)
        {
            this.Canvas = control;

            this.Canvas.MouseWheel += MouseWheel;
            this.Canvas.MouseMove += MouseMove;
            this.Canvas.MouseDown += MouseDown;
            this.Canvas.Resize += Resize;
            this.Canvas.Paint += Paint;
        }

        private void MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.mouseLeftButtonDownX = e.X;
                this.mouseLeftButtonDownY = e.Y;
            }
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            this.Canvas.Focus(); // Чтобы перехватывать события колеса мыши
            if (this.MouseShiftEnabled)
            {
                // WinForms captures the mouse while a button is held after pressing it on the
                // control, so panning happens only during a drag that began on the canvas.
                if (this.Canvas.Capture && e.Button == MouseButtons.Left)
                {
                    this.ShiftCanvas(e.X - this.mouseLeftButtonDownX, e.Y - this.mouseLeftButtonDownY);
                    this.mouseLeftButtonDownX = e.X;
                    this.mouseLeftButtonDownY = e.Y;
                }
            }
        }

        private void MouseWheel(object sender, MouseEventArgs e)
        {
            float zoomStep = 1.4f;

            if (this.MouseScaleEnabled)
            {
                // Центруем по курсору.
                System.Drawing.Point p = this.Canvas.PointToClient(Cursor.Position);
                this.ZoomCenterVector = new Vector2(p.X, p.Y);

                // Each wheel event zooms in by 1.4 or out by 1/1.4, about 0.714, whatever the size
                // of Delta; one step in and one out return Scale to its prior value apart from
                // float rounding.
                this.ZoomCanvas(e.Delta > 0 ? zoomStep : 1 / zoomStep);
            }
        }

        private void Paint(object sender, PaintEventArgs e)
        {
            this.Draw();
        }

        private void Resize(object sender, EventArgs e)
        {
            this.Draw();
        }

        public void ShiftCanvas(float dX, float dY)
        {
            this.ShiftX += dX;
            this.ShiftY += dY;

            Matrix3x2 shiftMatrix = Matrix3x2.Translation(dX, dY);

            // Right-multiplying applies the shift after all earlier transforms, so it moves the
            // view in screen pixels whatever the current zoom or rotation.
            this.TransformMatrix *= shiftMatrix;

            this.Draw();
        }

        public void RotateCanvas(float angle)
        {
            // The argument is an absolute angle and only the difference is rotated: from Angle 30,
            // a call with 90 rotates by 60 degrees. A call with 400 from 0 rotates by 400 and
            // stores 40, which is the same orientation.
            float da = angle - this.Angle;
            this.Angle = angle % 360;

            float rad = MathUtil.Pi / 180 * da;

            // The center uses integer division, so a width of 801 gives 400.
            Matrix3x2 rotationMatrix = Matrix3x2.Rotation(rad, new Vector2(this.Canvas.Size.Width / 2, this.Canvas.Size.Height / 2));

            this.TransformMatrix *= rotationMatrix;

            this.Draw();
        }

        public void ZoomCanvas(float scale)
        {
            this.Scale *= scale;

            // Scaling about ZoomCenterVector keeps that screen point fixed, so it must be set
            // before calling, as MouseWheel does.
            Matrix3x2 scaleCenter = Matrix3x2.Scaling(scale, scale, this.ZoomCenterVector);

            this.TransformMatrix *= scaleCenter;

            this.Draw();
        }

        public void Draw()
        {
            // Zero width and height in the mode description make the swap chain take the window's
            // client size, so a resize is picked up on the next Draw.
            SwapChainDescription desc = new SwapChainDescription()
            {
                BufferCount = 1,
                Usage = SharpDX.DXGI.Usage.RenderTargetOutput,
                OutputHandle = this.Canvas.Handle,
                IsWindowed = true,
                ModeDescription = new ModeDescription(
                    0, 0,
                    new Rational(0, 1),
                    SharpDX.DXGI.Format.R8G8B8A8_UNorm
                ),
                SampleDescription = new SampleDescription(1, 0),
                Flags = SwapChainFlags.AllowModeSwitch,
                SwapEffect = SwapEffect.Discard
            };

            SharpDX.Direct3D11.Device device;
            SwapChain swapChain;

            SharpDX.Direct3D11.Device.CreateWithSwapChain(
                SharpDX.Direct3D.DriverType.Hardware,
                DeviceCreationFlags.BgraSupport,
                desc,
                out device,
                out swapChain
            );

            Surface backBuffer = Surface.FromSwapChain(swapChain, 0);

            SharpDX.Direct2D1.Factory factory = new SharpDX.Direct2D1.Factory();

            Size2F dpi = factory.DesktopDpi;

            RenderTarget renderTarget = new RenderTarget(
                factory,
                backBuffer,
                new RenderTargetProperties()
                {
                    DpiX = dpi.Width,
                    DpiY = dpi.Height,
                    MinLevel = SharpDX.Direct2D1.FeatureLevel.Level_DEFAULT,
                    PixelFormat = new PixelFormat(SharpDX.DXGI.Format.Unknown, SharpDX.Direct2D1.AlphaMode.Ignore),
                    Type = RenderTargetType.Default,
                    Usage = RenderTargetUsage.None
                }
            );

            renderTarget.Transform = this.TransformMatrix;

            if (this.DrawMethod != null)
            {
                this.DrawMethod(renderTarget);
            }

            swapChain.Present(0, PresentFlags.None);

            // Everything created above is released at the end of each call, so DrawMethod must not
            // keep the render target or resources made from it.
            factory.Dispose();
            renderTarget.Dispose();
            backBuffer.Dispose();
            swapChain.Dispose();
            device.Dispose();
        }

        public void Dispose()
        {
            // Call this before dropping the drawer so the control stops invoking Draw on this
            // instance.
            this.Canvas.MouseWheel -= MouseWheel;
            this.Canvas.MouseMove -= MouseMove;
            this.Canvas.MouseDown -= MouseDown;
            this.Canvas.Paint -= Paint;
            this.Canvas.Resize -= Resize;
            GC.SuppressFinalize(this);
        }
    }
}
