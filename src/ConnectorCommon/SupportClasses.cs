using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Web;
using Obvivia.Interfaces.MediaExchange;


namespace Obvivia.ConnectorCommon
{
    /// <summary>
    /// The Read overloads never throw: a missing child, unreadable text or any exception returns
    /// Default.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Returns the child's text even when it is empty. Default comes back only when no child
        /// named Name exists.
        /// </summary>
        public static string Read(XmlElement xmlThis, string Name, string Default)
        {
            try
            {
                XmlElement objChild = GetChild(xmlThis, Name);
                if (objChild == null) { return Default; }
                return objChild.InnerText;
            }
            catch { return Default; }
        }

        public static bool Read(XmlElement xmlThis, string Name, bool Default)
        {
            try
            {
                XmlElement objChild = GetChild(xmlThis, Name);
                if (objChild == null) { return Default; }
                // Case is ignored, so "True" and "TRUE" are accepted. Any other text, such as
                // "yes", returns Default.
                string sValue = objChild.InnerText.ToLower();
                switch (sValue)
                {
                    case "true":
                    case "1":
                        return true;
                    case "false":
                    case "0":
                        return false;
                    default:
                        return Default;
                }
            }
            catch { return Default; }
        }

        public static int Read(XmlElement xmlThis, string Name, int Default)
        {
            try
            {
                XmlElement objChild = GetChild(xmlThis, Name);
                if (objChild == null) { return Default; }
                // Non-numeric or out-of-range text makes Convert.ToInt32 throw, and the catch
                // returns Default.
                return Convert.ToInt32(objChild.InnerText);
            }
            catch { return Default; }
        }

