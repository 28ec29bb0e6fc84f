using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Talrenix.Imaging
{
    public static class ImagingOps
    {
        /// <summary>
        /// Maps each point from the parent's client coordinates to this control's client
        /// coordinates, going through screen coordinates, so control.Parent must not be null; for a
        /// borderless control placed at (10, 20) in its parent, the point (15, 25) becomes (5, 5),
        /// and the input array is left unchanged.
        /// </summary>
        public static Point[] GetClientPoints(Control control, Point[] points)
        {
            Point point, point2;
            Point[] nPoints = new Point[points.Length];

            for (int x = 0; x < nPoints.Length; x++)
            {
                point = points[x];
                point2 = control.Parent.PointToScreen(point);
                nPoints[x] = control.PointToClient(point2);
            }
            return nPoints;
        }
        /// <summary>
        /// Rotates a bitmap 90 degrees counterclockwise
        /// </summary>
        /// <param name="original">the original bitmap to rotate</param>
        public static Bitmap RotateBitmap(Bitmap original)
        {
            // Width and height swap, and original pixel (i, j) lands at column j, row newHeight -
            // 1 - i; for a 4x3 image, (0, 0) goes to (0, 3) and (3, 2) goes to (2, 0).
            Bitmap nBitmap = new Bitmap(original.Height, original.Width);
            for (int i = 0; i < original.Width; i++)
            {
                for (int j = 0; j < original.Height; j++)
                {
                    // Gives the same layout as RotateUnsafe, but through one GetPixel and one
                    // SetPixel call per pixel.
                    nBitmap.SetPixel(j, nBitmap.Height - 1 - i, original.GetPixel(i, j));
                }
            }
            return nBitmap;
        }
        /// <summary>
        /// Rotates a bitmap 90 degrees counterclockwise
        /// </summary>
        /// <param name="original">the original bitmap to rotate</param>
        public static unsafe Bitmap RotateUnsafe(Bitmap original)
        {
            Bitmap nBitmap = new Bitmap(original.Height, original.Width);

            // Both locks use Format32bppArgb, so each pixel is four bytes and a row holds exactly
            // Width pixels, which lets the pointers below move by pixel counts instead of by
            // stride.
            BitmapData originalData = original.LockBits(new System.Drawing.Rectangle(0, 0, original.Width, original.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            BitmapData bitmapData = nBitmap.LockBits(new System.Drawing.Rectangle(0, 0, nBitmap.Width, nBitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            Pixel* pOrig = (Pixel*)originalData.Scan0.ToPointer();
            Pixel* pNew = (Pixel*)bitmapData.Scan0.ToPointer();

            // With new width equal to the original height H, this is H * (W - 1), the first pixel
            // of the new bitmap's last row; for a 4x3 original, 12 - 3 = 9, the start of row 3.
            int offset = originalData.Width * originalData.Height - bitmapData.Width;
            pNew += offset;
            Pixel* l;
            for (int j = 0; j < originalData.Height; j++)
            {
                // Original row j fills column j of the new bitmap from bottom to top, because each
                // pixel read left to right moves pNew up one whole row.
                l = pNew;
                for (int i = 0; i < originalData.Width; i++)
                {
                    pNew->A = pOrig->A;
                    pNew->R = pOrig->R;
                    pNew->G = pOrig->G;
                    pNew->B = pOrig->B;
                    pOrig++;
                    pNew -= bitmapData.Width;
                }
                // l + 1 is the bottom pixel of the next column, where the next original row starts
                // writing.
                pNew = l + 1;
            }
            original.UnlockBits(originalData);
            nBitmap.UnlockBits(bitmapData);

            return nBitmap;
        }

        /// <summary>
        /// This structure stores the bytes needed for a 32 bit image
        /// </summary>
        private struct Pixel
        {
            /// <summary>
            /// The field order B, G, R, A matches the in-memory byte order of Format32bppArgb on
            /// little-endian systems, so a Pixel pointer can walk the locked buffer one pixel at a
            /// time.
            /// </summary>
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }
        /// <summary>
        /// Changes the bitmap in place, turning each pixel whose A, R, G and B all equal oldColor
        /// into newColor; a pixel with the same RGB but a different alpha is not changed.
        /// </summary>
        public static unsafe void ReplaceColor(Bitmap bitmap, Color oldColor, Color newColor)
        {
            BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            Pixel* pPixel = (Pixel*)data.Scan0.ToPointer();
            // x and y only count iterations while pPixel moves linearly, so all Width * Height
            // pixels are visited once in memory order, whatever the loop nesting.
            for (int x = 0; x < data.Width; x++)
            {
                for (int y = 0; y < data.Height; y++)
                {
                    if (Equals(pPixel, oldColor))
                    {
                        pPixel->A = newColor.A;
                        pPixel->B = newColor.B;
                        pPixel->G = newColor.G;
                        pPixel->R = newColor.R;
                    }
                    pPixel++;
                }
            }
            bitmap.UnlockBits(data);
        }
        /// <summary>
        /// All four channels must match exactly, with no tolerance.
        /// </summary>
        private static unsafe bool Equals(Pixel* pixel, Color c)
        {
            return pixel->A == c.A && pixel->B == c.B && pixel->G == c.G && pixel->R == c.R;
        }

        #region " Static Members "
        /// <summary>
        /// Holds one cached format per alignment pair, with slots 0 to 8 ordered top, middle,
        /// bottom by left, center, right.
        /// </summary>
        private static StringFormat[] _formats = new StringFormat[9];
        /// <summary>
        /// The first request for an index creates the format, and later requests return that same
        /// instance while ignoring the alignment arguments, so each index must always be paired
        /// with the same alignments; the object is shared, so changing or disposing it affects
        /// every later caller.
        /// </summary>
        private static StringFormat Get(int index, StringAlignment horizontal, StringAlignment vertical)
        {
            // this makes sure we don't drown in garbage. And it is faster than creating a ton of new string formats
            if (_formats[index] == null)
            {
                _formats[index] = new StringFormat();
                _formats[index].Alignment = horizontal;
                _formats[index].LineAlignment = vertical;
            }
            return _formats[index];
        }
        public static StringFormat TopLeft
        {
            get
            {
                return Get(0, StringAlignment.Near, StringAlignment.Near);
            }
        }
        public static StringFormat TopCenter
        {
            get
            {
                return Get(1, StringAlignment.Center, StringAlignment.Near);
            }
        }
        public static StringFormat TopRight
        {
            get
            {
                return Get(2, StringAlignment.Far, StringAlignment.Near);
            }
        }
        public static StringFormat MiddleLeft
        {
            get
            {
                return Get(3, StringAlignment.Near, StringAlignment.Center);
            }
        }
        public static StringFormat MiddleCenter
        {
            get
            {
                return Get(4, StringAlignment.Center, StringAlignment.Center);
            }
        }
        public static StringFormat MiddleRight
        {
            get
            {
                return Get(5, StringAlignment.Far, StringAlignment.Center);
            }
        }
        public static StringFormat BottomLeft
        {
            get
            {
                return Get(6, StringAlignment.Near, StringAlignment.Far);
            }
        }
        public static StringFormat BottomCenter
        {
            get
            {
                return Get(7, StringAlignment.Center, StringAlignment.Far);
            }
        }
        public static StringFormat BottomRight
        {
            get
            {
                return Get(8, StringAlignment.Far, StringAlignment.Far);
            }
        }

        #endregion

        // disposes all fields (nice way to get rid of those messy using blocks)
        public static void Disposer(object o)
        {
            // Reads the public and non-public instance fields of o's runtime type and calls
            // Dispose on each field value that implements IDisposable, skipping null and other
            // values.
            Type t = o.GetType();

            List<FieldInfo> fields = new List<FieldInfo>();
            fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public));
            fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic));

            foreach (FieldInfo field in fields)
            {
                object nObject = field.GetValue(o);
                IDisposable disposable = nObject as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            // Stops the runtime from running o's finalizer, so o's cleanup must be fully covered
            // by the field disposals above.
            GC.SuppressFinalize(o);
        }
    }
}
