using System;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// The format of PCM sound data, named as the fields of WAVEFORMATEX.
	/// </summary>
	public struct WaveFormat
	{
		public ushort nChannels;
		public uint nSamplesPerSec;
		public ushort wBitsPerSample;

		public WaveFormat(ushort channels, uint samplesPerSec, ushort bitsPerSample)
		{
			nChannels = channels;
			nSamplesPerSec = samplesPerSec;
			wBitsPerSample = bitsPerSample;
		}
	}

	/// <summary>
	/// A decoded PCM sound: its format, its interleaved little-endian samples, and MaxVal, the
	/// largest absolute sample (at least 1), to which WaveView scales the waveform's height.
	/// </summary>
	public class WaveData
	{
		private WaveFormat m_Format;
		private byte[] m_PCMData;
		private int m_MaxVal = 1;

		public WaveData(WaveFormat format, byte[] pcmData)
		{
			m_Format = format;
			m_PCMData = pcmData;

			// Samples are read as WaveView reads them: two bytes as a signed short, one as its byte less 128.
			int bytesPerSample = format.wBitsPerSample / 8;
			for (long p = 0; p + bytesPerSample <= pcmData.Length; p += bytesPerSample)
			{
				int sample = (bytesPerSample == 2) ? (short)(pcmData[p] | (pcmData[p + 1] << 8)) : pcmData[p] - 128;
				m_MaxVal = Math.Max(m_MaxVal, Math.Abs(sample));
			}
		}

		public WaveFormat Format
		{
			get { return m_Format; }
		}

		public byte[] PCMData
		{
			get { return m_PCMData; }
		}

		public int MaxVal
		{
			get { return m_MaxVal; }
		}
	}
}
