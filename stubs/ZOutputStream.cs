// Stand-in for the outside ComponentAce zlib ZOutputStream, which no registry serves: only what
// CNETPInternal calls. What is written to it is deflated (with a level) or inflated (without one)
// in zlib format by SharpZipLib's Deflater and Inflater, and the result goes to the stream.
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream
    {
        private Stream m_out;
        private Deflater m_deflater;
        private Inflater m_inflater;
        private byte[] m_chunk = new byte[4096];

        public ZOutputStream(Stream output)
        {
            m_out = output;
            m_inflater = new Inflater();
        }

        public ZOutputStream(Stream output, int level)
        {
            m_out = output;
            m_deflater = new Deflater(level);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            int n;
            if (m_deflater != null)
            {
                m_deflater.SetInput(buffer, offset, count);
                while (!m_deflater.IsNeedingInput)
                    m_out.Write(m_chunk, 0, m_deflater.Deflate(m_chunk));
                return;
            }
            m_inflater.SetInput(buffer, offset, count);
            while ((n = m_inflater.Inflate(m_chunk)) > 0)
                m_out.Write(m_chunk, 0, n);
        }

        // writes what the deflater still holds; the inflater has written all it can already
        public void finish()
        {
            if (m_deflater == null)
                return;
            m_deflater.Finish();
            while (!m_deflater.IsFinished)
                m_out.Write(m_chunk, 0, m_deflater.Deflate(m_chunk));
        }

        public void end()
        {
            m_deflater = null;
            m_inflater = null;
        }
    }
}
