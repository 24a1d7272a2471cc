/*
 * Renders a 64 x 64 dome with GLForm and checks the GL view from screen captures. Shot repaints
 * the view and copies it off the screen, and Lit counts pixels whose green exceeds 100. With the
 * render box checked, the test expects a fully lit 20 x 20 centre and a dark top-left corner; once
 * the box is cleared, it expects only part of that centre lit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace SurfaceScanner.Tests
{
    public class GLFormTests
    {
        /// <summary>
        /// DoEvents first lets the pending show and load messages run so the view has its context
        /// and size. CopyFromScreen reads the screen itself, so the form must be visible and
        /// uncovered when this runs.
        /// </summary>
        static Bitmap Shot(Control control)
        {
            Application.DoEvents();
            control.Refresh();
            Application.DoEvents();
            Rectangle rect = control.RectangleToScreen(control.ClientRectangle);
            Bitmap shot = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(shot))
                g.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
            return shot;
        }

        static int Lit(Bitmap shot, Rectangle part)
        {
            int lit = 0;
            for (int y = part.Top; y < part.Bottom; y++)
                for (int x = part.Left; x < part.Right; x++)
                    if (shot.GetPixel(x, y).G > 100)
                        lit++;
            return lit;
        }

        [Fact]
        public void GLForm_DrawsSurface_AndSwitchesToLines()
        {
            // A dome of 64 x 64 cells, 20 pixels high at its centre.
            float[] matrix = new float[64 * 64];
            // Each value is 1 at (32, 32) and falls by the squared distance over 900, reaching 0
            // at radius 30. For example, (42, 32) gives 1 - 100/900 ≈ 0.89.
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                    matrix[y * 64 + x] = (float)Math.Max(0, 1 - ((x - 32) * (x - 32) + (y - 32) * (y - 32)) / 900.0);

            using (GLForm form = new GLForm(matrix, 64, 64, 20))
            {
                form.Show();
                Control view = form.Controls["gl_view"];
                Bitmap quads = Shot(view);
                Rectangle centre = new Rectangle(view.Width / 2 - 10, view.Height / 2 - 10, 20, 20);
                Assert.Equal(400, Lit(quads, centre));
                Assert.Equal(0, Lit(quads, new Rectangle(0, 0, 20, 20)));

                ((CheckBox)form.Controls["check_box_render"]).Checked = false;
                Bitmap lines = Shot(view);
                Assert.InRange(Lit(lines, centre), 1, 399);
            }
        }
    }
}
