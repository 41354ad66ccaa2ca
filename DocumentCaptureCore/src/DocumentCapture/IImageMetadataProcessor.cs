/*
 * Contract for a step that handles one image file, returning nothing.
 */
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
	public interface IImageMetadataProcessor
	{
		void Process(IImageFile file);
	}
}
