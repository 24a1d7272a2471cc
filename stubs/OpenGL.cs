// Stand-in for the OpenGL binding that GLView and GLHelp use: only the calls and constants they
// name. GL and GLU hand on to Mesa (libGL.so.1, libGLU.so.1); WGL runs on GLX, a control's X11
// window (its Handle under Mono's Windows Forms) standing for the DC.
using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
    public static class GL
    {
        const string Lib = "libGL.so.1";

        public const uint GL_LINES = 0x0001;
        public const uint GL_QUADS = 0x0007;
        public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
        public const uint GL_LEQUAL = 0x0203;
        public const uint GL_LIGHTING = 0x0B50;
        public const uint GL_LIGHT_MODEL_TWO_SIDE = 0x0B52;
        public const uint GL_DEPTH_TEST = 0x0B71;
        public const uint GL_NORMALIZE = 0x0BA1;
        public const uint GL_AMBIENT = 0x1200;
        public const uint GL_DIFFUSE = 0x1201;
        public const uint GL_POSITION = 0x1203;
        public const uint GL_COMPILE = 0x1300;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_PROJECTION = 0x1701;
        public const uint GL_SMOOTH = 0x1D01;
        public const uint GL_COLOR_BUFFER_BIT = 0x4000;
        public const uint GL_LIGHT0 = 0x4000;

        [DllImport(Lib)] public static extern void glBegin(uint mode);
        [DllImport(Lib)] public static extern void glCallList(uint list);
        [DllImport(Lib)] public static extern void glClear(uint mask);
        [DllImport(Lib)] public static extern void glClearColor(float red, float green, float blue, float alpha);
        [DllImport(Lib)] public static extern void glClearDepth(double depth);
        [DllImport(Lib)] public static extern void glColor3f(float red, float green, float blue);
        [DllImport(Lib)] public static extern void glColor4f(float red, float green, float blue, float alpha);
        [DllImport(Lib)] public static extern void glDepthFunc(uint func);
        [DllImport(Lib)] public static extern void glEnable(uint cap);
        [DllImport(Lib)] public static extern void glEnd();
        [DllImport(Lib)] public static extern void glEndList();
        [DllImport(Lib)] public static extern void glFlush();
        [DllImport(Lib)] public static extern uint glGenLists(int range);
        [DllImport(Lib)] public static extern void glLightfv(uint light, uint pname, float[] param);
        [DllImport(Lib)] public static extern void glLightModelf(uint pname, float param);
        [DllImport(Lib)] public static extern void glLoadIdentity();
        [DllImport(Lib)] public static extern void glMatrixMode(uint mode);
        [DllImport(Lib)] public static extern void glNewList(uint list, uint mode);
        [DllImport(Lib)] public static extern void glNormal3f(float x, float y, float z);
        [DllImport(Lib)] public static extern void glRotatef(float angle, float x, float y, float z);
        [DllImport(Lib)] public static extern void glShadeModel(uint mode);
        [DllImport(Lib)] public static extern void glTranslated(double x, double y, double z);
        [DllImport(Lib)] public static extern void glVertex3f(float x, float y, float z);
        [DllImport(Lib)] public static extern void glViewport(int x, int y, int width, int height);
    }

    public static class GLU
    {
        const string Lib = "libGLU.so.1";

        [DllImport(Lib)] public static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);
        [DllImport(Lib)] public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);
    }

    public static class WGL
    {
        const string X11 = "libX11.so.6";
        const string Lib = "libGL.so.1";
        const int VisualIDMask = 0x1;

        [DllImport(X11)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X11)] static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);
        [DllImport(X11)] static extern IntPtr XVisualIDFromVisual(IntPtr visual);
        [DllImport(X11)] static extern IntPtr XGetVisualInfo(IntPtr display, int mask, IntPtr template, out int count);
        [DllImport(Lib)] static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
        [DllImport(Lib)] static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
        [DllImport(Lib)] static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);

        static IntPtr display = IntPtr.Zero;

        /// <summary>
        /// Makes a context for the window's own visual, since a context of another visual cannot
        /// be made current on it.
        /// </summary>
        public static IntPtr wglCreateContext(IntPtr dc)
        {
            // Unlike the Windows call, which takes a device context whose pixel format is already
            // set, this takes the control's X11 window and builds the context from that window's
            // visual. The display is opened on the first call and kept in the static field, and
            // wglMakeCurrent and wglSwapBuffers use it too.
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);

            // XWindowAttributes: six ints, then the Visual pointer.
            IntPtr attributes = Marshal.AllocHGlobal(256);
            XGetWindowAttributes(display, dc, attributes);
            IntPtr visualId = XVisualIDFromVisual(Marshal.ReadIntPtr(attributes, 24));
            Marshal.FreeHGlobal(attributes);

            // XVisualInfo's template: the Visual pointer, then the visual id.
            IntPtr template = Marshal.AllocHGlobal(128);
            Marshal.WriteIntPtr(template, IntPtr.Size, visualId);
            int count;
            IntPtr visualInfo = XGetVisualInfo(display, VisualIDMask, template, out count);
            Marshal.FreeHGlobal(template);

            return glXCreateContext(display, visualInfo, IntPtr.Zero, true);
        }
        public static bool wglMakeCurrent(IntPtr dc, IntPtr rc)
        {
            return glXMakeCurrent(display, dc, rc);
        }
        /// <summary>
        /// Always returns true whatever glXSwapBuffers does, unlike the Windows wglSwapBuffers,
        /// which returns false when the swap fails.
        /// </summary>
        public static bool wglSwapBuffers(IntPtr dc)
        {
            glXSwapBuffers(display, dc);
            return true;
        }
    }
}
