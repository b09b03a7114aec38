/*
 * Produces small preview bitmaps for local image files. ExtractThumbnail reads the thumbnail
 * embedded in the file's first frame through the WPF imaging decoder and requires the calling
 * thread to be STA. GenerateThumbnail scales the full image with GDI+ to fit a square of the
 * target size. Both methods log any exception and return null, so callers must treat null as "no
 * preview".
 */
using System;
using System.Drawing;
using Obvivia.Interfaces.MediaExchange;

namespace Obvivia.ConnectorCommon
{
    public class ImageMetadataSupport
    {
        // Ensure we're on an STA thread
        public static void CheckThread()
        {
            // A non-STA caller gets an exception here, not a null return, because ExtractThumbnail
            // calls this before its try block.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
            {
                throw new Exception("All image metadata operations must be on an STA thread.");
            }
        }

        public static Bitmap ExtractThumbnail(string Filename)
        {
            CheckThread();
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // With BitmapCacheOption.None the decoder may still read from the stream when
                    // it is used, so the thumbnail is converted at the end of this block while the
                    // stream is still open.
                    System.Windows.Media.Imaging.BitmapDecoder objDecoder = System.Windows.Media.Imaging.BitmapDecoder.Create(fs, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.None);
                    System.Windows.Media.Imaging.BitmapFrame objFrame0 = objDecoder.Frames[0];
                    System.Windows.Media.Imaging.BitmapSource objThumb = objFrame0.Thumbnail;
                    // A file without an embedded thumbnail gives null here. This is not logged,
                    // and nothing falls back to GenerateThumbnail.
                    if (objThumb == null)
                    {
                        return null;
                    }

                    return BitmapSourceConvert.ToBitmap(objThumb);
                }
            }
            catch (Exception ex)
            {
                MediaErrorLog.Log(ex);
                return null;
            }

            
        }

        // Generates the external thumbnail for a local file.
        public static Bitmap GenerateThumbnail(string Filename, int TargetSize)
        {
            try
            {
                // Image.FromFile keeps the file open until the image is disposed. The using block
                // releases it, while the returned Bitmap is a separate object that outlives it.
                using (Image originalImage = Image.FromFile(Filename))
                {
                    // Compute new dimensions, preserving aspect ratio.
                    int xnew = TargetSize;
                    int ynew = TargetSize;

                    // For example, an 800x600 image with TargetSize 160 takes this branch and
                    // gives ynew = 160*600/800 = 120, so 160x120. A 600x800 or a square image
                    // takes the else branch and keeps the full height. The integer division rounds
                    // down: 2000x5 at 160 gives a height of 0, the Bitmap constructor then throws,
                    // and the method returns null.
                    if(originalImage.Width > originalImage.Height)
                    {
                        ynew = (xnew * originalImage.Height) / originalImage.Width;
                    }
                    else
                    {
                        xnew = (ynew * originalImage.Width) / originalImage.Height;
                    }

                    // Create new image, disposed when save complete
                    Bitmap result = new Bitmap(xnew, ynew);
                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        Rectangle rcTarget = new Rectangle(0, 0, xnew, ynew);
                        graphics.DrawImage(originalImage, rcTarget);
                    }
                    // The caller owns the returned bitmap and must dispose it.
                    return result;
                }
            }
            catch (Exception ex)
            {
                MediaErrorLog.Log(ex);
                return null;
            }
        }
    }
}
