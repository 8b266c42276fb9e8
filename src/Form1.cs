/*
 * A Windows Forms dialog that collects a source folder, a base PDF and an output folder, then
 * builds one packaged PDF from them. Clicking "Agrupar" checks the three read-only path boxes and
 * shows a progress dialog on its own thread. It then copies the base PDF through a PdfStamper
 * while a StructureSecurity instance walks the source folder, and that instance's infoXM becomes
 * the stamper's MoreInfo. The SHA-256 of that intermediate PDF is printed in hex beneath every
 * page, and the result is saved as the folder name plus "_join.pdf" unless that file already
 * exists. Cancel, the side button and a finished run hide this form and show the PanelP stored by
 * setPanelreg.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GestClient
{
    /// <summary>
    ///     Empaquetado seguro de documentos.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Path.GetTempPath ends with a directory separator, so setPanelreg can append a file name
        /// directly.
        /// </summary>
        public string ruta = Path.GetTempPath();

        /// <summary>
        /// Created anew by each StartProgress call, shown on a separate thread, and set back to
        /// null by CloseProgress.
        /// </summary>
        private Wesperar Wesperar1;

        public Form1()
        {
            InitializeComponent();
            // With these boxes read-only, the three paths can only come from the browse dialogs.
            textBox1.ReadOnly = true;
            textBox4.ReadOnly = true;
            textBox2.ReadOnly = true;
        }

        /// <summary>
        /// Reset to 0 at the start of each run; set to 1 when the output file already exists, which
        /// keeps this form visible.
        /// </summary>
        private int falterror; //variable para saber si hubo algun error

        private void button2_Click(object sender, EventArgs e)
        {
        }

        private void button3_Click(object sender, EventArgs e)
        {
            try
            {
                textBox2.ReadOnly = true;
                // A cancelled dialog keeps the previous path, and any exception from the dialog is
                // swallowed.
                if (folderBrowserDialog2.ShowDialog() == DialogResult.OK)
                    textBox2.Text = folderBrowserDialog2.SelectedPath;
            }
            catch (Exception)
            {
            }
        }

        private void label3_Click(object sender, EventArgs e)
        {
        }

        private void button4_Click(object sender, EventArgs e)
        {
            textBox4.ReadOnly = true;
            try
            {
                openFileDialog1.Filter = "PDF files|*.pdf";
                // Clearing FileName stops the dialog from prefilling the designer value
                // "openFileDialog1".
                openFileDialog1.FileName = "";
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                    textBox4.Text = openFileDialog1.FileName;
            }
            catch (Exception)
            {
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // panelP2 must already have been set through setPanelreg, or this line throws.
            Visible = false;
            panelP2.Visible = true;
        }

        /// <summary>
        /// Returns the 32-byte digest, and the hasher is disposed after each call.
        /// </summary>
        public byte[] ComputeSha256Hash(byte[] rawData)
        {
            using (var sha256Hash = SHA256.Create())
            {
                return sha256Hash.ComputeHash(rawData);
            }
        }

        public string Base64EncodeB(byte[] plainText)
        {
            return Convert.ToBase64String(plainText);
        }

        /// <summary>
        /// Checks the source folder, base PDF and output folder in that order and stops at the
        /// first empty one. TopMost is dropped first so the message box can appear above this form.
        /// </summary>
        public bool validation()
        {
            if (textBox1.Text.CompareTo("") == 0)
            {
                TopMost = false;
                MessageBox.Show("Se debe definir la ruta de los archivos a adjuntar", "Proceso de empaquetado de archivos");
                return false;
            }

            if (textBox4.Text.CompareTo("") == 0)
            {
                TopMost = false;
                MessageBox.Show("Debe seleccionar el documento base Adobe Acrobat PDF", "Proceso de empaquetado de archivos");
                return false;
            }

            if (textBox2.Text.CompareTo("") == 0)
            {
                TopMost = false;
                MessageBox.Show("Debe seleccionar una ruta de salida válida", "Proceso de empaquetado de archivos");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Encodes the text as UTF-8 bytes, then as Base64; for example, "Hola" gives "SG9sYQ==".
        /// </summary>
        public string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        public byte[] Base64Decode(string base64EncodedData)
        {
            return Convert.FromBase64String(base64EncodedData);
        }

        /// <summary>
        /// Returns the UTF-8 text of every decoded byte after the first, which is skipped. An empty
        /// input throws, because the count becomes -1.
        /// </summary>
        public string Base64DecodeS(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes, 1, base64EncodedBytes.Length - 1);
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF", and a SHA-256
        /// digest gives 64 characters.
        /// </summary>
        public string ToHexString(byte[] bytes)
        {
            var sb = new StringBuilder();
            foreach (var b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            Console.WriteLine(e.CloseReason);
            // User, shutdown and Task Manager closes end the whole application. An Application.Exit
            // close is already ending it: calling Application.Exit again would recurse under Mono.
            // An owner closing does nothing.
            if (e.CloseReason == CloseReason.UserClosing)
                Application.Exit();

            if (e.CloseReason == CloseReason.WindowsShutDown)
                Application.Exit();

            if (e.CloseReason == CloseReason.TaskManagerClosing)
                Application.Exit();

            if (e.CloseReason == CloseReason.FormOwnerClosing)
            {
            }
        }

        private void StartProgress(string strStatusText)
        {
            Wesperar1 = new Wesperar();
            ShowProgress();
        }

        private void CloseProgress()
        {
            // Invoke needs the dialog's handle, which exists only after ShowDialog has run on the
            // progress thread: wait until it does. A dialog already closed is left as it is.
            if (Wesperar1 == null)
                return;
            while (!Wesperar1.IsHandleCreated)
                Thread.Sleep(50);
            Wesperar1.Invoke(new Action(Wesperar1.Close));
            Wesperar1 = null;
        }

        /// <summary>
        /// Runs twice. On the UI thread, InvokeRequired is false, so it starts a thread that
        /// re-enters this method. On that thread, InvokeRequired is true because this form's handle
        /// belongs to the UI thread, so ShowDialog runs a modal loop there until CloseProgress
        /// closes it. As a foreground thread, it keeps the process alive while the dialog is open.
        /// </summary>
        private void ShowProgress()
        {
            try
            {
                if (InvokeRequired)
                    try
                    {
                        Wesperar1.ShowDialog();
                    }
                    catch (Exception)
                    {
                    }
                else
                    new Thread(ShowProgress) {IsBackground = false}.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void button6_Click(object sender, EventArgs e)
        {
            falterror = 0;
            if (validation())
            {
                // Progress is shown before any PDF work, and both the success and failure paths
                // below call CloseProgress.
                StartProgress("");

                var fontArial = FontFactory.GetFont("Arial", 7);

                var estruct = new StructureSecurity();
                try
                {
                    //abrir documento base
                    var pdfReader = new PdfReader(textBox4.Text);
                    // ms3 is read only after the stamper's using block ends, because the copied
                    // PDF, including MoreInfo, is written out when the stamper closes.
                    using (var ms3 = new MemoryStream())
                    {
                        using (var stamper = new PdfStamper(pdfReader, ms3))
                        {
                            PdfFileSpecification fp = null;

                            //inicia el proceso de agregar el xml en la metados
                            var docinfo = pdfReader.Info;

                            var path = textBox1.Text;
                            var dirInfo = new DirectoryInfo(path);

                            estruct.setfp(fp); //set variable fp
                            estruct.setstamper(stamper); //set variable stamper
                            estruct.setreaderXMP(docinfo); // set variable ReaderXPM
                            estruct.WalkDirectoryTreePath(dirInfo); //Recopilando y organizando la informacion de las rutas de documentos Anexos, etc
                            stamper.MoreInfo = estruct.infoXM; //agregado de xmp
                        }
                        pdfReader.Close();
                        // The hash covers these intermediate bytes, so it includes the added
                        // metadata but not the hash text stamped next, and the final file's own
                        // digest differs.
                        File.WriteAllBytes(Path.GetTempPath() + "tmp.2", ms3.ToArray()); //Guardar en temporal el documento con la informacion agregada
                        var rawData = File.ReadAllBytes(Path.GetTempPath() + "tmp.2");
                        var hash = ComputeSha256Hash(rawData);
                        var pdfReadertemp = new PdfReader(Path.GetTempPath() + "tmp.2");
                        using (var mstmp = new MemoryStream())
                        {
                            using (var stamper = new PdfStamper(pdfReadertemp, mstmp))
                            {
                                var n2 = pdfReadertemp.NumberOfPages;
                                // iTextSharp numbers pages from 1. GetUnderContent draws beneath
                                // each page's existing content, centred at x=150, y=15 points from
                                // the bottom-left, with no rotation.
                                for (var j = 1; j <= n2; j++)
                                    ColumnText.ShowTextAligned(stamper.GetUnderContent(j),
                                        Element.ALIGN_CENTER,
                                        new Phrase("CSV: " + ToHexString(hash), fontArial),
                                        150, 15, 0);
                            }
                            pdfReadertemp.Close();
                            // The output name is the last segment of the source folder, so
                            // C:\docs\Lote7 gives Lote7_join.pdf. A drive root such as C:\ gives
                            // an empty segment and so "_join.pdf".
                            var nom = Path.GetFileName(textBox1.Text);

                            // The progress dialog is closed before the result message boxes
                            // appear, so it does not stay over them.
                            CloseProgress();

                            // An existing file is never overwritten. falterror becomes 1, and this
                            // form stays open so another output folder can be chosen.
                            if (File.Exists(textBox2.Text + "\\" + nom + "_join.pdf"))
                            {
                                TopMost = false;
                                MessageBox.Show("Fichero ya existe. Seleccione otra ruta de salida.",
                                    "Estatus de agrupamiento de documento.");
                                falterror = 1;
                            }
                            else
                            {
                                File.WriteAllBytes(
                                    textBox2.Text + "\\" + nom + "_join.pdf", mstmp.ToArray());
                                TopMost = false;
                                MessageBox.Show(
                                    "El documento agrupado esta en la siguiente ruta: " + textBox2.Text + "\\" + nom +
                                    "_join.pdf", "Proceso de agrupación de documentos");
                            }
                            if (falterror == 0)
                            {
                                Visible = false;
                                panelP2.Visible = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the steps above closes the progress dialog, shows the full
                    // exception text and returns to the panel.
                    CloseProgress();
                    MessageBox.Show("Error al procesar el documento: " + ex, "Proceso de agrupación de documentos");
                    Visible = false;
                    panelP2.Visible = true;
                }
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                    textBox1.Text = folderBrowserDialog1.SelectedPath;
            }
            catch (Exception)
            {
            }
        }

        private PanelP panelP2;

        /// <summary>
        /// Stores the panel to return to, then writes its fondo bytes to a JPEG in the temp folder
        /// and loads that file as this form's background.
        /// </summary>
        internal void setPanelreg(PanelP panelP)
        {
            panelP2 = panelP;
            var sname = "";
            try
            {
                var time = DateTime.Now;
                int msec = time.Millisecond;
                Thread.Sleep(746);
                // Both reads come from the same captured time, so the name is the millisecond
                // value squared; for example, 123 gives 15129.jpeg.
                int msec2 = time.Millisecond;
                msec = msec * msec2;
                sname = msec.ToString();
                File.WriteAllBytes(ruta + sname + ".jpeg", panelP.fondo);
                BackgroundImage = new Bitmap(ruta + sname + ".jpeg");
            }
            catch (Exception)
            {
                // Loads whatever file already sits at that path. If this also fails, the exception
                // leaves the method.
                BackgroundImage = new Bitmap(ruta + sname + ".jpeg");
            }
        }

        private void button2_Click_1(object sender, EventArgs e)
        {
            Visible = false;
            panelP2.Visible = true;
        }

        private IContainer components;
        private GroupBox groupBox1;
        private TextBox textBox2;
        private Label label2;
        private Button button3;
        private TextBox textBox1;
        private Label label1;
        private TextBox textBox4;
        private Label label4;
        private Button button4;
        private Button button5;
        private Button button6;
        private Button button1;
        private OpenFileDialog openFileDialog1;
        private FolderBrowserDialog folderBrowserDialog1;
        private FolderBrowserDialog folderBrowserDialog2;
        private FolderBrowserDialog folderBrowserDialog3;
        private PictureBox pictureBox2;
        private PictureBox pictureBox1;
        private Button button2;

        /// <summary>
        /// components is released only on explicit disposal, then the base form disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the controls: button1, button4 and button3 fill textBox1, textBox4 and textBox2;
        /// button6 runs the packaging; button5 and button2 return to the panel.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(Form1));
            groupBox1 = new GroupBox();
            button1 = new Button();
            button6 = new Button();
            button5 = new Button();
            textBox4 = new TextBox();
            label4 = new Label();
            button4 = new Button();
            textBox2 = new TextBox();
            label2 = new Label();
            button3 = new Button();
            textBox1 = new TextBox();
            label1 = new Label();
            openFileDialog1 = new OpenFileDialog();
            folderBrowserDialog1 = new FolderBrowserDialog();
            folderBrowserDialog2 = new FolderBrowserDialog();
            folderBrowserDialog3 = new FolderBrowserDialog();
            pictureBox2 = new PictureBox();
            pictureBox1 = new PictureBox();
            button2 = new Button();
            groupBox1.SuspendLayout();
            ((ISupportInitialize)pictureBox2).BeginInit();
            ((ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.BackColor = Color.Transparent;
            groupBox1.Controls.Add(button1);
            groupBox1.Controls.Add(button6);
            groupBox1.Controls.Add(button5);
            groupBox1.Controls.Add(textBox4);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(button4);
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(button3);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Controls.Add(label1);
            groupBox1.Font = new System.Drawing.Font("Arial", 7.2F, FontStyle.Bold, GraphicsUnit.Point, 0);
            groupBox1.Location = new Point(19, 81);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(498, 270);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Parametros de empaquetado";
            // 
            // button1
            // 
            button1.AutoSize = true;
            button1.BackgroundImage = Properties.Resources.AuditoresRecurso_3;
            button1.BackgroundImageLayout = ImageLayout.Stretch;
            button1.Location = new Point(391, 39);
            button1.Name = "button1";
            button1.Size = new Size(34, 30);
            button1.TabIndex = 17;
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // button6
            // 
            button6.Location = new Point(228, 222);
            button6.Margin = new Padding(4);
            button6.Name = "button6";
            button6.Size = new Size(94, 24);
            button6.TabIndex = 16;
            button6.Text = "Agrupar";
            button6.UseVisualStyleBackColor = true;
            button6.Click += button6_Click;
            // 
            // button5
            // 
            button5.Location = new Point(329, 223);
            button5.Name = "button5";
            button5.Size = new Size(96, 23);
            button5.TabIndex = 15;
            button5.Text = "Cancelar";
            button5.UseVisualStyleBackColor = true;
            button5.Click += button5_Click;
            // 
            // textBox4
            // 
            textBox4.Location = new Point(16, 98);
            textBox4.Margin = new Padding(4);
            textBox4.Name = "textBox4";
            textBox4.Size = new Size(373, 21);
            textBox4.TabIndex = 13;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new System.Drawing.Font("Arial", 7.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label4.ForeColor = Color.Red;
            label4.Location = new Point(13, 79);
            label4.Margin = new Padding(4, 0, 4, 0);
            label4.Name = "label4";
            label4.Size = new Size(211, 15);
            label4.TabIndex = 12;
            label4.Text = "Seleccione la portada del documento";
            // 
            // button4
            // 
            button4.BackgroundImage = Properties.Resources.AuditoresRecurso_31;
            button4.BackgroundImageLayout = ImageLayout.Stretch;
            button4.Location = new Point(391, 98);
            button4.Margin = new Padding(4);
            button4.Name = "button4";
            button4.Size = new Size(34, 30);
            button4.TabIndex = 11;
            button4.UseVisualStyleBackColor = true;
            button4.Click += button4_Click;
            // 
            // textBox2
            // 
            textBox2.Location = new Point(16, 160);
            textBox2.Margin = new Padding(4);
            textBox2.Name = "textBox2";
            textBox2.Size = new Size(373, 21);
            textBox2.TabIndex = 8;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Arial", 7.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label2.ForeColor = Color.Red;
            label2.Location = new Point(17, 141);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new Size(372, 15);
            label2.TabIndex = 7;
            label2.Text = "Seleccione la carpeta donde se guardaran los archivos agrupados";
            // 
            // button3
            // 
            button3.BackgroundImage = Properties.Resources.AuditoresRecurso_32;
            button3.BackgroundImageLayout = ImageLayout.Stretch;
            button3.Location = new Point(391, 160);
            button3.Margin = new Padding(4);
            button3.Name = "button3";
            button3.Size = new Size(34, 30);
            button3.TabIndex = 6;
            button3.UseVisualStyleBackColor = true;
            button3.Click += button3_Click;
            // 
            // textBox1
            // 
            textBox1.Location = new Point(16, 39);
            textBox1.Margin = new Padding(4);
            textBox1.Name = "textBox1";
            textBox1.Size = new Size(373, 21);
            textBox1.TabIndex = 5;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Arial", 7.2F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label1.ForeColor = Color.Red;
            label1.Location = new Point(13, 20);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new Size(393, 15);
            label1.TabIndex = 4;
            label1.Text = "Seleccione la carpeta donde se encuentren los documentos a agrupar";
            // 
            // openFileDialog1
            // 
            openFileDialog1.FileName = "openFileDialog1";
            // 
            // pictureBox2
            // 
            pictureBox2.Location = new Point(284, -1);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(542, 59);
            pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox2.TabIndex = 78;
            pictureBox2.TabStop = false;
            // 
            // pictureBox1
            // 
            pictureBox1.Image = Properties.Resources.logo_1558454070;
            pictureBox1.Location = new Point(-1, -1);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(327, 59);
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox1.TabIndex = 77;
            pictureBox1.TabStop = false;
            // 
            // button2
            // 
            button2.BackColor = Color.Transparent;
            button2.BackgroundImage = Properties.Resources.AuditoresRecurso_2;
            button2.BackgroundImageLayout = ImageLayout.Stretch;
            button2.Location = new Point(536, 81);
            button2.Name = "button2";
            button2.Size = new Size(39, 35);
            button2.TabIndex = 18;
            button2.UseVisualStyleBackColor = false;
            button2.Click += button2_Click_1;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.Diapositiva32;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(587, 366);
            Controls.Add(button2);
            Controls.Add(pictureBox2);
            Controls.Add(pictureBox1);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4);
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Empaquetado seguro de documentos";
            Load += Form1_Load;
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize)pictureBox2).EndInit();
            ((ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
        }
    }
}
