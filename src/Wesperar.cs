/*
 * Builds a fixed, topmost wait dialog with no control box and one centered bold label. It holds no
 * logic of its own.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GestClient
{
    /// <summary>
    ///     Ventana de espera que se muestra mientras se agrupan los documentos.
    /// </summary>
    public class Wesperar : Form
    {
        public Wesperar()
        {
            InitializeComponent();
        }

        private Label label1;

        private void InitializeComponent()
        {
            label1 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Dock = DockStyle.Fill;
            label1.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Name = "label1";
            label1.TabIndex = 0;
            label1.Text = "Procesando los documentos, espere por favor...";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // Wesperar
            // 
            ClientSize = new Size(320, 80);
            ControlBox = false;
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "Wesperar";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Espere por favor";
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
