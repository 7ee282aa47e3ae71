/*
 * Static HTTP client for the fax server. Most calls serialize their parameters to JSON, POST them
 * through GetJsonString and deserialize the reply. Network or parse failures become null, false or
 * a preset error model rather than exceptions. UploadPage instead posts raw JPEG bytes with its
 * parameters in the query string, and CheckSiteIsUp does a plain GET.
 */
using System;
using System.Net;
using System.IO;
using MobileFax_WCF.Models;
using MobileFax_General.Wrappers;
using Newtonsoft.Json;
using MobileFax_Android.Models;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;

namespace MobileFax_Android.Wrappers
{
    public class WebServiceWrapper
    {
		/// <summary>
		/// Returns the response body, or null on any exception. That includes HTTP error statuses,
		/// since WebRequest.GetResponse throws WebException for them. A null payload is sent as a
		/// single space.
		/// </summary>
		private static String GetJsonString (String serverPath, String command, String jsonData)
		{
			try {
				if (jsonData == null) {
					jsonData = " ";
				}
				WebRequest request = WebRequest.Create (serverPath + command);
				request.Method = "POST";
				request.ContentType = "application/json";
		
				Stream dataStream = request.GetRequestStream ();
				byte[] buffer = CryptologyWrapper.StrToByteArray (jsonData);
				dataStream.Write (buffer, 0, buffer.Length);
				dataStream.Close ();

				WebResponse response = request.GetResponse ();
				String ret;
				using (var streamReader = new StreamReader (response.GetResponseStream ())) {
					ret = streamReader.ReadToEnd ();
				}
				response.Close ();
				return ret;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Returns true only when the body is exactly "1"; a body of "1\n" or anything else gives
		/// false.
		/// </summary>
		public static Boolean CheckSiteIsUp(String serverPath)
		{
			try
			{
				WebRequest request = WebRequest.Create(serverPath + "/Site/CheckSiteIsUp");
				request.Method = "GET";
				WebResponse response = request.GetResponse();
				if (response != null)
				{
					response.GetResponseStream();
				}
				String str;
				using (var streamReader = new StreamReader(response.GetResponseStream()))
				{
					str = streamReader.ReadToEnd();
				}
				response.Close();

				switch (str)
				{
					case "1":
						return true;
					default:
						return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public static RemoteUserInfoModel CreateUser(String serverPath, CreateUserParams Params)
		{
			// This preset error result is returned when there is no response or the reply can't be
			// deserialized.
			RemoteUserInfoModel ret =
				new RemoteUserInfoModel()
				{
					Country = null,
					Email = null,
					FirstName = null,
					LastName = null,
					Token = null,
					Error = true,
					Message = "server connection error"
				};

			// The CRC is written onto the caller's Params object before serialization so that it
			// travels in the JSON. It is the encrypted concatenation email+password+first+last
			// name.
			Params.CRC = CryptologyWrapper.Encrypt(Params.Email + Params.Password + Params.FirstName + Params.LastName);
			String json = GetJsonString (serverPath, "/User/CreateUser", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					ret = JsonConvert.DeserializeObject<RemoteUserInfoModel>(json);
				}
			} catch (Exception) {
				
			}
			return ret;
		}

		public static RemoteUserInfoModel ModifyUser(String serverPath, ModifyUserParamas Params)
		{
			RemoteUserInfoModel ret =
				new RemoteUserInfoModel()
				{
					Country = null,
					Email = null,
					FirstName = null,
					LastName = null,
					Token = null,
					Error = true,
					Message = "server connection error"
				};

			String json = GetJsonString (serverPath, "/User/ModifyUser", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					ret = JsonConvert.DeserializeObject<RemoteUserInfoModel> (json);
				}
			} catch (Exception) {
				
			}
			return ret;
		}

		public static RemoteUserInfoModel AquireToken(String serverPath, AquireTokenParams Params)
		{
			RemoteUserInfoModel ret =
				new RemoteUserInfoModel()
				{
					Country = null,
					Email = null,
					FirstName = null,
					LastName = null,
					Token = null,
					Error = true,
					Message = "server connection error"
				};

			Params.CRC = CryptologyWrapper.Encrypt(Params.Email + Params.Password);
			String json = GetJsonString (serverPath, "/User/AquireToken", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					ret = JsonConvert.DeserializeObject<RemoteUserInfoModel> (json);
				}
			} catch (Exception) {

			}
			return ret;
		}

		/// <summary>
		/// Returns null when the request or deserialization fails.
		/// </summary>
		public static UserAccountModel GetUserAccountInfo(String serverPath, TokenParams Params)
		{
			String json = GetJsonString (serverPath, "/User/GetUserAccountInfo", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					return JsonConvert.DeserializeObject<UserAccountModel> (json);
				}
			} catch (Exception) {

			}
			return null;
		}

		public static String UploadPage(String serverPath, Stream page, UploadPageParams Params)
        {
            String ret = null;
            if (page != null)
            {
                try
                {
                    // Token, optimisation, page number and format are concatenated straight into
                    // the URL, and the body carries only the image bytes. The timeout is 60000 ms,
                    // which is 60 s.
                    WebRequest request = WebRequest.Create(serverPath + "/Fax/UploadPage?Token=" + Params.Token + "&Optimisation=" + Params.Optimisation.ToString() + "&PageNo=" + Params.PageNo.ToString() + "&PageFormat=" + Params.PageFormat);
                    request.Timeout = 60000;
                    request.Method = "POST";
                    request.ContentType = "image/jpeg";
                    Stream dataStream = request.GetRequestStream();
                    // The stream is rewound first so the whole page is sent whatever its current
                    // position. Its length is cast to Int32.
                    page.Seek(0, SeekOrigin.Begin);
                    Byte[] bytes = new Byte[page.Length];
                    page.Read(bytes, 0, (Int32)page.Length);
                    dataStream.Write(bytes, 0, (Int32)page.Length);
                    dataStream.Close();

                    WebResponse response = request.GetResponse();
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        ret = streamReader.ReadToEnd();
                    }
                    response.Close();
                }
                catch (Exception)
                {
                    ret = null;
                }
            }
            return ret;
        }

