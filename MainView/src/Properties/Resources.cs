using System.IO;
using System.Text;

namespace MainView.Properties
{
    /// <summary>
    /// The program's resources. zzip is the sound the automatic live mode plays when it brings a camera to the
    /// front; it is a short silent WAV (placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Stream zzip
        {
            // A new stream is built on every read, so each caller owns its own copy.
            get { return CreateSilentWave(8000, 0.2); }
        }

        /// <summary>
        /// PCM WAV, mono, 8 bit (silence = 128)
        /// </summary>
        private static Stream CreateSilentWave(int sampleRate, double seconds)
        {
            // 8000 Hz × 0.2 s gives 1600 one-byte samples.
            int samples = (int)(sampleRate * seconds);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // 36 header bytes plus the data bytes, e.g. 1636.
            writer.Write(36 + samples);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(sampleRate);
            // The byte rate equals the sample rate because each sample is one mono byte.
            writer.Write(sampleRate);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples);
            for (int i = 0; i < samples; i++)
            {
                writer.Write((byte)128);
            }
            writer.Flush();
            // Rewound so reading starts at the RIFF header.
            stream.Position = 0;
            return stream;
        }
    }
}
