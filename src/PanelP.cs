/*
 * Shows the main window, whose one button opens a new Form1 for packaging. The click passes this
 * panel to Form1, then hides the panel. The `fondo` bytes come from the resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GestClient
{
    /// <summary>
    ///     Panel principal del programa.
    /// </summary>
    public class PanelP : Form
    {
        /// <summary>
        /// Imagen JPEG que Form1 muestra como fondo.
        /// </summary>
        public byte[] fondo = Properties.Resources.fondo;

        public PanelP()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            var form1 = new Form1();
            form1.setPanelreg(this);
            // The panel is hidden rather than closed, since closing the form given to
            // Application.Run would end the application.
            Visible = false;
            form1.Show();
        }

        private Button button1;

        private void InitializeComponent()
        {
            button1 = new Button();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new Point(40, 40);
            button1.Name = "button1";
            button1.Size = new Size(300, 40);
            button1.TabIndex = 0;
            button1.Text = "Empaquetado seguro de documentos";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // PanelP
            // 
            ClientSize = new Size(380, 120);
            Controls.Add(button1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "PanelP";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Panel principal";
            ResumeLayout(false);
        }
    }
}
