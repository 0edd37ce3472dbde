/*
 * Disposable image source that reports frame size and stride and fills supplied buffers.
 */
using System;

namespace SharpVision.Capture
{
	public interface ICaptureSource : IDisposable
	{
		ImageBuffer GetImage(ImageBuffer image);
		int Width { get; }
		int Height { get; }
		int Stride { get; }
	}
}
