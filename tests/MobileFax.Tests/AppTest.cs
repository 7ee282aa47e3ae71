/*
 * Supplies the shared setup and step helpers for the app's UI tests. The static field initializers
 * start one server for the whole test process, and each test's constructor then resets the global
 * app state, the storage folder and the device error list. Click, Type, Pick, PressDialog and Back
 * each hand one action to Device and then call Idle, which fails the test if the UI does not
 * settle, so the next step sees the result. Dispose deletes the storage and fails the test if
 * Device recorded any errors. Test parallelization is turned off because these globals,
 * environment variables and the device are shared by every test.
 */
extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.Host;
using Android.Views;
using Android.Widget;
using MobileFax_Android;
using MobileFax_Android.Models;
using MobileFax_Android.Wrappers;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;
using MobileFax_WCF.Models;
using server::FaxServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileFax.Tests
{
	/// <summary>
	/// Drives MobileFax as the device does, from its launcher, against the server stand-in on a
	/// free port of this machine. Each test starts with no stored login and empty storage.
	/// </summary>
	public abstract class AppTest : IDisposable
	{
		/// <summary>
		/// Named by process id, so test processes running at once each have their own folder; the
		/// constructor points external storage at it and Dispose removes it.
		/// </summary>
		protected static readonly string Storage = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mobilefax-tests-" + Environment.ProcessId);
		/// <summary>
		/// Initialized once per process, so every test talks to the same running server and sees
		/// the accounts made by earlier tests.
		/// </summary>
		protected static readonly string ServerUrl = StartServer();
		protected const string Password = "secret";
		private static int _users;
		protected readonly string Email = "user" + Interlocked.Increment(ref _users) + "@example.com";

		private static string StartServer()
		{
			// Port 0 lets the system choose a free port; the listener is stopped again so the
			// server can bind that port, and Wait blocks until the server has started.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var url = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			FaxServerApp.Create(new[] { "--urls", url }).StartAsync().Wait();
			return url;
		}

		protected AppTest()
		{
			// Storage is set before any code reads the external storage folder; clearing the state
			// variable makes external storage report mounted.
			Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE", Storage);
			Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE_STATE", null);
			Global.ServerPath = ServerUrl;
			Global.PermanentStorage.Delete();
			Global.PermanentStorage = new PermanentStorgeWrapper();
			Global.FinishApp = false;
			Device.Errors.Clear();
		}

		protected static void ClearToasts()
		{
			UiThread.Invoke(() => Device.Toasts.Clear());
		}

		public void Dispose()
		{
			Global.PermanentStorage.Delete();
			if (Directory.Exists(Storage))
				Directory.Delete(Storage, true);
			// Checked after the cleanup, so storage is removed even when the test fails on
			// recorded errors.
			Assert.Empty(Device.Errors);
		}

		protected static FaxUser ServerUser(string email)
		{
			return FaxServerApp.Store.Users[email];
		}

		protected static void Launch()
		{
			Device.Launch(typeof(MainActivity).Assembly);
			Idle();
		}

		protected static void Idle()
		{
			Assert.True(Device.WaitIdle(30), "the UI is still busy");
		}

		protected static void Click(string id)
		{
			Device.Click(id);
			Idle();
		}

		protected static void Type(string id, string text)
		{
			Device.Type(id, text);
			Idle();
		}

		protected static void Pick(string answer)
		{
			Device.Pick(answer);
			Idle();
		}

		protected static void PressDialog(string button)
		{
			Device.PressDialog(button);
			Idle();
		}

		protected static T View<T>(string id) where T : View
		{
			return Device.View<T>(id);
		}

		protected static string Text(string id)
		{
			return View<TextView>(id).Text;
		}

		protected static bool Enabled(string id)
		{
			return View<View>(id).Enabled;
		}

		protected static string Screen
		{
			get { return Device.Current.GetType().Name; }
		}

		protected static string LastToast
		{
			get { return Device.Toasts.LastOrDefault(); }
		}

		protected static string DialogMessage
		{
			// Throws InvalidCastException when the shown dialog is not an AlertDialog, and
			// NullReferenceException when no dialog is shown.
			get { return ((AlertDialog)Device.Dialog).Message; }
		}

		protected static ImageAdapterModel Gallery
		{
			get { return (ImageAdapterModel)View<Gallery>("Main_ImageList").Adapter; }
		}

		/// <summary>
		/// An account made through the app's wrapper and stored as the login, so the start logs
		/// in with it.
		/// </summary>
		protected void LoggedIn()
		{
			CreateAccount();
			StoreLogin(Email, Password);
			Launch();
			Assert.True(Enabled("Main_AddPage"));
		}

		protected void CreateAccount()
		{
			var user = WebServiceWrapper.CreateUser(ServerUrl, new CreateUserParams { Email = Email, Password = Password, FirstName = "Ann", LastName = "Lee", Country = "United Kingdom" });
			Assert.False(user.Error, user.Message);
		}

		/// <summary>
		/// Sends the current pages through the app's wrapper, as another device of the user would.
		/// </summary>
		protected static void SendFaxElsewhere(string number)
		{
			// Uploads a new 100 by 100 picture as page 0 and expects the reply "1", then sends;
			// Global.RemoteUserInfo must already hold a token from a login.
			using (var page = new MemoryStream(File.ReadAllBytes(Picture(100, 100))))
				Assert.Equal("1", WebServiceWrapper.UploadPage(ServerUrl, page, new UploadPageParams { Token = Global.RemoteUserInfo.Token, PageNo = 0, PageFormat = "JPG" }));
			Assert.StartsWith("Fax submitted", WebServiceWrapper.SendFax(ServerUrl, new SendFaxParams { Token = Global.RemoteUserInfo.Token, FaxNumber = number }));
		}

		protected static string[] Rows()
		{
			var list = View<ListView>("@android:id/list");
			// Runs on the UI thread and gives one string per adapter row: the texts of those of
			// the six ids that the row's view has, joined with " | "; ids the row lacks give null
			// and are left out, so a row with number, date and pages reads like "number | date |
			// pages".
			return UiThread.Invoke(() => Enumerable.Range(0, list.Adapter.Count).Select(i => string.Join(" | ", new[] { Resource.Id.LogRow_Number, Resource.Id.LogRow_Date, Resource.Id.LogRow_PageSent, Resource.Id.FaxHistoryRow_CountryCode, Resource.Id.FaxHistoryRow_AreaCode, Resource.Id.FaxHistoryRow_LocalNumber }.Select(id => list.Adapter.GetView(i, null, list).FindViewById<TextView>(id)).Where(v => v != null).Select(v => v.Text))).ToArray());
		}

		protected void OpenAccountTab(string tag)
		{
			Click("Main_Settings");
			Device.Tab(tag);
			Idle();
		}

		protected static void StoreLogin(string email, string password)
		{
			Global.PermanentStorage.Settings.User.Email = email;
			Global.PermanentStorage.Settings.User.Password = password;
			Global.PermanentStorage.Save();
		}

		/// <summary>
		/// The login stored on the device, read back as the next start reads it.
		/// </summary>
		protected static PermanentStorgeWrapper StoredLogin()
		{
			var stored = new PermanentStorgeWrapper();
			// Returns null when nothing stored can be loaded.
			return stored.Load() ? stored : null;
		}

		/// <summary>
		/// A white JPEG of that size, as a picture that the gallery offers.
		/// </summary>
		protected static string Picture(int width, int height)
		{
			Directory.CreateDirectory(Storage);
			// The file name comes from the size, so Picture(2000, 2000) writes
			// picture2000x2000.jpg in Storage and a second call with that size overwrites it.
			var path = System.IO.Path.Combine(Storage, "picture" + width + "x" + height + ".jpg");
			var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Rgb565);
			new Canvas(bitmap).DrawColor(Color.White);
			using (var stream = File.Create(path))
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
			bitmap.Recycle();
			return path;
		}

		protected static void AddGalleryPage(string path)
		{
			Click("Main_AddPage");
			Click("SelectDocument_Gallery");
			Pick(path);
		}

		protected static void AddCameraPage(string optimisation)
		{
			Click("Main_AddPage");
			Click(optimisation);
			Click("SelectDocument_Camera");
			Click("MyCamera_TakePicture");
			// Polls up to 100 times, 100 ms apart, so about 10 seconds, for the Accept button to
			// show, then clicks it whether or not it did.
			for (int i = 0; i < 100 && View<View>("MyCamera_Accept").Visibility != ViewStates.Visible; i++)
				Thread.Sleep(100);
			Idle();
			Click("MyCamera_Accept");
		}

		protected static void SignUp(string email, string password1, string password2, string firstName, string lastName)
		{
			Type("CreateUser_Email", email);
			Type("CreateUser_Password1", password1);
			Type("CreateUser_Password2", password2);
			Type("CreateUser_FirstName", firstName);
			Type("CreateUser_LastName", lastName);
			Click("CreateUser_CreateUser");
		}

		/// <summary>
		/// Logged in with one page, on the SendFax screen.
		/// </summary>
		protected void OpenSendFax()
		{
			LoggedIn();
			AddGalleryPage(Picture(2000, 2000));
			Click("Main_Send");
			Assert.Equal("SendFaxActivity", Screen);
		}

		protected void OpenModifyUser()
		{
			LoggedIn();
			OpenAccountTab("user data");
			Click("Settings_ModifyUser");
		}

		protected static void Back()
		{
			Device.Back();
			Idle();
		}

		/// <summary>
		/// Width and height of a JPEG that the server holds.
		/// </summary>
		protected static int[] Size(byte[] jpeg)
		{
			using (var codec = SkiaSharp.SKCodec.Create(new MemoryStream(jpeg)))
				return new[] { codec.Info.Width, codec.Info.Height };
		}
	}
}
