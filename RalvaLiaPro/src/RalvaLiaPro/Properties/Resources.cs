using System;
using System.Drawing;
using System.IO;

namespace RalvaLiaPro.Properties
{
	/// <summary>
	/// The program's images and sounds. The images are blank placeholders; the short beep is a
	/// 0.1 s 880 Hz tone, made as an 8 kHz 8-bit mono WAV.
	/// </summary>
	internal static class Resources
	{
		private static Bitmap streaming, streamingDisconnect;

		internal static Bitmap Streaming
		{
			get { return streaming ?? (streaming = new Bitmap(16, 16)); }
		}

		internal static Bitmap StreamingDisconnect
		{
			get { return streamingDisconnect ?? (streamingDisconnect = new Bitmap(16, 16)); }
		}

		internal static Stream ShortBeep
		{
			get
			{
				const int rate = 8000, samples = 800;
				MemoryStream ms = new MemoryStream();
				BinaryWriter w = new BinaryWriter(ms);
				w.Write(new char[] { 'R', 'I', 'F', 'F' });
				w.Write(36 + samples);
				w.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
				w.Write(16);
				w.Write((short)1);	// PCM
				w.Write((short)1);	// mono
				w.Write(rate);
				w.Write(rate);	// bytes per second
				w.Write((short)1);	// block align
				w.Write((short)8);	// bits per sample
				w.Write(new char[] { 'd', 'a', 't', 'a' });
				w.Write(samples);
				for (int i = 0; i < samples; i++)
					w.Write((byte)(128 + 60 * Math.Sin(2 * Math.PI * 880 * i / rate)));
				w.Flush();
				ms.Position = 0;
				return ms;
			}
		}
	}
}
