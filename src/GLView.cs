/*
 * Draws a height grid as a lit OpenGL surface inside a WinForms control and lets mouse drags move
 * the camera. Init stores the grid, Load sets up the GL context and compiles the grid into one
 * display list, and each paint clears, lights, places the camera and replays that list. Because
 * painting only replays the compiled list, BuildSurface must run again after bRender changes.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenGL;

namespace SurfaceScanner
{
    public partial class GLView : UserControl
    {
        GLHelp glhelp = new GLHelp();
        Point mouse = new Point();

        /// <summary>
        /// Camera state changed by mouse drags: distance sets the eye's X and Z, directH its
        /// height, directA a turn in degrees about Y.
        /// </summary>
        float distance = 0;
        float directA = 0;
        float directH = 500;


        float[] LightAmbient = { 0.5f, 0.5f, 0.5f, 1f };
        float[] LightDiffuse = { 1.0f, 1.0f, 1.0f, 1.0f };
        float[] LightPosition = { 0, -1, 0 };

        uint surface;

        bool IsInit = false;

        float[] matrix;
        int width, height;
        float scale;

        /// <summary>
        /// True compiles filled quads, false line segments; it is read only when BuildSurface runs.
        /// </summary>
        public bool bRender = true;

        public GLView()
        {
            InitializeComponent();

            // Opaque plus the empty OnPaintBackground leaves every pixel to OpenGL, which clears
            // the whole buffer each frame.
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.DoubleBuffer, false);
            SetStyle(ControlStyles.UserPaint, true);
        }

        public void Init(float[] matrix, int width, int height, float scale)
        {
            this.matrix = matrix;
            this.width = width;
            this.height = height;
            this.scale = scale;

            distance = width / 2;

            IsInit = true;
        }
        void Draw()
        {
            WGL.wglMakeCurrent(glhelp.DC, glhelp.RC);
            if (IsInit)
                DrawGLScene();
            WGL.wglSwapBuffers(glhelp.DC);
        }
        public void ReDraw()
        {
            Invalidate();
        }

        void Camera()
        {
            // The eye sits at (distance, directH, distance) looking at the origin with Y up; the
            // grid is then turned by directA degrees around Y.
            GLU.gluLookAt(distance, directH, distance, 0, 0, 0, 0, 1, 0);
            GL.glRotatef(directA, 0, 1, 0);
        }
        void DrawGLScene()
        {
            GL.glClear(GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT);
            GL.glLoadIdentity();

            // Light is set before Camera, while the matrix is still identity, so its position
            // stays fixed relative to the eye, not the grid.
            Light();
            Camera();

            RenderHeightMap();

            GL.glFlush();
        }

        void Light()
        {
            float[] av = { 1, 1, 1 };
            float[] dv = { 1, 1, 1 };
            float[] pos = { 0, 0, 1, 1 };

            GL.glEnable(GL.GL_LIGHT0);

            GL.glLightfv(GL.GL_LIGHT0, GL.GL_AMBIENT, av);
            GL.glLightfv(GL.GL_LIGHT0, GL.GL_DIFFUSE, dv);

            GL.glLightfv(GL.GL_LIGHT0, GL.GL_POSITION, pos);
        }
        
        public void BuildSurface()
        {
            GL.glNewList(surface, GL.GL_COMPILE);

            if (bRender)
                GL.glBegin(GL.GL_QUADS);
            else
                GL.glBegin(GL.GL_LINES);

            // Each cell (i,j) uses its four corner heights, so a width x height grid gives
            // (width-1)(height-1) cells; in line mode the four vertices form two segments, the
            // cell edges at x=i and x=i+1.
            for (int i = 0; i < width - 1; i++)
                for (int j = 0; j < height - 1; j++)
                {
                    float altitude1 = GetHeight(i, j) * scale;
                    float altitude2 = GetHeight(i, j + 1) * scale;
                    float altitude3 = GetHeight(i + 1, j + 1) * scale;
                    float altitude4 = GetHeight(i + 1, j) * scale;

                    float diff1 = altitude4 - altitude1;
                    float diff2 = altitude2 - altitude1;

                    // Normal from the slopes along X and Z, rescaled by GL_NORMALIZE; altitude1 0,
                    // altitude4 3, altitude2 0 gives (-3, 1, 0), leaning away from the rise in X.
                    GL.glNormal3f(-diff1, 1, -diff2);


                    SetVertexColor(i, j);
                    GL.glVertex3f(0 + i, altitude1, 0 + j);
                    SetVertexColor(i, j);
                    GL.glVertex3f(0 + i, altitude2, 1 + j);
                    SetVertexColor(i, j);
                    GL.glVertex3f(1 + i, altitude3, 1 + j);
                    SetVertexColor(i, j);
                    GL.glVertex3f(1 + i, altitude4, 0 + j);
                }
            GL.glEnd();

            GL.glEndList();
        }
        void RenderHeightMap()
        {
            // Centres the grid on the origin the camera looks at; width 100 shifts it by -50.
            GL.glTranslated(-width / 2, 0, -height / 2);
            GL.glCallList(surface);
            GL.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
        }
        void SetVertexColor(int x, int y)
        {
            GL.glColor3f(1, 1, 1);
        }
        float GetHeight(int x, int y)
        {
            // Heights are row-major, so with width 4 the point (1,2) is index 9.
            return matrix[y * width + x];
        }



        protected override void OnPaintBackground(PaintEventArgs e) { }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!glhelp.Available)
                return; // No OpenGL support!
            Draw();
        }

        private void GLView_SizeChanged(object sender, System.EventArgs e)
        {
            glhelp.ResizeGL(ClientSize.Width, ClientSize.Height);
        }
        private void GLView_Load(object sender, System.EventArgs e)
        {
            //Инициалтизация
            glhelp.InitializeGL(this);

            // The list is created and filled here, so Init must already have stored the matrix
            // when the control loads.
            surface = GL.glGenLists(1);

            BuildSurface();

            glhelp.ResizeGL(ClientSize.Width, ClientSize.Height);
            GL.glShadeModel(GL.GL_SMOOTH);
            GL.glClearColor(0.0f, 0.0f, 0.0f, 0.5f);
            GL.glClearDepth(1.0f);
            GL.glEnable(GL.GL_DEPTH_TEST);
            GL.glDepthFunc(GL.GL_LEQUAL);
            GL.glEnable(GL.GL_LIGHTING);
            GL.glLightModelf(GL.GL_LIGHT_MODEL_TWO_SIDE, 1); // Включаем двухсторонний расчет
            GL.glEnable(GL.GL_NORMALIZE);
        }
        private void GLView_KeyDown(object sender, KeyEventArgs e)
        {
        }
        private void GLView_KeyUp(object sender, KeyEventArgs e)
        {
        }
        private void GLView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Change since the previous move event, since mouse is updated on every move whatever
            // the button.
            Point delta = Point.Subtract(e.Location, new Size(mouse));
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Left drag: horizontal motion rotates, vertical motion changes distance; right
                // drag raises or lowers the eye.
                directA += delta.X;
                distance += delta.Y;
            }
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                directH += delta.Y;
            }
            mouse = e.Location;
            ReDraw();
        }
    }
}
