// Stand-in for the SolidWorks add-in helper library SolidWorksTools: writes a bitmap resource of the add-in's
// assembly to a file the host can load; a resource that the assembly lacks becomes a blank placeholder bitmap.
namespace SolidWorksTools.File
{
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Reflection;

	public class BitmapHandler
	{
		public string CreateFileFromResourceBitmap(string fileName, Assembly asm)
		{
			string path = Path.Combine(Path.GetTempPath(), fileName);
			using (Stream res = asm.GetManifestResourceStream(fileName))
			{
				if (res != null)
				{
					using (FileStream file = System.IO.File.Create(path))
					{
						res.CopyTo(file);
					}
					return path;
				}
			}
			using (Bitmap blank = new Bitmap(16, 16))
			{
				blank.Save(path, ImageFormat.Png);
			}
			return path;
		}
	}
}
