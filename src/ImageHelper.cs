/*
 * Builds a resized copy of an image, optionally stamps it with a caption made from the source's
 * EXIF fields and an author name over a translucent black band, and saves images through GDI+
 * encoders. GetThumbnailImage returns a new bitmap, or null for bad input. A codec found by MIME
 * type or format GUID is then handed to SaveImage, which writes at quality 95. The Watermark
 * struct and WatermarkPosition enum carry the caption settings into GetThumbnailImage, and the
 * delegates at the end declare callback signatures that nothing in this file invokes.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using TIMMS.IMAGE;

namespace ThumbnailImages
{
    public static class ImageHelper
    {
        /// <summary>
        /// 用指定的尺寸比例绘制缩略图
        /// </summary>
        public static Image GetThumbnailImage(Image image, int width, int height, Watermark wm)
        {
            // Bad input yields null rather than an exception, so callers must check the result
            // before saving it.
            if (image == null || width < 1 || height < 1)
            {
                return null;
            }

            // Only the Graphics is disposed here; the bitmap itself is returned to the caller.
            Image newImage = new Bitmap(width, height);

            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                //设置 graphics 属性
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.Clear(Color.Transparent);

                //非等比缩放
                graphics.DrawImage(image, new Rectangle(0, 0, width, height),
                    new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);

                //插入水印文字
                if (wm.isWatermark)
                {
                    // EXIF is read from the source, because the freshly drawn thumbnail carries no
                    // metadata; the cast throws InvalidCastException if the source is some other
                    // Image subclass.
                    Bitmap bitmap = (Bitmap)image;
                    EXIFextractor exif = new EXIFextractor(ref bitmap, string.Empty);
                    // Each value gets a trailing space so the pieces stay separated once joined
                    // into the caption.
                    string strEquip = (string)exif["Equip Model"] + " ";
                    string strDate = (string)exif["DTOrig"] + " ";
                    string strAperture = (string)exif["Aperture"] + " ";
                    string strFNumber = (string)exif["F-Number"] + " ";
                    string strExposureTime = (string)exif["Exposure Time"] + " ";
                    string strShutterSpeed = (string)exif["Shutter Speed"] + " ";
                    string strFocalLength = (string)exif["FocalLength"] + " ";
                    string strISOSpeed = (string)exif["ISO Speed"] + " ";
                    string strAuthor = wm.wm_author;

                    // The caption order is model, exposure time, F-number, focal length, ISO,
                    // date, then author.
                    string markText = strEquip + strExposureTime + strFNumber + strFocalLength + 
                        strISOSpeed + strDate + strAuthor;

                    //设置画刷。透明度为200，绘制水印使用
                    Brush brush = new SolidBrush(Color.FromArgb(200, 200, 200, 200));
                    Font font = new Font("arial", 10, FontStyle.Bold);
                    // The measured size drives both the right-aligned x position and the
                    // bottom-aligned y position.
                    SizeF markTextSizeF = graphics.MeasureString(markText, font);

                    Point markTextPoint = new Point(0, 0);
                    Point drawBackgroundPoint = new Point(0, 0);

                    // AUTO matches no case, so both points stay at (0,0), with the text 3 px
                    // higher than TOP_LEFT puts it.
                    switch (wm.wm_Position)
                    {
                        case WatermarkPosition.TOP_LEFT:
                            markTextPoint = new Point(0, 3);
                            drawBackgroundPoint = new Point(0, 0);
                            break;
                        case WatermarkPosition.TOP_RIGHT:
                            // Example: width 200 and a measured text width of 150.6, truncated to
                            // 150, give x = 50; text wider than the thumbnail gets a negative x
                            // and is clipped on the left.
                            markTextPoint = new Point(width - (int)markTextSizeF.Width, 3);
                            drawBackgroundPoint = new Point(0, 0);
                            break;
                        case WatermarkPosition.BOTTOM_LEFT:
                            // Example: height 150 and a text height of 16.3, truncated to 16, put
                            // the band at y 134 and the text at y 137, keeping the same 3 px
                            // offset used at the top.
                            markTextPoint = new Point(0, height - (int)markTextSizeF.Height + 3);
                            drawBackgroundPoint = new Point(0, height - (int)markTextSizeF.Height);
                            break;
                        case WatermarkPosition.BOTTOM_RIGHT:
                            markTextPoint = new Point(width - (int)markTextSizeF.Width, height - (int)markTextSizeF.Height + 3);
                            drawBackgroundPoint = new Point(0, height - (int)markTextSizeF.Height);
                            break;
                    }

                    Color clrBackground = Color.FromArgb(153, Color.Black);
                    SolidBrush solidBrush_Bg = new SolidBrush(clrBackground);
                    // The band is filled before the text so the text stays on top. Its height is
                    // the text height plus 6, which gives 3 px above and below. Its width is the
                    // source image's width, so it runs past the thumbnail's right edge when the
                    // source is wider.
                    graphics.FillRectangle(solidBrush_Bg, drawBackgroundPoint.X, drawBackgroundPoint.Y, image.Width, markTextSizeF.Height + 6);
                    graphics.DrawString(markText, font, brush, markTextPoint);
                    solidBrush_Bg.Dispose();
                    font.Dispose();
                    brush.Dispose();
                }
            }

            return newImage;
        }

        /// <summary>
        /// 获取图片编码信息
        /// </summary>
        public static ImageCodecInfo GetCodecInfo(string mimeType)
        {
            // This is a linear search over the installed encoders. The first exact, case-sensitive
            // MIME match such as "image/jpeg" wins, and null is returned if none match.
            ImageCodecInfo[] CodecInfo = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo info in CodecInfo)
            {
                if (info.MimeType == mimeType)
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取图片编码信息
        /// </summary>
        public static ImageCodecInfo GetImageCodecInfo(ImageFormat format)
        {
            ImageCodecInfo[] CodecInfo = ImageCodecInfo.GetImageEncoders();

            foreach (ImageCodecInfo info in CodecInfo)
            {
                // This matches on the format GUID, for example ImageFormat.Jpeg.Guid, and returns
                // null when no installed encoder handles that format.
                if (info.FormatID == format.Guid)
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        public static void SaveImage(Image image, string savePath, ImageCodecInfo ici)
        {
            //设置 原图片 对象的 EncoderParameters 对象
            EncoderParameters parameters = new EncoderParameters(1);
            // Quality is a 0 to 100 setting that the JPEG encoder uses.
            EncoderParameter parameterQuality = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, ((long)95));
            parameters.Param[0] = parameterQuality;
            image.Save(savePath, ici, parameters);
            parameters.Dispose();
        }

        /// <summary>
        /// 水印结构体
        /// </summary>
        public struct Watermark
        {
            /// <summary>
            /// When this is false, GetThumbnailImage skips all EXIF reading and caption drawing.
            /// </summary>
            public bool isWatermark;         //水印开关
            public string wm_author;         //作者
            /// <summary>
            /// This selects the corner for the caption; AUTO falls through the switch without a
            /// position of its own.
            /// </summary>
            public WatermarkPosition wm_Position;  //水印位置
        }
        /// <summary>
        /// 水印位置枚举
        /// </summary>
        public enum WatermarkPosition
        {
            TOP_LEFT = 0,
            TOP_RIGHT = 1,
            BOTTOM_LEFT = 2,
            BOTTOM_RIGHT = 3,
            AUTO = 4
        }
    }

    public delegate void DelegateDoException(Exception ex);
    public delegate void DelegateProgressBarPerformStep(int fileIndex, string filename);
    public delegate void DelegateStart();
    public delegate void DelegateThreadFinished(string message);
}
