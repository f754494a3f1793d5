using System;
using System.Text;
using System.IO;

#if PS3
using Sce.PlayStation.Core;
#endif

namespace aldeTor.Helpers
{
	// This is such a weak algorithm that I cannot even consider it encryption.
	// But it should still be somewhat usefull to hide files from the player
	// or deter tampering or hacking
    public class EncryptionHelpers
    {
		public static bool XorBytes(string key, byte[] input, out byte[] output, bool add_checksum, bool check_checksum)
		{
			output = null;
			if ((key == null) || (input == null)) {
				return false;
			}

			byte[] keyBytes = Encoding.ASCII.GetBytes(key);
			int cbKeyBytes = keyBytes.GetLength(0);
			int cbInput = input.GetLength(0);

			if (check_checksum) {
				cbInput -= 2;
			}
			if (cbInput <= 0) {
				return false;
			}

			int cbOutput = cbInput;
			if (add_checksum) {
				cbOutput += 2;
			}
			output = new byte[cbOutput];

			byte[] cksum = new byte[2];
			byte[] check = new byte[2];
			for (int inputIndex = 0, keyIndex = 0; inputIndex < cbInput; inputIndex++)
			{
				output[inputIndex] = (byte)((input[inputIndex]) ^ (keyBytes[keyIndex]));

				if (add_checksum) {
					cksum[inputIndex % 2] ^= input[inputIndex];
				}

				if (check_checksum) {
					check[inputIndex % 2] ^= output[inputIndex];
				}

				keyIndex = (keyIndex + 1) % cbKeyBytes;
			}

			if (check_checksum) {
				if ((input[cbInput] != check[0]) || (input[cbInput+1] != check[1])) {
					return false;
				}
			}
			if (add_checksum) {
				output[cbInput] = cksum[0];
				output[cbInput+1] = cksum[1];
			}

			return true;
		}

		public static bool XorBytes(string key, byte[] input, out string output, bool add_checksum, bool check_checksum)
		{
			output = "";

			byte[] input_array;
			bool ret = XorBytes(key, input, out input_array, add_checksum, check_checksum);
			if (ret == true) {
				output = Encoding.ASCII.GetString(input_array);
			}
			
			return ret;
		}

		public static bool XorBytes(string key, string input, out byte[] output, bool add_checksum, bool check_checksum)
		{
			byte[] input_array = Encoding.ASCII.GetBytes(input);
			return XorBytes(key, input_array, out output, add_checksum, check_checksum);
		}

		public static bool XorBytes(string key, string input, out string output, bool add_checksum, bool check_checksum)
		{
			output = "";

			byte[] input_array = Encoding.ASCII.GetBytes(input);
			byte[] output_array;
			bool ret = XorBytes(key, input_array, out output_array, add_checksum, check_checksum);
			if (ret == true) {
				output = Encoding.ASCII.GetString(output_array);
			}
			
			return ret;
		}

		public static void XorDir(string key, string src, string dst, bool recurse)
		{
			try {
				System.IO.Directory.CreateDirectory(dst);
			}
			catch {
			}

			// get a list of all files in this directory
			string name;
			try {
				string[] file_list = System.IO.Directory.GetFiles(src);
				foreach (var filename in file_list)
				{
					name = System.IO.Path.GetFileName(filename);
					XorFile(key, filename, dst + "/" + name);
				}
			}
			catch {
			}

			// if we don't recurse, don't bother getting the sub-directories
			if (recurse == false) {
				return;
			}

			// get a list of all subdirectories
			string[] dir_list;
			try {
				dir_list = System.IO.Directory.GetDirectories(src);
				foreach (var dir in dir_list)
				{
					name = System.IO.Path.GetFileName(dir);
					name = dst + "/" + name;
					try {
						System.IO.Directory.CreateDirectory(name);
					}
					catch {
					}
					XorDir(key, dir, name, recurse);
				}
			}
			catch {
			}
		}

		public static void XorDir(string key, string src, string dst, bool recurse, FileOperationTickCallback dir_tick_cb, FileOperationTickCallback file_tick_cb)
		{
			try {
				System.IO.Directory.CreateDirectory(dst);
			}
			catch {
			}

			// give feeback
			if (dir_tick_cb != null) {
				dir_tick_cb();
			}

			// get a list of all files in this directory
			string name;
			try {
				string[] file_list = System.IO.Directory.GetFiles(src);
				foreach (var filename in file_list)
				{
					name = System.IO.Path.GetFileName(filename);
					XorFile(key, filename, dst + "/" + name);
					if (file_tick_cb != null) {
						file_tick_cb();
					}
				}
			}
			catch {
			}

			// if we don't recurse, don't bother getting the sub-directories
			if (recurse == false) {
				return;
			}

			// get a list of all subdirectories
			string[] dir_list;
			try {
				dir_list = System.IO.Directory.GetDirectories(src);
				foreach (var dir in dir_list)
				{
					name = System.IO.Path.GetFileName(dir);
					name = dst + "/" + name;
					try {
						System.IO.Directory.CreateDirectory(name);
					}
					catch {
					}
					XorDir(key, dir, name, recurse, dir_tick_cb, file_tick_cb);
				}
			}
			catch {
			}
		}

		public static bool XorFile(string key, string input_file, string output_file)
		{
			if (String.IsNullOrEmpty(key)
			|| String.IsNullOrEmpty(input_file)
			|| String.IsNullOrEmpty(output_file))
			{
				return false;
			}

			byte orig_byte, output_byte;
			byte[] keys = Encoding.ASCII.GetBytes(key);
			int cbKeys = keys.GetLength(0);
			int key_index = 0;

			FileStream input_stream;
			try
			{
				input_stream = new FileStream(input_file, FileMode.Open, FileAccess.Read);
			}
			catch(Exception e)
			{
				Engine.DebugConsoleWriteLine("XorFile: Error opening in file: " + input_file + " : " + e.ToString());
				return false;
			}

			FileStream output_stream;
			try
			{
				output_stream = new FileStream(output_file, FileMode.Create);
			}
			catch(Exception e)
			{
				Engine.DebugConsoleWriteLine("XorFile: Error opening out file: " + output_file + " : " + e.ToString());
				input_stream.Close();
				return false;
			}

			BinaryReader reader = new BinaryReader(input_stream);

			// as files might have different lengths, we won't check the EOF none of the streams
			// like one would do normally
			while (true)
			{
				try
				{
					orig_byte = reader.ReadByte();
				}
				catch
				{
					break;
				}

				output_byte = (byte)(orig_byte ^ keys[key_index]);
				key_index += output_byte + orig_byte;
				key_index = (key_index + 1) % cbKeys;

				output_stream.WriteByte(output_byte);
			}

			input_stream.Close();
			output_stream.Close();

			return true;
		}
    }
}
