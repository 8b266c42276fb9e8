/*
 * Drives the packaging flow through the real forms. Each test builds a random temporary folder
 * holding two same-named attachments in different subfolders and a two-page cover PDF, then clicks
 * buttons on PanelP and Form1 inside Run. Run hosts the forms on their own STA thread, and its
 * timer stores every message box text in mensajes, so tests assert on messages, window visibility
 * and the PDF written to out. The output is read back with iTextSharp to check metadata, embedded
 * file names and page content.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GestClient.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own random folder and
        /// a fresh constructor run.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly List<string> mensajes = new List<string>();

        public Form1Tests()
        {
            // Both attachments are named a.txt, one of them under sub, so their embedded names
            // collide unless they are relative paths.
            Directory.CreateDirectory(Path.Combine(dir, "Anexos", "sub"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            File.WriteAllText(Path.Combine(dir, "Anexos", "a.txt"), "uno");
            File.WriteAllText(Path.Combine(dir, "Anexos", "sub", "a.txt"), "dos");
            // The cover has a title and two pages, so tests can check that its metadata and each
            // page reach the output.
            using (var portada = File.Create(Path.Combine(dir, "portada.pdf")))
            {
                var doc = new Document();
                PdfWriter.GetInstance(doc, portada);
                doc.AddTitle("Portada");
                doc.Open();
                doc.Add(new Paragraph("uno"));
                doc.NewPage();
                doc.Add(new Paragraph("dos"));
                doc.Close();
            }
        }

        private string Salida => Path.Combine(dir, "out", "Anexos_join.pdf");

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Find with true also searches nested controls, and [0] throws when no control has the
            // name, which fails the test.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Opens the packaging window through the panel's button on one UI thread, fills the fields
        /// that are given and runs the steps. Every message box is read and dismissed.
        /// </summary>
        private void Run(Action<PanelP, Form1> pasos, string carpeta = "", string portada = "",
            string destino = "", byte[] fondo = null)
        {
            // An exception on the UI thread would never reach xUnit, so it is stored and rethrown
            // after Join; ExceptionDispatchInfo keeps its original stack trace.
            Exception error = null;
            var hilo = new Thread(() =>
            {
                try
                {
                    var panel = new PanelP();
                    // A null fondo leaves the resource image in place.
                    panel.fondo = fondo ?? panel.fondo;
                    panel.Show();
                    Control<Button>(panel, "button1").PerformClick();
                    // Single throws unless exactly one Form1 is visible, which makes it pick the
                    // window the click just opened.
                    var form1 = Application.OpenForms.OfType<Form1>().Single(f => f.Visible);
                    Control<TextBox>(form1, "textBox1").Text = carpeta;
                    Control<TextBox>(form1, "textBox4").Text = portada;
                    Control<TextBox>(form1, "textBox2").Text = destino;
                    // Ticks of a WinForms timer arrive through this thread's message loop, which a
                    // modal message box keeps pumping, so each dialog opened during pasos is read
                    // and closed within about 100 ms.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (s, e) =>
                    {
                        foreach (var caja in Application.OpenForms.Cast<Form>()
                                     .Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        {
                            // The text comes from the private field msgbox_text of the dialog form
                            // found by type name; if that field is missing, GetField returns null
                            // and the call throws.
                            mensajes.Add((string)caja.GetType()
                                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(caja));
                            // Setting DialogResult closes the modal dialog, so the pending
                            // MessageBox.Show returns and pasos goes on.
                            caja.DialogResult = DialogResult.OK;
                        }
                    };
                    timer.Start();
                    pasos(panel, form1);
                    timer.Dispose();
                    // Disposing every open form keeps leftover windows out of
                    // Application.OpenForms for later Run calls.
                    foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                        form.Dispose();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // WinForms controls need a single-threaded apartment.
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            hilo.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        [Fact]
        public void PanelButtonOpensWindowWithPanelBackground()
        {
            var jpeg = new MemoryStream();
            // A 3×2 image gives a known size, so the background size checked below traces back to
            // these bytes.
            new Bitmap(3, 2).Save(jpeg, ImageFormat.Jpeg);
            Run((panel, form1) =>
            {
                Assert.False(panel.Visible);
                Assert.Equal("Empaquetado seguro de documentos", form1.Text);
                Assert.Equal(new Size(3, 2), form1.BackgroundImage.Size);
            }, fondo: jpeg.ToArray());
        }

        [Fact]
        public void AgruparEmbedsTreeStampsCodeAndReturnsToPanel()
        {
            Run((panel, form1) =>
            {
                Control<Button>(form1, "button6").PerformClick();
                // Grouping finishes inside PerformClick, so on return the wait window is gone,
                // Form1 is hidden and the panel is shown again.
                Assert.Empty(Application.OpenForms.OfType<Wesperar>());
                Assert.False(form1.Visible);
                Assert.True(panel.Visible);
            }, Path.Combine(dir, "Anexos"), Path.Combine(dir, "portada.pdf"), Path.Combine(dir, "out"));

            // The message builds the path with a literal backslash, so the expected text does the
            // same.
            Assert.Equal(new[] { "El documento agrupado esta en la siguiente ruta: " + Path.Combine(dir, "out") + "\\Anexos_join.pdf" }, mensajes);
            // The code stamped on each page is the uppercase hex SHA-256 of tmp.2 in the temp
            // folder; for example, a hash starting 0x0A 0xFF gives "CSV: 0AFF…".
            var hash = SHA256.Create().ComputeHash(File.ReadAllBytes(Path.GetTempPath() + "tmp.2"));
            var csv = "CSV: " + string.Concat(hash.Select(b => b.ToString("X2")));
            var reader = new PdfReader(Salida);
            Assert.Equal("Portada", reader.Info["Title"]);
            // The Estructura entry lists files and folders by their path relative to the
            // attachment folder.
            Assert.Contains("<archivo>" + Path.Combine("sub", "a.txt") + "</archivo>", reader.Info["Estructura"]);
            Assert.Contains("<carpeta>sub</carpeta>", reader.Info["Estructura"]);
            // Attachments live in the catalog's EmbeddedFiles name tree, whose Names array
            // alternates name strings and file references, so OfType<PdfString> keeps only the
            // names.
            var nombres = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names));
            var adjuntos = (PdfDictionary)PdfReader.GetPdfObject(nombres.Get(PdfName.Embeddedfiles));
            var lista = ((PdfArray)PdfReader.GetPdfObject(adjuntos.Get(PdfName.Names))).ArrayList;
            // Sorted ordinally, "a.txt" comes before "sub\a.txt".
            Assert.Equal(new[] { "a.txt", Path.Combine("sub", "a.txt") },
                lista.OfType<PdfString>().Select(n => n.ToUnicodeString()).OrderBy(n => n));
            // The output keeps exactly the cover's two pages.
            Assert.Equal(2, reader.NumberOfPages);
            for (var j = 1; j <= reader.NumberOfPages; j++)
                Assert.Contains(csv, Encoding.ASCII.GetString(reader.GetPageContent(j)));
        }

        [Fact]
        public void AgruparReportsFirstEmptyFieldAndStays()
        {
            var carpeta = Path.Combine(dir, "Anexos");
            var portada = Path.Combine(dir, "portada.pdf");
            // One set of steps serves three runs that each leave a different field empty; the
            // expected messages show the checks go folder, then cover, then output, and that each
            // run stops at the first empty field.
            var pasos = new Action<PanelP, Form1>((panel, form1) =>
            {
                Control<Button>(form1, "button6").PerformClick();
                Assert.True(form1.Visible);
            });
            Run(pasos, "", portada, Path.Combine(dir, "out"));
            Run(pasos, carpeta, "", Path.Combine(dir, "out"));
            Run(pasos, carpeta, portada);

            Assert.Equal(new[]
            {
                "Se debe definir la ruta de los archivos a adjuntar",
                "Debe seleccionar el documento base Adobe Acrobat PDF",
                "Debe seleccionar una ruta de salida válida"
            }, mensajes);
            // A run that fails validation writes nothing.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "out")));
        }

        [Fact]
        public void AgruparIntoExistingFileWarnsAndKeepsIt()
        {
            File.WriteAllText(Salida, "previo");
            Run((panel, form1) =>
            {
                Control<Button>(form1, "button6").PerformClick();
                Assert.True(form1.Visible);
            }, Path.Combine(dir, "Anexos"), Path.Combine(dir, "portada.pdf"), Path.Combine(dir, "out"));

            Assert.Equal(new[] { "Fichero ya existe. Seleccione otra ruta de salida." }, mensajes);
            // The earlier content is unchanged, so nothing was overwritten.
            Assert.Equal("previo", File.ReadAllText(Salida));
        }

        [Fact]
        public void AgruparErrorsShowMessageAndReturnToPanel()
        {
            var pasos = new Action<PanelP, Form1>((panel, form1) =>
            {
                Control<Button>(form1, "button6").PerformClick();
                Assert.True(panel.Visible);
            });
            // A text file with a .pdf name makes reading the cover fail, and no output file is
            // left behind.
            File.WriteAllText(Path.Combine(dir, "mala.pdf"), "no es un PDF");
            Run(pasos, Path.Combine(dir, "Anexos"), Path.Combine(dir, "mala.pdf"), Path.Combine(dir, "out"));
            Assert.False(File.Exists(Salida));
            // A folder holding the output name makes the write fail after the wait dialog closed.
            Directory.CreateDirectory(Salida);
            Run(pasos, Path.Combine(dir, "Anexos"), Path.Combine(dir, "portada.pdf"), Path.Combine(dir, "out"));

            // Each failing run reports exactly one error message.
            Assert.Equal(2, mensajes.Count);
            Assert.All(mensajes, m => Assert.StartsWith("Error al procesar el documento: ", m));
        }

        [Fact]
        public void CancelarAndBackReturnToPanel()
        {
            Run((panel, form1) =>
            {
                Control<Button>(form1, "button5").PerformClick();
                Assert.False(form1.Visible);
                Assert.True(panel.Visible);
                Control<Button>(panel, "button1").PerformClick();
                // The first Form1 is hidden by now, so Single with Visible finds only the newly
                // opened one.
                var otro = Application.OpenForms.OfType<Form1>().Single(f => f.Visible);
                Control<Button>(otro, "button2").PerformClick();
                Assert.False(otro.Visible);
                Assert.True(panel.Visible);
            });
        }
    }
}
