using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace aldeTor.Helpers
{
	public class FileHelpers
	{
		// returns true if it is a directory
		public static bool IsDir(string filename)
		{
			if (Directory.Exists(filename))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Copies only top-level files, not subdirectories; a failed copy stops the rest without
		/// notice and the result is always true.
		/// </summary>
		public static bool CopyDir(string src, string dst)
		{
			try
			{
				string[] files = Directory.GetFiles(src);

				foreach (string s in files)
				{
					// Use static Path methods to extract only the file name from the path.
					var fileName = Path.GetFileName(s);
					// File.Copy here does not overwrite, so an existing target throws and ends the
					// loop.
					var destFile = dst + "/" + fileName;

					File.Copy(s, destFile);
				}
			}
			catch
			{
			}

			return true;
		}

		/// <summary>
		/// Returns the first line whose key matches exactly, case-sensitive; value stays empty when
		/// no line matches.
		/// </summary>
		static public bool GetKeyValue(string filename, string separator, string key, out string value)
		{
			value = "";

			if (IsDir(filename))
			{
				return false;
			}

			string[] sep = { separator };

			StreamReader file = File.OpenText(filename);

			string line;
			while ((line = file.ReadLine()) != null)
			{
				line = line.Trim();

				if (line.Length < 1)
				{
					continue;
				}

				// Lines starting with # or / are comments.
				if (line[0] == '#')
				{
					continue;
				}

				if (line[0] == '/')
				{
					continue;
				}

				// Without a split limit, a value that itself contains the separator is cut at its
				// first occurrence.
				string[] components = line.Split(sep, StringSplitOptions.None);
				if (components.GetLength(0) < 2)
				{
					continue;
				}

				string k = components[0].Trim();
				if (k.Length < 1)
				{
					continue;
				}

				if (k.Equals(key))
				{
					value = components[1].Trim();
					file.Close();
					return true;
				}
			}

			file.Close();

			return false;
		}

		/// <summary>
		/// Later duplicate keys overwrite earlier ones; an existing dictionary is added to, not
		/// cleared.
		/// </summary>
		static public bool ParseKeyValuePairs(string text, string separator, ref Dictionary<string, string> dictionary)
		{
			char[] linecont_sep = { '\\' };
			string[] newline_sep = { "\n" };
			string[] sep = { separator };

			// sanity check
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			// sanity check the dictionary
			if (dictionary == null)
			{
				dictionary = new Dictionary<string, string>();
			}

			// split the text into an array of lines
			string[] lines = text.Split(newline_sep, StringSplitOptions.None);

			// count the number of lines
			int linecount = lines.GetLength(0);

			// for each line
			for (int i = 0; i < linecount; ++i)
			{
				// get current line
				string line = lines[i];

				// trim whitespace at ends of string
				line = line.Trim();

				if (line.Length < 1)
				{
					continue;
				}

				if (line[0] == '#')
				{
					continue;
				}

				if (line[0] == '/')
				{
					continue;
				}

				// look for line continuation
				// (ie. line ending with backslash)
				while (line.EndsWith("\\"))
				{
					// remove the backslash
					line = line.TrimEnd(linecont_sep);

					// append a newline
					line += "\n";

					// concatenate the next line to this one
					++i;
					if (i >= linecount)
					{
						break;
					}
					string nextline = lines[i];
					if (nextline == null)
					{
						break;
					}
					line += nextline.TrimEnd();
				}

				// split into key and value
				// print `xxx = 5` --> `print`, `xxx = 5`
				string[] components = line.Split(sep, 2, StringSplitOptions.None);
				if (components.GetLength(0) < 2)
				{
					continue;
				}

				// get key and value
				string key = components[0].Trim();
				if (key.Length < 1)
				{
					continue;
				}

				string value = components[1].Trim();
				// A literal \n inside a value becomes a real newline.
				value = value.Replace("\\n", "\n");

				// save key and value
				dictionary[key] = value;
			}

			// return success
			return true;
		}

		static public bool LoadKeyValuePairs(string filename, string separator, ref Dictionary<string, string> dictionary)
		{
			if (!File.Exists(filename))
			{
				return false;
			}

			if (IsDir(filename))
			{
				return false;
			}

			if (dictionary == null)
			{
				dictionary = new Dictionary<string, string>();
			}

			string text;
			// Files named *.u16.txt are read as UTF-16; all others use File.ReadAllText.
			if (filename.EndsWith(".u16.txt"))
			{
				try
				{
					text = ReadAllTextUTF16(filename);
				}
				catch
				{
					return false;
				}
			}
			else
			{
				try
				{
					text = File.ReadAllText(filename);
				}
				catch
				{
					return false;
				}
			}

			return ParseKeyValuePairs(text, separator, ref dictionary);
		}

		/// <summary>
		/// Loads the file and writes each key/value into the object's members by name.
		/// </summary>
		public static bool LoadKeyValuePairs(string filename, string separator, object obj)
		{
			Dictionary<string, string> dictionary = null;

			if (!LoadKeyValuePairs(filename, separator, ref dictionary))
			{
				return false;
			}

			return ObjHelpers.KeyValuePairsToObjFields(dictionary, obj);
		}

		// this handles UTF16 files with Win32 newlines ("\r\n")
		public static string ReadAllTextUTF16(string filename)
		{
			string filetext = "";

			if (!File.Exists(filename))
			{
				return filetext;
			}
			if (IsDir(filename))
			{
				return filetext;
			}

			try
			{
				StreamReader file = new StreamReader(filename, Encoding.Unicode);
				filetext += file.ReadToEnd();
				file.Close();
			}
			catch
			{
				return filetext;
			}

			return filetext;
		}
	}
}
