// Stands in for Tao.Platform.Windows.SimpleOpenGlControl (Tao Framework). Debian's copy calls
// user32, gdi32 and wgl and throws under Mono, so this class of the same name derives from
// OpenTK.GLControl (OpenTK 1.1), which makes a real GLX context on X11; Tao.OpenGl's Gl calls then
// draw into it.
using System;
using OpenTK;
using OpenTK.Graphics;

namespace Tao.Platform.Windows
{
    public class SimpleOpenGlControl : OpenTK.GLControl
    {
        /// <summary>
        /// OpenTK picks SDL2 when it is installed, but GLControl needs the native X11 back end.
        /// </summary>
        static SimpleOpenGlControl()
        {
            ToolkitOptions options = new ToolkitOptions();
            options.Backend = PlatformBackend.PreferNative;
            Toolkit.Init(options);
        }

        /// <summary>
        /// The context is made when the handle is, which InitializeContexts forces in the caller's
        /// constructor, before the designer sets the bit counts. So the pixel format is chosen
        /// here from the defaults, which are the values FormMain's designer sets.
        /// </summary>
        public SimpleOpenGlControl()
            : base(new GraphicsMode(new ColorFormat(DefaultColorBits), DefaultDepthBits, DefaultStencilBits, 0, new ColorFormat(DefaultAccumBits)))
        {
            accumBits = DefaultAccumBits;
            colorBits = DefaultColorBits;
            depthBits = DefaultDepthBits;
            stencilBits = DefaultStencilBits;
            // GLControl is a UserControl, which would scale itself by its own font; the
            // Windows control keeps the size its container gives it.
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        }

        const byte DefaultAccumBits = 0;
        const byte DefaultColorBits = 32;
        const byte DefaultDepthBits = 16;
        const byte DefaultStencilBits = 0;

        byte accumBits;
        byte colorBits;
        byte depthBits;
        byte stencilBits;

        /// <summary>
        /// Bits of the accumulation buffer. Only the value given before the context exists counts.
        /// </summary>
        public byte AccumBits
        {
            get { return accumBits; }
            set { accumBits = value; }
        }

        public byte ColorBits
        {
            get { return colorBits; }
            set { colorBits = value; }
        }

        public byte DepthBits
        {
            get { return depthBits; }
            set { depthBits = value; }
        }

        public byte StencilBits
        {
            get { return stencilBits; }
            set { stencilBits = value; }
        }

        // The designer's paint flags. MeshView overrides OnPaint and makes the context current
        // and swaps the buffers itself, so nothing here acts on them.
        public bool AutoCheckErrors { get; set; }
        public bool AutoFinish { get; set; }
        public bool AutoMakeCurrent { get; set; }
        public bool AutoSwapBuffers { get; set; }

        /// <summary>
        /// Creates the window handle, and with it the GL context, and makes the context current,
        /// so GL calls may follow straight away.
        /// </summary>
        public void InitializeContexts()
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            MakeCurrent();
        }
    }
}
