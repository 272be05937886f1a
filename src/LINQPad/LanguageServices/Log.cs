/*
 * Routes log text and exceptions to whatever handlers subscribe to two static events, and builds a
 * per-user data folder path under local application data. Write calls swallow any exception a
 * handler throws. DevMachine checks once for a marker file in that folder and caches the answer.
 */
using System;
using Path = System.IO.Path;
using File = System.IO.File;
using Environment = System.Environment;


namespace LINQPad.LanguageServices
{
	public class Log
	{
		public Log() { }

		#region Static

		public static string LocalUserDataFolder;
		public static event Action<string> StringWriter;
		public static event Action<Exception> ExceptionWriter;
		static Boolean? devMachine;

		static Log ()
		{
			// Empty handlers keep both events non-null, so Write can invoke them without a null
			// check even when nobody subscribes.
			ExceptionWriter = delegate (Exception exception) { };
			StringWriter = delegate (string str) { };

			LocalUserDataFolder = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData),
				"LINQPad7");
		}

		public static void Write (Exception ex)
		{
			try
			{
				ExceptionWriter (ex);
			}
			catch { }
		}

		public static void Write (string msg)
		{
			try
			{
				StringWriter (msg);
			}
			catch { }
		}

		public static bool DevMachine
		{
			get
			{
				if (!devMachine.HasValue)
					devMachine = File.Exists (Path.Combine (LocalUserDataFolder, "!DevLINQPad7"));

				return devMachine.Value;
			}
		}

		#endregion
	}
}
