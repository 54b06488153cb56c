/*
 * Exercises the thumbnail code end to end. One test fills the main form through the control names
 * it gives, clicks Start and checks the saved files. The others call the thumbnail maker directly
 * and read the caption back from pixels. FindCaption turns a thumbnail of a white picture into
 * three numbers: the first and last dimmed rows and the right-most light pixel. The caption and
 * position tests compare these numbers with expected values. The folder test works in new random
 * temp folders.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ThumbnailImages.Tests
{
    public class ThumbnailImagesTests
    {
        // A white 800x600 JPEG that carries camera model, date, exposure, f-number, focal length and ISO.
        private static readonly string ExifPicture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exif.jpg");

        [Fact]
        public void StartMakesThumbnailsOfThePicturesInTheSourceFolder()
        {
            string source = NewFolder(), target = NewFolder();
            // The upper-case extension checks that the filter ignores case, and the text file must
            // be skipped, so exactly two thumbnails are expected.
            File.Copy(ExifPicture, Path.Combine(source, "photo.JPG"));
            new Bitmap(40, 30).Save(Path.Combine(source, "drawing.png"), ImageFormat.Png);
            File.WriteAllText(Path.Combine(source, "notes.txt"), "not a picture");

            using (frmMain form = new frmMain())
            {
                form.Show();
                form.Controls.Find("txtSource", true)[0].Text = source;
                form.Controls.Find("txtTarget", true)[0].Text = target;
                ((NumericUpDown)form.Controls.Find("numWidth", true)[0]).Value = 200;
                ((NumericUpDown)form.Controls.Find("numHeight", true)[0]).Value = 150;
                ((Button)form.Controls.Find("btnStart", true)[0]).PerformClick();
                Control status = form.Controls.Find("lblStatus", true)[0];
                // DoEvents pumps the message queue so the worker's Invoke calls can run on this
                // thread; without it the worker blocks and the loop only ends at the 30-second
                // deadline.
                for (DateTime deadline = DateTime.Now.AddSeconds(30); !status.Text.EndsWith("saved.") && DateTime.Now < deadline; Thread.Sleep(10))
                {
                    Application.DoEvents();
                }
                Assert.Equal("2 thumbnail(s) saved.", status.Text);
            }

            string[] names = Array.ConvertAll(Directory.GetFiles(target), Path.GetFileName);
            // An ordinal sort puts "drawing.png" before "photo.JPG" whatever order the file system
            // lists them in.
            Array.Sort(names, StringComparer.Ordinal);
            Assert.Equal(new[] { "drawing.png", "photo.JPG" }, names);
            foreach (string name in names)
            {
                using (Image thumbnail = Image.FromFile(Path.Combine(target, name)))
                {
                    // Each thumbnail must come out at exactly the asked 200x150 and keep the
                    // format of its source file.
                    Assert.Equal(new Size(200, 150), thumbnail.Size);
                    Assert.Equal(name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg, thumbnail.RawFormat);
                }
            }
        }

        [Fact]
        public void CaptionHoldsTheExifCameraDetailsThenTheAuthorOnlyWhenTheWatermarkIsOn()
        {
            using (Image photo = Image.FromFile(ExifPicture))
            using (Graphics graphics = Graphics.FromImage(new Bitmap(1, 1)))
            {
                // The expected caption is the camera model, exposure, f-number, focal length, ISO
                // and date from EXIF, then the author, measured in bold 10-point Arial so its
                // width can be compared with the pixels.
                int textWidth = (int)graphics.MeasureString("Canon EOS 5D 1/125 s f/2.8 50 mm ISO 200 2024:05:01 10:30:00 Jane Doe",
                    new Font("arial", 10, FontStyle.Bold)).Width;
                int[] caption = FindCaption(photo, 700, true, ImageHelper.WatermarkPosition.TOP_LEFT);
                Assert.Equal(0, caption[0]);
                // The right-most light pixel must lie between five pixels short of the measured
                // width and the width itself.
                Assert.InRange(caption[2], textWidth - 5, textWidth);
                // With the watermark off, no row is dimmed, so the first-row slot stays -1.
                Assert.Equal(-1, FindCaption(photo, 700, false, ImageHelper.WatermarkPosition.TOP_LEFT)[0]);
            }
        }

        [Theory]
        [InlineData(ImageHelper.WatermarkPosition.TOP_LEFT, false, false)]
        [InlineData(ImageHelper.WatermarkPosition.TOP_RIGHT, false, true)]
        [InlineData(ImageHelper.WatermarkPosition.BOTTOM_LEFT, true, false)]
        [InlineData(ImageHelper.WatermarkPosition.BOTTOM_RIGHT, true, true)]
        [InlineData(ImageHelper.WatermarkPosition.AUTO, false, false)]
        public void CaptionStripSitsAtTheChosenPosition(ImageHelper.WatermarkPosition position, bool atBottom, bool atRight)
        {
            // A white picture without EXIF gives a short caption: the blank gaps, then the author.
            Bitmap picture = new Bitmap(400, 300);
            // A new Bitmap starts as transparent black, so it is cleared to white to keep ordinary
            // rows apart from the dimmed strip.
            Graphics.FromImage(picture).Clear(Color.White);
            int[] caption = FindCaption(picture, 300, true, position);
            // The thumbnail has 100 rows, so a bottom strip ends at row 99 and a top strip starts
            // at row 0; AUTO is expected to sit at the top left like TOP_LEFT.
            Assert.Equal(atBottom ? 99 : 0, atBottom ? caption[1] : caption[0]);
            // Light text past x = 280 of the 300-pixel width means the caption is right-aligned.
            Assert.Equal(atRight, caption[2] > 280);
        }

        // Makes a 100-pixel-high thumbnail of a white picture and gives the caption strip's first
        // and last rows (dimmed to grey) and the right-most light text pixel in them, or -1.
        private static int[] FindCaption(Image picture, int width, bool isWatermark, ImageHelper.WatermarkPosition position)
        {
            ImageHelper.Watermark wm = new ImageHelper.Watermark { isWatermark = isWatermark, wm_author = "Jane Doe", wm_Position = position };
            int[] caption = { -1, -1, -1 };
            using (Bitmap thumbnail = (Bitmap)ImageHelper.GetThumbnailImage(picture, width, 100, wm))
            {
                for (int y = 0; y < 100; y++)
                {
                    // A row counts as caption when either edge pixel has red below 120, which rows
                    // of the white picture do not.
                    if (thumbnail.GetPixel(0, y).R < 120 || thumbnail.GetPixel(width - 1, y).R < 120)
                    {
                        caption[0] = caption[0] < 0 ? y : caption[0];
                        caption[1] = y;
                        for (int x = 0; x < width; x++)
                        {
                            // Within a dimmed row, red above 140 is taken as caption text.
                            caption[2] = thumbnail.GetPixel(x, y).R > 140 ? Math.Max(caption[2], x) : caption[2];
                        }
                    }
                }
            }
            return caption;
        }

        private static string NewFolder()
        {
            // Each call gives a new, uniquely named folder under the temp path, so runs don't see
            // each other's files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }
    }
}
