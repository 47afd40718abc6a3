/*
 * Keeps the target URL, ID and password in static fields, loading and saving them as key=value
 * lines in an INI file beside the executable. read sets defaults first, so a missing file or a
 * missing key leaves the default value.
 */
using System.IO;
using System.Windows.Forms;

namespace SpickyUploader
{
	// URL、ID、パスワードをプログラムと同じフォルダのINIファイルに保存する
	public class IniFileIO
	{
		public static string url;
		public static string id;
		public static string password;

		private static string fileName = Path.Combine(Application.StartupPath, "SpickyUploader.ini");

		public static void read()
		{
			url = "http://www.example.com/modules/spicky/";
			id = "";
			password = "";
			if(!File.Exists(fileName))
			{
				return;
			}
			foreach(string line in File.ReadAllLines(fileName))
			{
				int i = line.IndexOf('=');
				if(i < 0)
				{
					continue;
				}
				// Only the first '=' splits the line and the value is not trimmed, so
				// "password=p=w" gives "p=w".
				string value = line.Substring(i + 1);
				// Lines without '=' and unknown keys are skipped; this includes the section
				// header.
				switch(line.Substring(0, i).Trim())
				{
					case "url": url = value; break;
					case "id": id = value; break;
					case "password": password = value; break;
				}
			}
		}

		public static void write()
		{
			// Rewrites the whole file with the current static values.
			File.WriteAllLines(fileName, new string[] { "[SpickyUploader]", "url=" + url, "id=" + id, "password=" + password });
		}
	}
}
