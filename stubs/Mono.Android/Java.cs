// Stand-in for Xamarin's Mono.Android: the Java and device types that the app calls (files,
// URIs, ids, log, build, external storage, content providers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}
	}

	public class RuntimeException : Exception
	{
		public RuntimeException(string message) : base(message)
		{
		}
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}

	public class File : Java.Lang.Object
	{
		public const char SeparatorChar = '/';
		public string Path { get; private set; }

		public File(string path)
		{
			Path = path;
		}

		public File ParentFile
		{
			get { return new File(System.IO.Path.GetDirectoryName(Path)); }
		}

		public bool Exists()
		{
			return System.IO.File.Exists(Path) || Directory.Exists(Path);
		}

		public bool Mkdirs()
		{
			if (Exists())
				return false;
			try
			{
				Directory.CreateDirectory(Path);
			}
			catch (System.IO.IOException)
			{
				return false;
			}
			return true;
		}

		public bool CreateNewFile()
		{
			if (Exists())
				return false;
			try
			{
				System.IO.File.Create(Path).Dispose();
			}
			catch (System.Exception e)
			{
				throw new IOException(e.Message);
			}
			return true;
		}

		public override string ToString()
		{
			return Path;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly System.Uri _uri;

		private Uri(string uri)
		{
			_uri = new System.Uri(uri);
		}

		/// <summary>
		/// A string that System.Uri cannot parse, such as a relative path, throws
		/// UriFormatException here, while Android's Uri.Parse accepts any string without checking
		/// it.
		/// </summary>
		public static Uri Parse(string uri)
		{
			return new Uri(uri);
		}

		public static Uri FromFile(Java.IO.File file)
		{
			return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);
		}

		public string Scheme
		{
			get { return _uri.Scheme; }
		}

		public string Path
		{
			get { return System.Uri.UnescapeDataString(_uri.AbsolutePath); }
		}

		public override string ToString()
		{
			return _uri.OriginalString;
		}
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	public enum BuildVersionCodes
	{
		GingerbreadMr1 = 10
	}

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Fixed at API level 10 in this stub; on Android it is the level of the running
			/// device.
			/// </summary>
			public static BuildVersionCodes SdkInt = BuildVersionCodes.GingerbreadMr1;
		}
	}

	/// <summary>
	/// External storage is a folder of this machine: ANDROID_EXTERNAL_STORAGE, else "sdcard" in
	/// the temporary folder. It is mounted unless ANDROID_EXTERNAL_STORAGE_STATE names another state.
	/// </summary>
	public static class Environment
	{
		public const string MediaMounted = "mounted";

		public static string ExternalStorageState
		{
			get { return System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE_STATE") ?? MediaMounted; }
		}

		public static Java.IO.File ExternalStorageDirectory
		{
			get
			{
				var path = System.Environment.GetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard");
				Directory.CreateDirectory(path);
				return new Java.IO.File(path);
			}
		}
	}
}

namespace Android.Util
{
	public static class Log
	{
		/// <summary>
		/// Writes the line to standard error and returns 0, where Android returns the number of
		/// bytes written to the log.
		/// </summary>
		public static int Info(string tag, string message)
		{
			Console.Error.WriteLine("I/" + tag + ": " + message);
			return 0;
		}
	}
}

namespace Android.Telephony
{
	public class TelephonyManager : Java.Lang.Object
	{
		/// <summary>
		/// A 15 digit id that stays the same on this machine, as an IMEI does on a phone.
		/// </summary>
		public string DeviceId
		{
			get { return (BitConverter.ToUInt64(Android.Provider.Settings.MachineHash(), 8) % 1000000000000000UL).ToString("D15"); }
		}
	}
}

namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();
		string GetString(int columnIndex);
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		internal static byte[] MachineHash()
		{
			return SHA256.HashData(Encoding.UTF8.GetBytes(System.Environment.MachineName));
		}

		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>
			/// The resolver is ignored and only AndroidId has a value, the first 8 bytes of the
			/// machine-name hash as lowercase hex; Android looks each name up through the resolver.
			/// </summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? Convert.ToHexString(MachineHash(), 0, 8).ToLowerInvariant() : null;
			}
		}
	}

	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				public static readonly Android.Net.Uri ExternalContentUri = Android.Net.Uri.Parse("content://media/external/images/media");
			}

			public static class ImageColumns
			{
				public const string Data = "_data";
			}
		}
	}

	public static class Contacts
	{
		public static class Phones
		{
			public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse("content://contacts/phones");
		}
	}

	/// <summary>
	/// The rows of the host's content providers, by their content URI.
	/// </summary>
	internal static class Providers
	{
		private static readonly Dictionary<string, Dictionary<string, string>> Rows = new Dictionary<string, Dictionary<string, string>>();

		internal static Android.Net.Uri Insert(Android.Net.Uri table, string column, string value)
		{
			lock (Rows)
			{
				var uri = table + "/" + (Rows.Count + 1);
				Rows[uri] = new Dictionary<string, string> { { column, value } };
				return Android.Net.Uri.Parse(uri);
			}
		}

		internal static Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection)
		{
			lock (Rows)
			{
				Dictionary<string, string> row;
				Rows.TryGetValue(uri.ToString(), out row);
				return new Cursor(row, projection);
			}
		}

		private class Cursor : Android.Database.ICursor
		{
			private readonly Dictionary<string, string> _row;
			private readonly string[] _projection;

			public Cursor(Dictionary<string, string> row, string[] projection)
			{
				_row = row;
				_projection = projection;
			}

			public bool MoveToFirst()
			{
				return _row != null;
			}

			public string GetString(int columnIndex)
			{
				string value;
				_row.TryGetValue(_projection[columnIndex], out value);
				return value;
			}
		}
	}
}
