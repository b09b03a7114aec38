using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obvivia.ConnectorCommon {
	//*******************************************************************
	/// <summary>
	///		This class provides functions that convert WPF BitmapSource
	///		objects to and from Windows Bitmap objects.  Because neither
	///		can be directly cast to the other, we have to do it in this
	///		clumsy fashion.
	/// </summary>
	//*******************************************************************
	public class BitmapSourceConvert {
		/// <summary>
		/// This is used to release the HBITMAP handle that GetHbitmap returns.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true, SetLastError = true)]
		private static extern bool DeleteObject(IntPtr hObject);

		public static Bitmap ToBitmap(BitmapSource Target) {
			//===================================================================
			// 1. Get the image's old fashioned pixel format.
			//-------------------------------------------------------------------
			PixelFormat oPixelFormat;

			// Only 24- and 32-bit formats are mapped; any other depth, such as indexed formats,
			// throws.
			switch (Target.Format.BitsPerPixel) {
				case 24:
					oPixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
					break;

				case 32:
					oPixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
					break;

				default:
					throw new Exception("Bitmap convert error.  Invalid bits per pixel");
			}
			//===================================================================
			// 2. Copy WPF bitmap to byte array.
			//-------------------------------------------------------------------
			int nWidth = Target.PixelWidth;
			int nHeight = Target.PixelHeight;
			// Row size is width times bytes per pixel, rounded up to a multiple of four as GDI+
			// requires. For example, width 101 gives 303 bytes at 24 bits per pixel, padded to 304.
			int nStride = (nWidth * ((Target.Format.BitsPerPixel + 7) / 8) + 3) & ~3;
			byte[] aBytes = new byte[nHeight * nStride];

			unsafe {
				// The buffer is pinned because bmpTemp only wraps this memory and does not own it.
				// The pixels are redrawn into bmpImage, which owns its own memory, before the pin
				// is released.
				fixed (byte* pBytes = aBytes) {
					Target.CopyPixels(aBytes, nStride, 0);

					IntPtr intPtr = new IntPtr(pBytes);

					using (Bitmap bmpTemp = new Bitmap(nWidth, nHeight, nStride, oPixelFormat, intPtr)) {
						Bitmap bmpImage = new Bitmap(nWidth, nHeight);

						//===================================================================
						// 3. Copy byte array into a genuine Bitmap object.
						//-------------------------------------------------------------------
						using (Graphics oGraphics = Graphics.FromImage(bmpImage)) {
							Rectangle rectDestination = new Rectangle(0, 0, nWidth, nHeight);

							oGraphics.DrawImage(bmpTemp, rectDestination);

							return bmpImage;
						}
					}
				}
			}
		}

		public static BitmapSource ToSource(Bitmap Target) {
			IntPtr handle = Target.GetHbitmap();

			try {
				return Imaging.CreateBitmapSourceFromHBitmap(
					handle,
					IntPtr.Zero,
					System.Windows.Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions()
				);
			} finally {
				// GetHbitmap creates a GDI bitmap that the caller must free. The finally block
				// releases it even if creating the source throws.
				BitmapSourceConvert.DeleteObject(handle);
			}
		}
	}
}
