// Stand-in for Cognex VisionPro's image classes, which can't be had here. It holds only what the
// demo calls: 8-bit grey and planar colour images built from pixel buffers, scaled, and turned
// into a Bitmap for CogDisplay to paint.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Cognex.VisionPro
{
    /// <summary>An image that CogDisplay can show.</summary>
    public interface ICogImage
    {
        int Width { get; }
        int Height { get; }
        Bitmap ToBitmap();
    }

    /// <summary>One 8-bit plane. Initialize copies the pixels at once, so the caller may free its buffer.</summary>
    public class CogImage8Root
    {
        internal int Width;
        internal int Height;
        internal byte[] Pixels = new byte[0];

        public void Initialize(int width, int height, IntPtr pixels, int stride, Action disposer)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(new IntPtr(pixels.ToInt64() + (long)y * stride), Pixels, y * width, width);
            }
            if (disposer != null)
            {
                // The disposer runs as soon as the pixels are copied. VisionPro's root instead
                // keeps using the caller's buffer and calls the disposer only when the root is
                // released.
                disposer();
            }
        }

        internal CogImage8Root Scale(int width, int height)
        {
            CogImage8Root scaled = new CogImage8Root { Width = width, Height = height, Pixels = new byte[width * height] };
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    scaled.Pixels[y * width + x] = Pixels[(y * Height / height) * Width + x * Width / width];
                }
            }
            return scaled;
        }
    }

    public class CogImage8Grey : ICogImage
    {
        private CogImage8Root m_root = new CogImage8Root();

        public int Width { get { return m_root.Width; } }
        public int Height { get { return m_root.Height; } }

        public void SetRoot(CogImage8Root root)
        {
            m_root = root;
        }

        public ICogImage ScaleImage(int width, int height)
        {
            CogImage8Grey scaled = new CogImage8Grey();
            scaled.SetRoot(m_root.Scale(width, height));
            return scaled;
        }

        public Bitmap ToBitmap()
        {
            return CogImage24PlanarColor.Compose(Width, Height, m_root, m_root, m_root);
        }
    }

    /// <summary>Three 8-bit planes: 0 red, 1 green, 2 blue.</summary>
    public class CogImage24PlanarColor : ICogImage
    {
        private CogImage8Root[] m_planes;

        public CogImage24PlanarColor() : this(0, 0)
        {
        }

        public CogImage24PlanarColor(int width, int height)
        {
            m_planes = new CogImage8Root[3];
            for (int i = 0; i < 3; i++)
            {
                m_planes[i] = new CogImage8Root { Width = width, Height = height, Pixels = new byte[width * height] };
            }
        }

        public int Width { get { return m_planes[0].Width; } }
        public int Height { get { return m_planes[0].Height; } }

        public void SetPixel(int x, int y, byte r, byte g, byte b)
        {
            int i = y * Width + x;
            m_planes[0].Pixels[i] = r;
            m_planes[1].Pixels[i] = g;
            m_planes[2].Pixels[i] = b;
        }

        public void SetRoots(CogImage8Root plane0, CogImage8Root plane1, CogImage8Root plane2)
        {
            m_planes = new CogImage8Root[] { plane0, plane1, plane2 };
        }

        public ICogImage ScaleImage(int width, int height)
        {
            CogImage24PlanarColor scaled = new CogImage24PlanarColor();
            scaled.SetRoots(m_planes[0].Scale(width, height), m_planes[1].Scale(width, height), m_planes[2].Scale(width, height));
            return scaled;
        }

        public Bitmap ToBitmap()
        {
            return Compose(Width, Height, m_planes[0], m_planes[1], m_planes[2]);
        }

        internal static Bitmap Compose(int width, int height, CogImage8Root red, CogImage8Root green, CogImage8Root blue)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] row = new byte[data.Stride];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    row[x * 3] = blue.Pixels[i];
                    row[x * 3 + 1] = green.Pixels[i];
                    row[x * 3 + 2] = red.Pixels[i];
                }
                Marshal.Copy(row, 0, new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), data.Stride);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
