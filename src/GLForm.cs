/*
 * Shows a height matrix in a GLView and lets a checkbox switch it between filled quads and lines.
 */
using System;
using System.Windows.Forms;

namespace SurfaceScanner
{
    public partial class GLForm : Form
    {
        public GLForm(float[] matrix, int width, int height, float scale)
        {
            InitializeComponent();
            gl_view.Init(matrix, width, height, scale);
            check_box_render.Checked = gl_view.bRender;
        }

        private void check_box_render_CheckedChanged(object sender, EventArgs e)
        {
            // Skips the rebuild when the box only matches the current mode, as set in the
            // constructor.
            if (gl_view.bRender != check_box_render.Checked)
            {
                gl_view.bRender = check_box_render.Checked;
                gl_view.ReDraw();
                gl_view.BuildSurface();
            }
        }
    }
}
