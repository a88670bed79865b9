// Stand-in for PowerPoint's COM interop (Microsoft.Office.Interop.PowerPoint, Microsoft.Office.Core.MsoTriState):
// Open reads the .pptx package and counts its slides; Export writes a blank placeholder PNG, since no
// slide renderer is rebuilt here.
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Core
{
	public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
}

namespace Microsoft.Office.Interop.PowerPoint
{
	using Microsoft.Office.Core;

	public class Application { public Presentations Presentations { get; } = new(); }

	public class Presentations
	{
		public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
		{
			using var zip = ZipFile.OpenRead(FileName);
			return new Presentation(zip.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$")));
		}
	}

	public class Presentation
	{
		internal Presentation(int count) => Slides = new Slides(count);
		public Slides Slides { get; }
		public void Close() { }
	}

	public class Slides
	{
		internal Slides(int count) => Count = count;
		public int Count { get; }
		public Slide this[int index] => index >= 1 && index <= Count ? new Slide() : throw new ArgumentOutOfRangeException(nameof(index));
	}

	public class Slide
	{
		// A 1x1 white PNG.
		static readonly byte[] Blank = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC");
		public void Export(string FileName, string FilterName) => File.WriteAllBytes(FileName, Blank);
	}
}