        /// <summary>
        /// Gets the first child element with the given name, or null if there is none.
        /// </summary>
        /// <param name="xmlThis"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static XmlElement GetChild(XmlElement xmlThis, string Name)
        {
            // Only direct children are searched. The name match is exact and case-sensitive and
            // includes any namespace prefix.
            for (XmlNode xmlChild = xmlThis.FirstChild; xmlChild != null; xmlChild = xmlChild.NextSibling)
            {
                if (xmlChild is XmlElement && xmlChild.Name == Name)
                {
                    return (XmlElement)xmlChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the text of a child node, or string.Empty
        /// </summary>
        /// <param name="xmlThis"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
        public static string GetChildText(XmlElement xmlThis, string Name)
        {
            XmlElement xmlChild = GetChild(xmlThis, Name);
            if (xmlChild == null) { return string.Empty; }
            return xmlChild.InnerText;
        }

        /// <summary>
        /// Matches are returned in document order. When none match, the result is an empty array,
        /// not null.
        /// </summary>
        public static XmlElement[] GetChildren(XmlElement xmlThis, string Name)
        {
            List<XmlElement> objChildren = new List<XmlElement>();
            for (XmlNode xmlChild = xmlThis.FirstChild; xmlChild != null; xmlChild = xmlChild.NextSibling)
            {
                if (xmlChild is XmlElement && xmlChild.Name == Name)
                {
                    objChildren.Add((XmlElement)xmlChild);
                }
            }
            return objChildren.ToArray();
        }
    }

    public class BitmapSupport
    {
        /// <summary>
        /// Zero, negative or oversized dimensions make the Bitmap constructor throw. The requested
        /// size is added to the message so the failing call can be traced.
        /// </summary>
        public static Bitmap CreateNew(int Width, int Height)
        {
            try
            {
                return new Bitmap(Width, Height);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Bitmap create error (size={0}x{1}): {2}", Width, Height, ex.Message));
            }
        }

        public static Bitmap CreateNew(Image Model)
        {
            try
            {
                // Model must be a Bitmap, or the cast fails and is reported as a clone error. The
                // result is a separate bitmap, so Model can be disposed afterwards.
                return new Bitmap((Bitmap)Model);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Bitmap clone error: {0}", ex.Message));
            }
        }

        public static Bitmap CreateColored(Color clr, int Width, int Height)
        {
            try
            {
                Bitmap pixResult = new Bitmap(Width, Height);
                // Only the Graphics is disposed here. The returned bitmap belongs to the caller.
                using (Graphics g = Graphics.FromImage(pixResult)) { g.Clear(clr); }
                return pixResult;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Bitmap create error (size={0}x{1}): {2}", Width, Height, ex.Message));
            }
        }
    }

    /// <summary>
    /// This is a support class to make it easier dispose and set objects to null with a single statement
    /// </summary>
    public class GCSupport
    {
        /// <summary>
        /// Exceptions from Dispose are logged, not rethrown, so this can run in cleanup paths
        /// without its own try block.
        /// </summary>
        private static void InternalDispose(IDisposable Target)
        {
            try
            {
                if (Target != null)
                {
                    Target.Dispose();
                }
            }
            catch (Exception ex)
            {
                MediaErrorLog.Log(ex);
            }
        }

        /// <summary>
        /// This routine disposes the Target object and returns null to assign to the original variable.
        /// </summary>
        public static IDisposable SafeDispose(IDisposable Target)
        {
            // Intended use is x = (T)GCSupport.SafeDispose(x). The null result clears the caller's
            // reference in the same statement.
            InternalDispose(Target);
            return null;
        }

        /// <summary>
        /// The typed overloads let image fields be cleared without casting from IDisposable.
        /// </summary>
        public static Image SafeDispose(Image Target)
        {
            InternalDispose(Target);
            return null;
        }

        public static Bitmap SafeDispose(Bitmap Target)
        {
            InternalDispose(Target);
            return null;
        }
    }

    /// <summary>
    /// Provides an image resizer with high quality render options.
    /// </summary>
    public class FilterResize
    {
        /// <summary>
        /// Resizes an image to have the specified maximum width/height.  Maintains aspect ratio.
        /// Does not mess with GDI object cleanup.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="MaxDimension"></param>
        /// <returns></returns>
        public static Bitmap Resize(Image Model, int MaxDimension)
        {
            int maxWidth = MaxDimension;        //  Max output width
            int maxHeight = MaxDimension;       //  Max output height

            // Multiplying before dividing keeps integer precision. Example: 400x300 with
            // MaxDimension 200 gives 200x150, and 300x400 gives 150x200. Smaller images are
            // enlarged, so 100x50 becomes 200x100. A side that truncates to 0 makes CreateNew
            // throw.
            if (Model.Width >= Model.Height)
            {
                maxHeight = (maxWidth * Model.Height) / Model.Width; //preserving the aspect ratio
            }
            else
            {
                maxWidth = (maxHeight * Model.Width) / Model.Height; //preserving the aspect ratio
            }

            Rectangle srcBounds = new Rectangle(0, 0, Model.Width, Model.Height);
            Bitmap pixResult = BitmapSupport.CreateNew(maxWidth, maxHeight);
            Rectangle dstBounds = new Rectangle(0, 0, maxWidth, maxHeight);
            using (Graphics g = Graphics.FromImage(pixResult))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                g.DrawImage(Model, dstBounds, srcBounds, GraphicsUnit.Pixel);
            }

            // Model is not disposed here, and the caller owns the returned bitmap.
            return pixResult;
        }
    }

    /// <summary>
    /// This class manages a dedicated temporary folder that is purged and deleted on dispose.  It uses
    /// a GUID and is the easiest and safest way to use a temporary folder.
    /// </summary>
    public class TempFolder : IDisposable
    {
        protected string sDir = string.Empty;

        /// <summary>
        /// Each instance gets a new GUID-named folder under the user's temp path, so two instances
        /// never share a directory.
        /// </summary>
        public TempFolder()
        {
            sDir = Path.GetTempPath();
            sDir = Path.Combine(sDir, Guid.NewGuid().ToString());
            Directory.CreateDirectory(sDir);
        }

        ~TempFolder()
        {
            // The folder is still removed when an instance is collected without Dispose being
            // called.
            Dispose(false);
        }

        public void Dispose()
        {
            // GC.SuppressFinalize is not called, so the finalizer also runs later. The empty-path
            // check makes that second pass do nothing.
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (string.IsNullOrEmpty(sDir)) { return; }
                FileSupport.SafeKillDirectory(new DirectoryInfo(sDir));
                // Cleared so later Dispose calls and the finalizer return at the check above.
                sDir = string.Empty;
            }
            catch (Exception ex) { MediaErrorLog.Log(ex); }
        }
    }

