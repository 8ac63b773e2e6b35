using System.Drawing;

namespace PAT.Common.Ultility
{
    public static class Ultility
    {
        /// <summary>A plain square icon for a module, coloured from its name.</summary>
        public static Image GetModuleImage(string name)
        {
            Bitmap image = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.FromArgb(unchecked((int)0xFF000000) | (name.GetHashCode() & 0x7F7F7F)));
            }
            return image;
        }
    }
}