        public static Boolean RemovePage(String serverPath, RemovePageParams Params)
        {
            Boolean ret = false;

			String json = GetJsonString (serverPath, "/Fax/RemovePage", JsonConvert.SerializeObject (Params));
			try {
				// The reply is parsed as a JSON string value and must equal "1"; anything else,
				// including no reply, yields false.
				if ((json != null) && (JsonConvert.DeserializeObject<string> (json) == "1")) {
					ret = true;
				}
			} catch (Exception) {

			}

            return ret;
        }

        /// <summary>
        /// Returns the raw reply text without deserializing it, or the fixed connection-error
        /// message when no reply arrives.
        /// </summary>
        public static String SendFax(String serverPath, SendFaxParams Params)
        {
            String ret = "server connection error";

			String json = GetJsonString (serverPath, "/Fax/SendFax", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					ret = json;
				}
			} catch (Exception) {

			}
            return ret;
        }

        /// <summary>
        /// The reply is discarded, so callers can't tell whether sharing succeeded.
        /// </summary>
        public static void ShareApp(String serverPath, ShareAppWithFriendsParams Params)
        {
			GetJsonString (serverPath, "/User/ShareApp", JsonConvert.SerializeObject (Params));
        }

        public static CheckNumberResult CheckNumber(String serverPath, CheckNumberParams Params)
        {
            // With no usable reply, the result reports the number as not correct and has null
            // message and correction.
            CheckNumberResult ret =
                new CheckNumberResult() { CorrectedFaxNumber = null, IsCorrect = false, Message = null };

			String json = GetJsonString (serverPath, "/Fax/CheckNumber2", JsonConvert.SerializeObject (Params));
			try {
				if (json != null) {
					ret = JsonConvert.DeserializeObject<CheckNumberResult> (json);
				}
			} catch (Exception) {

			}
            return ret;
        }
    }
}
