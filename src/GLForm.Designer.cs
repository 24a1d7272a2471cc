namespace SurfaceScanner 
{
    partial class GLForm
    {
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GLForm));
            this.gl_view = new SurfaceScanner.GLView();
            this.check_box_render = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // gl_view
            // 
            this.gl_view.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gl_view.Location = new System.Drawing.Point(12, 35);
            this.gl_view.Name = "gl_view";
            this.gl_view.Size = new System.Drawing.Size(563, 537);
            this.gl_view.TabIndex = 0;
            // 
            // check_box_render
            // 
            this.check_box_render.AutoSize = true;
            this.check_box_render.Location = new System.Drawing.Point(12, 12);
            this.check_box_render.Name = "check_box_render";
            this.check_box_render.Size = new System.Drawing.Size(61, 17);
            this.check_box_render.TabIndex = 1;
            this.check_box_render.Text = "Render";
            this.check_box_render.UseVisualStyleBackColor = true;
            this.check_box_render.CheckedChanged += new System.EventHandler(this.check_box_render_CheckedChanged);
            // 
            // GLForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(587, 584);
            this.Controls.Add(this.check_box_render);
            this.Controls.Add(this.gl_view);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GLForm";
            this.Text = "GLForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private GLView gl_view;
        private System.Windows.Forms.CheckBox check_box_render;
    }
}
