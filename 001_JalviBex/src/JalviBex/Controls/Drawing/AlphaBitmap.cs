using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using App.Rendering.Scaling;
using App.Rendering.Flags;
using App.Rendering.Interop;
using App.Rendering.Native;
using App.Rendering.Com;

namespace JalviBex.Controls.Drawing
{
   /// <summary>
   /// Scaling algorithm specifier
   /// </summary>
   public enum ResizeAlgorithm
   {
      BilinearInterpolation,
      BilinearInterpolationWithErrorDistribution
   }

   public class AlphaBitmap : IDisposable
   {
      private IScreenSurface m_renderer;
      private Size m_size;
      private bool m_disposed = false;

      /// <summary>
      /// Accessor for the Size of the image.
      /// </summary>
      public Size Size
      {
         get
         {
            return m_size;
         }
      }


      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="stream">Stream containing an image in PNG format.</param>
      public AlphaBitmap(System.IO.Stream stream)
      {
         m_size = new Size();

         // Create renderer factory for drawing the bitmap
         App.Rendering.Com.IDeviceContext renderer = null;
         try
         {
            renderer 
               = (App.Rendering.Com.IDeviceContext)Activator.CreateInstance(Type.GetType("Imaging.ImagingFactory, Imaging", true));

            // Copy the stream to a byte array.
            byte[] data = new byte[stream.Length - stream.Position];
            int total = 0;
            while (total < data.Length)
            {
               int n = stream.Read(data, total, data.Length - total);
               if (n <= 0)
                  break;
               total += n;
            }

            // Create the renderer object from the stream.
            renderer.CreateFromBuffer(data, (uint)data.Length, BitmapFormat.Unspecified, out m_renderer);

         }
         finally
         {
            if (renderer != null)
            {
               // Release resources from the factory
               if (Marshal.IsComObject(renderer)) Marshal.ReleaseComObject(renderer);
               renderer = null;
            }
         }
         
         // If interface was created, get the size of the image.
         if (m_renderer != null)
         {
            ImageInfo destination_size = new ImageInfo();
            m_renderer.GetInfo(out destination_size);
            m_size.Width = (int)destination_size.A();
            m_size.Height = (int)destination_size.a();
         }
      }


      /// <summary>
      /// Destructor
      /// </summary>
      ~AlphaBitmap()
      {
         Release(false);
      }


      /// <summary>
      /// Invokes native resizing algorithms. 
      /// You are encouraged to resize your components offline.
      /// </summary>
      /// <param name="destination_size">New size to scale to.</param>
      /// <param name="algorithm">Algorithm to use while resizing.</param>
      public void Resize(Size destination_size, ResizeAlgorithm algorithm)
      {
         if (destination_size == m_size)
            return;

         App.Rendering.Com.IDeviceContext renderer = null;
         try
         {
            renderer
               = (App.Rendering.Com.IDeviceContext)Activator.CreateInstance(Type.GetType("Imaging.ImagingFactory, Imaging", true));
            // Create stretched version of the original
            IBitmapSurface new_renderer;
            ScaleMode ra
               = algorithm == ResizeAlgorithm.BilinearInterpolation ? 
               ScaleMode.Fast: 
               ScaleMode.HighQuality;

            renderer.CreateBitmapFromSurface(
                     m_renderer, 
                     (uint)destination_size.Width, 
                     (uint)destination_size.Height, 
                     LayoutFlags.ExtendedNine, 
                     ra,
                     out new_renderer);

            if (Marshal.IsComObject(m_renderer)) Marshal.ReleaseComObject(m_renderer);
            m_renderer = (IScreenSurface)new_renderer;
         }
         finally
         {
            if (renderer != null)
            {
               if (Marshal.IsComObject(renderer)) Marshal.ReleaseComObject(renderer);
               renderer = null;
            }
         }

         if (m_renderer != null)
         {
            ImageInfo s = new ImageInfo();
            m_renderer.GetInfo(out s);
            m_size.Width = (int)s.A();
            m_size.Height = (int)s.a();
         }
      }


      /// <summary>
      /// Converts the ImageRendered object to a Bitmap.
      /// </summary>
      /// <returns>Managed .NET standard Bitmap object</returns>
      public Bitmap ToBitmap()
      {
         Bitmap destination_map = new Bitmap(m_size.Width, m_size.Height);
         // Create a graphics object from the destination Bitmap object.
         using (Graphics g = Graphics.FromImage(destination_map))
         {
            // Get HDC
            IntPtr pDest = g.GetHdc();
            try
            {
               Draw(pDest, new Point(0, 0));
            }
            finally
            {
               g.ReleaseHdc(pDest);
            }
         }
         return destination_map;
      }


      /// <summary>
      /// Draws the image to the specified position of the specified Device Context
      /// </summary>
      /// <param name="hDC">Handle to the device context</param>
      /// <param name="origin">Upper left draw point</param>
      public void Draw(IntPtr hDC, Point origin)
      {
         // Draw the image to the destination HDC
         // Create the rectangle from the origin and size
         DeviceState.Geometry.Quad r = new DeviceState.Geometry.Quad(
            origin.X,
            origin.Y,
            origin.X + Size.Width,
            origin.Y + Size.Height);

         // Draw whole map
         m_renderer.Draw(hDC, ref r, IntPtr.Zero);
      }


      /// <summary>
      /// Implementation of IDisposable.
      /// </summary>
      public void Dispose()
      {
         Release(true);

         // Take yourself of the finalization queue to prevent finalization code for this object
         // from executing a second time.
         GC.SuppressFinalize(this);
      }


      /// <summary>
      /// Dispose all the resources.
      /// </summary>
      /// <param name="disposing">Whether the call originates from Dispose</param>
      protected virtual void Release(bool disposing)
      {
         if (!this.m_disposed)
         {
            try
            {
               if (m_renderer != null)
               {
                  if (Marshal.IsComObject(m_renderer)) Marshal.ReleaseComObject(m_renderer);
                  m_renderer = null;
               }
            }
            finally
            {
               this.m_disposed = true;
            }
         }
      }
   }
}
