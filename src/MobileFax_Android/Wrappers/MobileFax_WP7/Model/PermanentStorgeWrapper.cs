/*
 * Keeps the app's settings as JSON, encrypted by CryptologyWrapper, in one isolated-storage file.
 * Save writes that file, Load reads it back into Settings, and Delete removes it. Storage errors
 * are swallowed, so callers learn of a failure only through Load's return value.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using MobileFax_WCF.Models;
using MobileFax_General.Wrappers;
using Newtonsoft.Json;

namespace MobileFax_Android.Wrappers.MobileFax_WP7.Model
{
    public class PermanentStorgeWrapper
    {
        public PermanentStorageModel Settings = new PermanentStorageModel();

        public void Save()
        {
			// Serialization and encryption run outside the try, so their exceptions reach the
			// caller, while file errors are ignored.
			String jsonString = CryptologyWrapper.Encrypt(JsonConvert.SerializeObject(Settings));

			try {
				IsolatedStorageFile oFile = IsolatedStorageFile.GetUserStoreForApplication ();
				using (IsolatedStorageFileStream oStream = oFile.CreateFile ("MobileFaxAndroid_Settings")) {
					byte[] buffer = CryptologyWrapper.StrToByteArray (jsonString);
					oStream.Write (buffer, 0, buffer.Length);
					oStream.Close ();
				}
				oFile.Close ();
			} catch (Exception) {

			}
        }

		/// <summary>
		/// Returns true only if the file is read, decrypted and deserialized, and it has both a
		/// user email and a password. Settings is still replaced by whatever deserialized, even
		/// when the result is false.
		/// </summary>
		public Boolean Load()
		{
			Boolean ret = false;
			try 
			{
				IsolatedStorageFile oFile = IsolatedStorageFile.GetUserStoreForApplication();
				using (IsolatedStorageFileStream oStream = oFile.OpenFile("MobileFaxAndroid_Settings", FileMode.Open))
				{
					byte[] buffer = new byte[oStream.Length];
					oStream.Read(buffer, 0, (int)oStream.Length);

					var myUTF8 = new System.Text.UTF8Encoding();
					String json = myUTF8.GetString(buffer);
					String readJson = CryptologyWrapper.Decrypt(json);
					Settings = JsonConvert.DeserializeObject<PermanentStorageModel>(readJson);
					if ((Settings != null) && (Settings.User.Email != null) && (Settings.User.Password != null))
					{
						ret = true;
					}
				}
				oFile.Close();
			}
			catch (Exception)
			{
				
			}
			return ret;
		}

		public void Delete()
		{
			try
			{
				IsolatedStorageFile oFile = IsolatedStorageFile.GetUserStoreForApplication();
				oFile.DeleteFile("MobileFaxAndroid_Settings");
			}
			catch (Exception)
			{

			}
		}
    }
}