    /// <summary>
    /// This class lets you perform certain file operations without errors.
    /// </summary>
    public class FileSupport
    {
        public static void SafeKill(FileInfo TargetFile)
        {
            try
            {
                // Resetting attributes first lets read-only files be deleted. Any failure is
                // swallowed and the file stays.
                TargetFile.Attributes = FileAttributes.Normal;
                TargetFile.Delete();
            }
            catch { }
        }

        /// <summary>
        /// Kills a directory, along with all files and folders within.
        /// </summary>
        /// <param name="TargetDirectory"></param>
        public static void SafeKillDirectory(DirectoryInfo TargetDirectory)
        {
            try
            {
                // DirectoryInfo.Delete without recursion only removes an empty folder, so the
                // contents are purged first. If anything remains locked, the delete fails
                // silently.
                SafePurgeDirectory(TargetDirectory);
                TargetDirectory.Delete();
            }
            catch { }
        }

        /// <summary>
        /// Purges the files and subdirectories of a directory, if it exists.
        /// </summary>
        /// <param name="TargetDirectory"></param>
        public static void SafePurgeDirectory(DirectoryInfo TargetDirectory)
        {
            try
            {
                // System-flagged folders and drive roots are refused. The exception is caught
                // below, so the call quietly does nothing.
                if ((TargetDirectory.Attributes & FileAttributes.System) != 0) { throw new Exception("Cannot purge or remove a system directory"); }
                if (TargetDirectory.Parent == null) { throw new Exception("Deleting or purging the root diretory is a bad idea."); }
                if (TargetDirectory == null) { throw new Exception("Deleting or purging the root diretory is a bad idea."); }

                // Delete child files and folders
                foreach (DirectoryInfo objDirectory in TargetDirectory.GetDirectories())
                {
                    // Recursion clears each subfolder completely before it is deleted. Both the
                    // files and the folders of this level must be gone before the parent can be
                    // deleted.
                    SafeKillDirectory(objDirectory);
                }
                foreach (FileInfo objFile in TargetDirectory.GetFiles())
                {
                    SafeKill(objFile);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Provides useful drawing methods
    /// </summary>
    public class DrawSupport
    {
        /// <summary>
        /// Generates a GraphicsPath that is a rectangle with rounded corners.
        /// </summary>
        /// <param name="Target">Boundaries of the rectangle</param>
        /// <param name="CornerWidth">Physical radius of the corner, measured in pixels</param>
        /// <returns></returns>
        public static GraphicsPath RoundedRectangle(RectangleF Target, float CornerWidth)
        {
            // The path runs clockwise from the top-left arc, and each corner arc sits in a
            // 2*CornerWidth square. Example: Target 0,0,100,50 with CornerWidth 10 puts the
            // top-right arc in box 80,0,20,20. The caller must dispose the path.
            GraphicsPath pixResult = new GraphicsPath();
            pixResult.AddArc(Target.Left, Target.Top, CornerWidth * 2, CornerWidth * 2, 180, 90);
            pixResult.AddLine(Target.Left + CornerWidth, Target.Top, Target.Right - CornerWidth, Target.Top);
            pixResult.AddArc(Target.Right - CornerWidth * 2, Target.Top, CornerWidth * 2, CornerWidth * 2, 270, 90);
            pixResult.AddLine(Target.Right, Target.Top + CornerWidth, Target.Right, Target.Bottom - CornerWidth);
            pixResult.AddArc(Target.Right - CornerWidth * 2, Target.Bottom - CornerWidth * 2, CornerWidth * 2, CornerWidth * 2, 0, 90);
            pixResult.AddLine(Target.Right - CornerWidth, Target.Bottom, Target.Left + CornerWidth, Target.Bottom);
            pixResult.AddArc(Target.Left, Target.Bottom - CornerWidth * 2, CornerWidth * 2, CornerWidth * 2, 90, 90);
            pixResult.AddLine(Target.Left, Target.Bottom - CornerWidth, Target.Left, Target.Top + CornerWidth);
            return pixResult;
        }

        /// <summary>
        /// Draws the bottom footer for a standard form.
        /// </summary>
        /// <param name="Host"></param>
        /// <param name="g"></param>
        /// <param name="TargetButton"></param>
        public static void DrawDialogCanvas(Form Host, Graphics g, Control TargetButton)
        {
            try
            {
                // The footer starts 7 pixels above TargetButton and is 40 pixels tall, shading
                // from light grey to white, with a 1-pixel line just above it. Errors are
                // swallowed so painting never throws.
                int nBottomHeight = TargetButton.Top - 7;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Color bkBottomLite = Color.FromArgb(222, 222, 222);
                Color bkBottomDark = Color.White;
                RectangleF objLiteRegion = new RectangleF(0, nBottomHeight, Host.Width, 40);
                using (Brush objBrush = new LinearGradientBrush(objLiteRegion, bkBottomLite, bkBottomDark, LinearGradientMode.Vertical))
                {
                    g.FillRectangle(objBrush, objLiteRegion);
                }
                using (Brush objBrush2 = new SolidBrush(Color.FromArgb(184, 173, 156)))
                {
                    g.FillRectangle(objBrush2, 0, nBottomHeight - 1, Host.Width, 1);
                }
            }
            catch { }
        }

        public static void Outline(Graphics g, Control ctrl)
        {
            // ctrl.Location is in parent coordinates, so g must belong to the control's parent.
            Rectangle rc = new Rectangle(ctrl.Location, ctrl.Size);
            // Inflating by 1 puts the border just outside the control, where the control cannot
            // paint over it.
            rc.Inflate(1, 1);
            g.DrawRectangle(Pens.Silver, rc);
        }

        public static Rectangle ZoomImage(Image img, Rectangle rc, int Margin)
        {
            // The image is fitted inside rc less Margin on every side, keeping its aspect ratio
            // and centring it. Example: a 200x100 image in 0,0,100,100 with Margin 0 has ratio 2 >
            // 1, so the result is 0,25,100,50.
            rc.Inflate(-Margin, -Margin);
            float imgRatio = (float)img.Width / (float)img.Height;
            float rcRatio = (float)rc.Width / (float)rc.Height;
            if (imgRatio > rcRatio)
            {
                int nHeight = (int)((float)rc.Width / imgRatio);
                rc.Y += ((rc.Height - nHeight) / 2);
                rc.Height = nHeight;
            }
            else
            {
                int nWidth = (int)((float)rc.Height * imgRatio);
                rc.X += ((rc.Width - nWidth) / 2);
                rc.Width = nWidth;
            }
            return rc;
        }
    }

    public class WebSupport
    {
        public static void ShowPage(string TargetURL)
        {
            try
            {
                // Dispatch our HTTP link to a browser
                ProcessStartInfo psi = new ProcessStartInfo(TargetURL);
                // A URL passed to Process.Start opens in the shell's default handler. Failures go
                // to MediaErrorLog.Show instead of the caller.
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception ex)
            {
                MediaErrorLog.Show(ex);
            }
        }
    }
    /// <summary>
    /// Base class whose finalizer and Dispose method suppress any exception raised while disposing.
    /// </summary>
    public class DisposableObject : IDisposable
    {
        public DisposableObject()
        {
        }

        ~DisposableObject()
        {
            // Derived classes override Dispose(bool). Disposing is false only here in the
            // finalizer, and exceptions from either path are suppressed.
            try { Dispose(false); }
            catch { }
        }

        public void Dispose()
        {
            try { Dispose(true); }
            catch { }
        }

        protected virtual void Dispose(bool Disposing)
        {
        }
    }
}
