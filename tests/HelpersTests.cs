/*
 * Checks the CRC framing and the key/value parser against fixed inputs, asserting the success
 * flags and the exact strings and counts they return.
 */
using System.Collections.Generic;
using aldeTor.Helpers;
using Xunit;

namespace tests
{
	public class HelpersTests
	{
		[Fact]
		public void CrcWrapsTextAndCatchesDamage()
		{
			byte[] data;
			Assert.True(DataHelpers.prepend_crc("sfx_volume = 7\n", out data));

			byte[] good = (byte[])data.Clone();
			string text;
			Assert.True(DataHelpers.unprepend_crc(ref good, out text));
			Assert.Equal("sfx_volume = 7\n", text);

			// the standard CRC-32 check value
			byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
			Assert.Equal(0xCBF43926u, DataHelpers.crc(ref check));

			// Flipping one bit near the end must make the check fail, and the text then comes back
			// empty rather than partly decoded.
			data[data.Length - 2] ^= 1;
			Assert.False(DataHelpers.unprepend_crc(ref data, out text));
			Assert.Equal("", text);
		}

		[Fact]
		public void KeyValueTextSkipsCommentsAndJoinsLines()
		{
			Dictionary<string, string> kv = null;
			// Only name, long and nl are kept: both comment forms and the blank line are skipped,
			// novalue without a separator adds nothing, a trailing backslash joins the next line
			// with a newline, \n becomes a newline, and the later name wins.
			string text = "# comment\n/ comment too\nname = a = b\n\nlong = one \\\ntwo\nnl = x\\ny\nname = last\nnovalue\n";
			Assert.True(FileHelpers.ParseKeyValuePairs(text, "=", ref kv));
			Assert.Equal(3, kv.Count);
			Assert.Equal("last", kv["name"]);
			Assert.Equal("one \ntwo", kv["long"]);
			Assert.Equal("x\ny", kv["nl"]);
		}
	}
}
