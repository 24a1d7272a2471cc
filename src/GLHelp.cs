using System;
using System.Windows.Forms;
using OpenGL;

namespace SurfaceScanner
{
    /// <summary>
    /// Holds the control's device and rendering contexts and the projection that matches its
    /// size.
    /// </summary>
    public class GLHelp
    {
        public IntPtr DC = IntPtr.Zero;
        public IntPtr RC = IntPtr.Zero;

        public bool Available { get { return RC != IntPtr.Zero; } }

        public void InitializeGL(Control control)
        {
            DC = control.Handle;
            RC = WGL.wglCreateContext(DC);
            WGL.wglMakeCurrent(DC, RC);
        }
        public void ResizeGL(int width, int height)
        {
            // SizeChanged fires before Load, when there is no context yet.
            if (!Available)
                return;

            GL.glViewport(0, 0, width, height);
            GL.glMatrixMode(GL.GL_PROJECTION);
            GL.glLoadIdentity();
            // The camera starts hundreds of pixels away and the mouse moves it, so the far plane
            // lies well past it.
            GLU.gluPerspective(45, (double)width / height, 1, 10000);
            GL.glMatrixMode(GL.GL_MODELVIEW);
            GL.glLoadIdentity();
        }
    }
}
