// Stand-in for ImageResizer: ResizeSettings read from a query string ("crop=x1,y1,x2,y2"), and an ImageBuilder that crops a file into another.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ImageResizer
{
    public class ResizeSettings
    {
        /// <summary>Crop rectangle as left, top, right, bottom in source pixels; null keeps the whole image.</summary>
        public double[] Crop { get; }

        public ResizeSettings(string queryString)
        {
            foreach (var pair in (queryString ?? string.Empty).TrimStart('?').Split('&'))
            {
                var parts = pair.Split('=');
                if (parts.Length == 2 && parts[0].Trim().Equals("crop", StringComparison.OrdinalIgnoreCase))
                {
                    Crop = parts[1].Trim('(', ')').Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                }
            }
        }
    }

    public class ImageBuilder
    {
        public static ImageBuilder Current { get; } = new ImageBuilder();

        /// <summary>Writes the cropped source to dest, in the format its extension names.</summary>
        public void Build(string source, string dest, ResizeSettings settings)
        {
            using (var image = Image.FromFile(source))
            {
                var area = new Rectangle(0, 0, image.Width, image.Height);
                if (settings.Crop?.Length == 4)
                {
                    var left = (int)Math.Max(0, settings.Crop[0]);
                    var top = (int)Math.Max(0, settings.Crop[1]);
                    area = Rectangle.FromLTRB(left, top, (int)Math.Min(image.Width, settings.Crop[2]), (int)Math.Min(image.Height, settings.Crop[3]));
                }
                using (var bitmap = new Bitmap(area.Width, area.Height))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.DrawImage(image, new Rectangle(0, 0, area.Width, area.Height), area, GraphicsUnit.Pixel);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dest)));
                    bitmap.Save(dest, image.RawFormat);
                }
            }
        }
    }
}
