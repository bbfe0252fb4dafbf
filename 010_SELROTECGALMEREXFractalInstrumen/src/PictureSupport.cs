using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// The pictures of a measurement result: one dictionary of file name to bitmap per reading.
	/// </summary>
	public static class PictureSupport
	{
		/// <summary>
		/// Disposes the bitmaps of one reading and empties its dictionary.
		/// </summary>
		public static void Dispose(Dictionary<string, Bitmap> pictures)
		{
			if (pictures == null)
				return;
			foreach (Bitmap bitmap in pictures.Values)
				bitmap.Dispose();
			pictures.Clear();
		}

		public static void Dispose(Dictionary<string, Bitmap>[] pictures)
		{
			foreach (Dictionary<string, Bitmap> reading in pictures)
				Dispose(reading);
		}

		/// <summary>
		/// Saves every bitmap as PNG under its file name in the directory.
		/// </summary>
		public static void Commit(string directory, Dictionary<string, Bitmap>[] pictures)
		{
			foreach (Dictionary<string, Bitmap> reading in pictures)
				foreach (KeyValuePair<string, Bitmap> picture in reading)
					picture.Value.Save(Path.Combine(directory, picture.Key), ImageFormat.Png);
		}
	}

	/// <summary>
	/// Builds EXIF properties for the pictures the instruments take.
	/// </summary>
	public static class ExifPropertyEditor
	{
		/// <summary>
		/// An ASCII property (EXIF type 2, zero-terminated) with the given tag id.
		/// </summary>
		public static PropertyItem CreatePropertyItem(int id, string value)
		{
			// PropertyItem has no public constructor.
			PropertyItem item = (PropertyItem)System.Activator.CreateInstance(typeof(PropertyItem), true);
			byte[] bytes = Encoding.ASCII.GetBytes((value ?? string.Empty) + "\0");
			item.Id = id;
			item.Type = 2;
			item.Len = bytes.Length;
			item.Value = bytes;
			return item;
		}
	}
}
