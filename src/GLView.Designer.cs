namespace SurfaceScanner
{
    partial class GLView
    {
        /// <summary> 
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GLView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GLView";
            this.Size = new System.Drawing.Size(353, 341);
            this.Load += new System.EventHandler(this.GLView_Load);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GLView_MouseMove);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.GLView_KeyUp);
            this.SizeChanged += new System.EventHandler(this.GLView_SizeChanged);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GLView_KeyDown);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
