/*
 * Builds a fixed-size window in code, and on Start copies the folder, size and caption settings
 * into locals and hands them to a background thread. That thread keeps the source folder's picture
 * files, makes and saves each thumbnail under the same file name in the target folder, and posts
 * every change to the controls back through Invoke. The Start button is disabled once the file
 * list is built and re-enabled by the final status message, which is sent even after an error.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ThumbnailImages
{
    /// <summary>
    /// Main window: takes the folders, size and caption, then makes the thumbnails on a worker
    /// thread that reports back through the delegates in ImageHelper.cs.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Extensions are compared after lower-casing, so "photo.JPG" matches ".jpg"; every other
        /// file in the source folder is skipped.
        /// </summary>
        private static readonly string[] Extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        private TextBox txtSource, txtTarget, txtAuthor;
        private Button btnSource, btnTarget, btnStart;
        private NumericUpDown numWidth, numHeight;
        private CheckBox chkWatermark;
        private ComboBox cboPosition;
        private ProgressBar progressBar;
        private Label lblStatus;

        public frmMain()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Text = "Thumbnail Images";
            ClientSize = new Size(420, 190);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            Add(new Label { Text = "Source:" }, "lblSource", 12, 15, 70);
            txtSource = Add(new TextBox(), "txtSource", 90, 12, 280);
            btnSource = Add(new Button { Text = "..." }, "btnSource", 376, 11, 32);
            Add(new Label { Text = "Target:" }, "lblTarget", 12, 44, 70);
            txtTarget = Add(new TextBox(), "txtTarget", 90, 41, 280);
            btnTarget = Add(new Button { Text = "..." }, "btnTarget", 376, 40, 32);
            Add(new Label { Text = "Width:" }, "lblWidth", 12, 73, 70);
            numWidth = Add(new NumericUpDown { Minimum = 1, Maximum = 10000, Value = 160 }, "numWidth", 90, 70, 80);
            Add(new Label { Text = "Height:" }, "lblHeight", 200, 73, 60);
            numHeight = Add(new NumericUpDown { Minimum = 1, Maximum = 10000, Value = 120 }, "numHeight", 260, 70, 80);
            chkWatermark = Add(new CheckBox { Text = "Caption" }, "chkWatermark", 12, 99, 75);
            txtAuthor = Add(new TextBox(), "txtAuthor", 90, 99, 150);
            cboPosition = Add(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "cboPosition", 250, 99, 158);
            cboPosition.Items.AddRange(Enum.GetNames(typeof(ImageHelper.WatermarkPosition)));
            cboPosition.SelectedIndex = (int)ImageHelper.WatermarkPosition.BOTTOM_LEFT;
            progressBar = Add(new ProgressBar(), "progressBar", 12, 128, 396);
            lblStatus = Add(new Label(), "lblStatus", 12, 159, 300);
            btnStart = Add(new Button { Text = "Start" }, "btnStart", 318, 155, 90);

            btnSource.Click += delegate { BrowseFolder(txtSource); };
            btnTarget.Click += delegate { BrowseFolder(txtTarget); };
            btnStart.Click += btnStart_Click;
        }

        /// <summary>
        /// Names the control so Controls.Find can locate it, places it with a fixed height of 23
        /// pixels, and returns it typed so a field can be assigned in the same line.
        /// </summary>
        private T Add<T>(T control, string name, int x, int y, int width) where T : Control
        {
            control.Name = name;
            control.SetBounds(x, y, width, 23);
            Controls.Add(control);
            return control;
        }

        private static void BrowseFolder(TextBox textBox)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = textBox.Text })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    textBox.Text = dialog.SelectedPath;
                }
            }
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Every control value is read here on the UI thread and passed to the worker by value,
            // because the worker thread must not read the controls itself.
            string source = txtSource.Text;
            string target = txtTarget.Text;
            int width = (int)numWidth.Value;
            int height = (int)numHeight.Value;
            // The combo index is cast straight back to the enum, which matches only while the
            // enum's values run 0, 1, 2 in the order Enum.GetNames lists them.
            ImageHelper.Watermark wm = new ImageHelper.Watermark
            {
                isWatermark = chkWatermark.Checked,
                wm_author = txtAuthor.Text,
                wm_Position = (ImageHelper.WatermarkPosition)cboPosition.SelectedIndex
            };
            // IsBackground lets the process exit while a run is still going.
            new Thread(() => MakeThumbnails(source, target, width, height, wm)) { IsBackground = true }.Start();
        }

        private void MakeThumbnails(string source, string target, int width, int height, ImageHelper.Watermark wm)
        {
            int saved = 0;
            try
            {
                // Only the top level of the source folder is listed; a missing or unreadable
                // folder throws here and goes straight to the catch.
                string[] files = Array.FindAll(Directory.GetFiles(source),
                    file => Array.IndexOf(Extensions, Path.GetExtension(file).ToLowerInvariant()) >= 0);
                Invoke(new DelegateStart(() =>
                {
                    progressBar.Value = 0;
                    progressBar.Maximum = files.Length;
                    btnStart.Enabled = false;
                }));

                for (int i = 0; i < files.Length; i++)
                {
                    string filename = Path.GetFileName(files[i]);
                    using (Image image = Image.FromFile(files[i]))
                    using (Image thumbnail = ImageHelper.GetThumbnailImage(image, width, height, wm))
                    {
                        // The thumbnail keeps the source file name and the codec of the source's
                        // raw format, so a PNG is saved as PNG and a JPEG as JPEG.
                        ImageHelper.SaveImage(thumbnail, Path.Combine(target, filename), ImageHelper.GetImageCodecInfo(image.RawFormat));
                    }
                    saved++;
                    // i is zero-based and ProgressBarPerformStep adds one, so the bar reaches
                    // Maximum on the last file.
                    Invoke(new DelegateProgressBarPerformStep(ProgressBarPerformStep), i, filename);
                }
            }
            catch (Exception ex)
            {
                // An error stops the loop; files already written stay on disk and are counted in
                // saved.
                Invoke(new DelegateDoException(DoException), ex);
            }
            Invoke(new DelegateThreadFinished(ThreadFinished), saved + " thumbnail(s) saved.");
        }

        private void ProgressBarPerformStep(int fileIndex, string filename)
        {
            progressBar.Value = fileIndex + 1;
            lblStatus.Text = filename;
        }

        private void DoException(Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void ThreadFinished(string message)
        {
            lblStatus.Text = message;
            btnStart.Enabled = true;
        }
    }
}
