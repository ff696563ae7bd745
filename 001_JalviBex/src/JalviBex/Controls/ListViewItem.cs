using System.Drawing;

namespace JalviBex.Controls
{
   /// <summary>
   /// Simple generic item for storing information used to
   /// draw icons and text.
   /// </summary>
   public class ListViewItem
   {
      private bool m_enabled = true;
      private string m_text1;
      private string m_text2;
      private Bitmap m_image;
      private int m_id;


      /// <summary>
      /// Whether item is enabled or grey
      /// </summary>
      public bool Enabled
      {
         get { return m_enabled; }
         set { m_enabled = value; }
      }


      /// <summary>
      /// First text line.
      /// </summary>
      public string Text1
      {
         get
         {
            return m_text1;
         }
         set
         {
            m_text1 = value;
         }
      }

      /// <summary>
      /// Second text line.
      /// </summary>
      public string Text2
      {
         get
         {
            return m_text2;
         }
         set
         {
            m_text2 = value;
         }
      }

      /// <summary>
      /// Image used by the item.
      /// </summary>

      public Bitmap Image
      {
         get
         {
            return m_image;
         }
         set
         {
            m_image = value;
         }
      }

      /// <summary>
      /// Unique id of the item.
      /// </summary>
      public int Id
      {
         get
         {
            return m_id;
         }
         set
         {
            m_id = value;
         }
      }

      /// <summary>
      /// Constructor. Creates new item.
      /// </summary>
      /// <param name="id">Item id</param>
      /// <param name="img">Item image</param>
      /// <param name="txt1">First text line</param>
      /// <param name="txt2">Second text line</param>
      public ListViewItem(int id, Bitmap img, string txt1, string txt2)
      {
         m_id = id;
         m_image = img;
         m_text1 = txt1;
         m_text2 = txt2;
      }

      /// <summary>
      /// Creates empty item.
      /// </summary>
      private ListViewItem() { }
   }
}
