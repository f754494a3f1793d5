/*
 * Computes a CRC-32 over byte arrays using a 256-entry table that is built on first use.
 * prepend_crc and unprepend_crc are inverses. The first writes the four checksum bytes ahead of
 * the payload. The second reads them back, strips them and recomputes the checksum over the rest
 * to compare. The string overloads convert through ASCII on both sides.
 */
using System;

namespace aldeTor.Helpers
{
	public class DataHelpers
	{
		static uint[] crc_table;
		static void make_crc_table()
		{
			crc_table = new uint[256];

			uint c;
			for (int n = 0; n < 256; n++)
			{
				c = (uint)n;
				// Each entry is the byte index pushed through eight rounds of the reflected
				// polynomial, so update_crc can consume a whole byte per table lookup.
				for (int k = 0; k < 8; k++)
				{
					if ((c & 1) > 0)
					{
						c = 0xEDB88320U ^ (c >> 1);
					}
					else
					{
						c = c >> 1;
					}
				}
				crc_table[n] = c;
			}
		}

		public static uint update_crc(uint crc, ref byte[] data, int start, int len)
		{
			uint c = crc;
			int n;
			int e = start + len;

			// crc reaches the table only through here, so it is built once and then reused.
			if (crc_table == null)
			{
				make_crc_table();
			}

			for (n = start; n < e; ++n)
			{
				c = crc_table[(c ^ data[n]) & 0xFF] ^ (c >> 8);
			}

			return c;
		}

		public static uint crc(ref byte[] data)
		{
			// The running value starts as all ones and is inverted at the end.
			return update_crc(0xFFFFFFFFU, ref data, 0, data.GetLength(0)) ^ 0xFFFFFFFFU;
		}

		public static bool prepend_crc(ref byte[] data)
		{
			if (data == null)
			{
				return false;
			}

			// Get CRC.
			uint new_crc = crc(ref data);
			// BitConverter uses the machine's byte order, and unprepend_crc reads the value back
			// with the same converter.
			byte[] crc_data = BitConverter.GetBytes(new_crc);

			// Get data lengths
			int crc_data_len = crc_data.GetLength(0);
			int data_len = data.GetLength(0);

			// Create array, copy both in
			byte[] tmp = new byte[data_len + crc_data_len];
			crc_data.CopyTo(tmp, 0);
			data.CopyTo(tmp, crc_data_len);

			// Make the tmp array our data array.
			data = tmp;

			return true;
		}

		public static bool prepend_crc(string text, out byte[] data)
		{
			data = System.Text.Encoding.ASCII.GetBytes(text);

			return prepend_crc(ref data);
		}

		public static bool unprepend_crc(ref byte[] data)
		{
			// sanity check
			if ((data == null) || (data.GetLength(0) <= 4))
			{
				return false;
			}

			bool crc_passed = true;

			// Remove crc from data.
			byte[] tmp = data;

			int crc_len = sizeof(uint);

			// Get data lengths
			int data_len = tmp.GetLength(0) - crc_len;

			// Get crc from data
			uint old_crc = BitConverter.ToUInt32(tmp, 0);

			// Remove crc bytes
			data = new byte[data_len];
			// data is replaced with the stripped payload before the check, so callers hold the
			// payload even when false is returned.
			for (int i = 0; i < data_len; i++)
			{
				data[i] = tmp[i + crc_len];
			}

			// check crc
			uint new_crc = crc(ref data);
			if (new_crc != old_crc)
			{
				crc_passed = false;
			}

			return crc_passed;
		}

		public static bool unprepend_crc(ref byte[] data, out string text)
		{
			text = "";

			bool crc_passed = unprepend_crc(ref data);
			if (crc_passed)
			{
				text = System.Text.Encoding.ASCII.GetString(data);
			}

			return crc_passed;
		}
	}
}
