/*
 * Computes an Adler-32 checksum by keeping two running sums modulo 65521, packed into one long.
 * Passing a previous result as adler continues the checksum over more data.
 */
namespace FrameWork
{
	internal sealed class Adler32
	{
		private const int BASE = 65521;

		private const int NMAX = 5552;

		public Adler32()
		{
		}

		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			// A null buffer yields 1, which is the starting value to pass as adler for new data.
			if (buf == null)
				return 1L;

			long s1 = adler & 65535L;
			long s2 = (adler >> 16) & 65535L;

			while (len > 0)
			{
				// sum at most NMAX bytes before taking the modulo
				int chunk = (len < NMAX) ? len : NMAX;
				len -= chunk;

				for (; chunk > 0; chunk--)
				{
					s1 += buf[index++] & 255;
					s2 += s1;
				}

				s1 %= BASE;
				s2 %= BASE;
			}

			return (s2 << 16) | s1;
		}
	}
}
