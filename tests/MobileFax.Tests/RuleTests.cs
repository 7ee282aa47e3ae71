/*
 * Checks the rules behind the jobs: which screen opens after a stored or failed login, the order
 * of the sign-up and modify-user checks, how page images are sized and refused, how the send
 * screen builds and keeps fax numbers, and the encryption helper. Theories run one row per case,
 * and each row passes every earlier check, so the single toast shows which check fired and that
 * nothing reached the server. Server refusals are forced by setting the session token to "expired"
 * or the server path to port 1 on localhost. The tests then assert that the screen stays put and
 * no page or change is kept.
 */
extern alias server;
using System;
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MobileFax_Android;
using MobileFax_Android.Wrappers.MobileFax_WP7.Model;
using MobileFax_General.Wrappers;
using Xunit;

namespace MobileFax.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the jobs rest on.
	/// </summary>
	public class RuleTests : AppTest
	{
		/// <summary>
		/// This toast is expected when an uploaded picture has fewer than 4 megapixels; 1000 by 800
		/// is 800,000 pixels and gets it.
		/// </summary>
		const string LowResolution = "your image is less than 4 megapixels. for best results, please use a higher resolution image.";

		[Fact]
		public void StoredLoginWithoutPasswordOpensLogin()
		{
			// A stored login with no password skips the automatic login and opens Login without
			// any toast.
			StoreLogin(Email, null);
			Launch();
			Assert.Equal("LoginActivity", Screen);
			Assert.Empty(Device.Toasts);
		}

		[Fact]
		public void FailedAutomaticLoginOpensLoginPrefilled()
		{
			// A failed automatic login reports a connection error and leaves the stored email and
			// password in the login fields.
			StoreLogin("nobody@example.com", "wrong");
			Launch();
			Assert.Equal("server connection error", LastToast);
			Assert.Equal("LoginActivity", Screen);
			Assert.Equal("nobody@example.com", Text("Login_Email"));
			Assert.Equal("wrong", Text("Login_Password"));
		}

		[Fact]
		public void LoginNeedsBothFieldsAndBackClosesTheApp()
		{
			Launch();
			Type("Login_Email", Email);
			// With only the email filled, login is refused with a toast; Back on the login screen
			// then ends the app.
			Click("Login_Login");
			Assert.Equal("Please enter your email and password", LastToast);
			Back();
			Assert.True(Device.Ended);
		}

		[Fact]
		public void ServerDownGivesConnectionErrors()
		{
			LoggedIn();
			// With the server path on port 1 of localhost, opening Settings and logging in both
			// fail with the connection error and leave the current screen.
			Global.ServerPath = "http://localhost:1";
			Click("Main_Settings");
			Assert.Equal("server connection error", LastToast);
			Assert.Equal("MainActivity", Screen);

			Launch();
			Type("Login_Email", Email);
			Type("Login_Password", Password);
			// Clears the earlier toast so LastToast can only come from this login.
			ClearToasts();
			Click("Login_Login");
			Assert.Equal("server connection error", LastToast);
			Assert.Equal("LoginActivity", Screen);
		}

		/// <summary>
		/// Each row fails exactly one check; row two, for example, has empty names but fails on the
		/// mismatched passwords first, and "abc" has 3 characters, below the minimum of 4.
		/// </summary>
		[Theory]
		[InlineData("ann.example.com", "secret", "secret", "Ann", "Lee", "Invalid Email")]
		[InlineData("ann@example.com", "secret", "secreT", "", "", "Passwords does not match")]
		[InlineData("ann@example.com", "abc", "abc", "", "", "Password must be between 4 and 10 chars")]
		[InlineData("ann@example.com", "secret", "secret", "", "", "First name is empty")]
		[InlineData("ann@example.com", "secret", "secret", "Ann", "", "Last name is empty")]
		public void SignUpChecksRunInOrderAndSendNothing(string email, string password1, string password2, string firstName, string lastName, string message)
		{
			Launch();
			Click("Login_CreateUser");
			SignUp(email, password1, password2, firstName, lastName);
			Assert.Equal(new[] { message }, Device.Toasts);
			Assert.Null(Device.Dialog);
			// No dialog and no server user appear, so a failed check stops before anything is
			// sent.
			Assert.False(server::FaxServer.FaxServerApp.Store.Users.ContainsKey(email));
		}

		[Fact]
		public void SignUpWithATakenEmailShowsTheServerMessageAndSavesNothing()
		{
			CreateAccount();
			Launch();
			Click("Login_CreateUser");
			SignUp(Email, Password, Password, "Bob", "Ray");
			// The server's refusal of a taken email shows as a dialog; after ok the screen stays
			// on create user and no login is stored.
			Assert.Equal("the email " + Email + " is already registered", DialogMessage);
			PressDialog("ok");
			Assert.Equal("CreateUserActivity", Screen);
			Assert.Null(StoredLogin());
		}

		/// <summary>
		/// "abcdefghijk" has 11 characters, one past the limit of 10; as in sign-up, each row fails
		/// exactly one check.
		/// </summary>
		[Theory]
		[InlineData("secret", "secreT", "Ann", "Lee", "Passwords does not match")]
		[InlineData("abcdefghijk", "abcdefghijk", "", "", "Password must be between 4 and 10 chars")]
		[InlineData("secret", "secret", "", "", "First name is empty")]
		[InlineData("secret", "secret", "Ann", "", "Last name is empty")]
		public void ModifyUserChecksRunInOrderAndSendNothing(string password1, string password2, string firstName, string lastName, string message)
		{
			OpenModifyUser();
			Type("ModifyUser_Password1", password1);
			Type("ModifyUser_Password2", password2);
			Type("ModifyUser_FirstName", firstName);
			Type("ModifyUser_LastName", lastName);
			// Clears earlier toasts so the list holds only what this click produces.
			ClearToasts();
			Click("ModifyUser_ModifyUser");
			Assert.Equal(new[] { message }, Device.Toasts);
			Assert.Equal("ModifyUserActivity", Screen);
			// The first name on the server is still "Ann", so no change was sent.
			Assert.Equal("Ann", ServerUser(Email).FirstName);
		}

		[Fact]
		public void ModifyUserRefusedShowsTheServerMessage()
		{
			OpenModifyUser();
			// The server refuses an expired token; its message shows as a toast and the form stays
			// open.
			Global.RemoteUserInfo.Token = "expired";
			Click("ModifyUser_ModifyUser");
			Assert.Equal("invalid token", LastToast);
			Assert.Equal("ModifyUserActivity", Screen);
		}

		/// <summary>
		/// In these rows 3000 by 2000 (6 megapixels) halves to 1500 by 1000, 6000 by 4000 (24
		/// megapixels) quarters to the same size, and 1000 by 800 stays as is and alone gets the
		/// low resolution toast.
		/// </summary>
		[Theory]
		[InlineData(1000, 800, 1000, 800, true)]
		[InlineData(3000, 2000, 1500, 1000, false)]
		[InlineData(6000, 4000, 1500, 1000, false)]
		public void PagesAreDownsampledByPixelCount(int width, int height, int uploadedWidth, int uploadedHeight, bool lowResolution)
		{
			LoggedIn();
			AddGalleryPage(Picture(width, height));
			Assert.Equal(new[] { uploadedWidth, uploadedHeight }, Size(ServerUser(Email).Pages.Single().Jpeg));
			Assert.Equal(lowResolution, Device.Toasts.Contains(LowResolution));
		}

		[Fact]
		public void UploadRefusedForTheTokenAddsNoPage()
		{
			LoggedIn();
			// With an expired token the upload fails with the server's message, no page joins the
			// gallery and Send stays off.
			Global.RemoteUserInfo.Token = "expired";
			AddGalleryPage(Picture(2000, 2000));
			Assert.Equal("invalid token", LastToast);
			Assert.Empty(Gallery.Pages);
			Assert.False(Enabled("Main_Send"));
		}

		[Fact]
		public void GalleryAnswerThatIsNotAContentUriIsRefused()
		{
			LoggedIn();
			// Passes the picture as a file URI, so its scheme "file" appears in the refusal toast
			// and nothing is uploaded.
			AddGalleryPage(new Uri(Picture(2000, 2000)).AbsoluteUri);
			Assert.Equal("sorry, image address not accepted:file", LastToast);
			Assert.Empty(Gallery.Pages);
			Assert.Empty(ServerUser(Email).Pages);
		}

		[Fact]
		public void GalleryAnswerThatGivesNoPictureAddsNoPage()
		{
			LoggedIn();
			// A content URI that resolves to no picture adds nothing and opens no dialog; a .jpg
			// holding text is then sent and fails with the connection error.
			AddGalleryPage("content://media/external/images/media/999");
			Assert.Null(Device.Dialog);
			var notes = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(Storage).FullName, "notes.jpg");
			System.IO.File.WriteAllText(notes, "not a picture");
			AddGalleryPage(notes);
			Assert.Equal("server connection error", LastToast);
			Assert.Empty(Gallery.Pages);
			Assert.Empty(ServerUser(Email).Pages);
		}

		[Fact]
		public void StorageThatCannotTakeThePageIsReportedWithoutACrash()
		{
			LoggedIn();
			// With external storage marked removed, both Camera and Cover Page refuse with the
			// storage toast and stay on Main; clearing the variable restores storage for the
			// camera step.
			Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE_STATE", "removed");
			foreach (var source in new[] { "SelectDocument_Camera", "SelectDocument_CoverPage" })
			{
				Click("Main_AddPage");
				Click(source);
				Assert.Equal("external storage (SD Card) is required !", LastToast);
				Assert.Equal("MainActivity", Screen);
			}
			Environment.SetEnvironmentVariable("ANDROID_EXTERNAL_STORAGE_STATE", null);
			// A folder where the picture goes: writing it fails, and the camera still offers Accept.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Storage, "Android/data/com.mobilefax.android/files/fax.img"));
			// Accepting the camera picture when it cannot be written leaves the gallery empty.
			AddCameraPage("SelectDocument_TextOptimization");
			Assert.Empty(Gallery.Pages);
		}

		[Fact]
		public void DeletingTheLastPageDisablesSendAndHidesThePreview()
		{
			LoggedIn();
			AddGalleryPage(Picture(2000, 2000));
			// Deleting the only page empties both server and gallery, disables Send and Delete and
			// hides the preview.
			Click("Main_Delete");
			Assert.Empty(Gallery.Pages);
			Assert.Empty(ServerUser(Email).Pages);
			Assert.False(Enabled("Main_Send") || Enabled("Main_Delete"));
			Assert.Equal(ViewStates.Invisible, View<WebView>("Main_WebView").Visibility);
		}

		[Fact]
		public void DeleteRefusedByTheServerKeepsThePage()
		{
			LoggedIn();
			AddGalleryPage(Picture(2000, 2000));
			// Deleting with an expired token is refused with the connection error toast, and the
			// page stays in the gallery.
			Global.RemoteUserInfo.Token = "expired";
			Click("Main_Delete");
			Assert.Equal("server connection error", LastToast);
			Assert.Single(Gallery.Pages);
		}

		[Fact]
		public void CountryCodeAndCountryFollowEachOther()
		{
			OpenSendFax();
			// Typing a code selects its country, and an unknown code such as 999 clears the
			// selection; choosing a country writes its code into both the code and the fax number
			// fields.
			Type("SendFax_CountryCode", "1");
			Assert.Equal("US/Canada", View<Spinner>("SendFax_CountryName").SelectedItem);
			Type("SendFax_CountryCode", "999");
			Assert.Equal("", View<Spinner>("SendFax_CountryName").SelectedItem);
			Device.Select("SendFax_CountryName", "Albania");
			Idle();
			Assert.Equal("355", Text("SendFax_CountryCode"));
			Assert.Equal("355", Text("SendFax_FaxNumber"));
			// Each country dials its own prefix; those of the North American plan start with 1.
			foreach (var country in new[] { "Honduras 504", "Bahamas 1242", "Barbados 1246" })
			{
				Device.Select("SendFax_CountryName", country.Split(' ')[0]);
				Idle();
				Assert.Equal(country, View<Spinner>("SendFax_CountryName").SelectedItem + " " + Text("SendFax_CountryCode"));
			}
			// Typing 242 picks Congo even though Bahamas dials 1242, so a typed code is matched
			// whole.
			Type("SendFax_CountryCode", "242");
			Assert.Equal("Congo", View<Spinner>("SendFax_CountryName").SelectedItem);
		}

		[Theory]
		[InlineData("+44 (20) 7946-0000")]
		[InlineData("0044 20 7946 0000")]
		public void ContactNumberIsCleanedIntoTheLocalNumber(string contact)
		{
			// Both contact forms reduce to the same digits: the plus sign, brackets, spaces,
			// dashes and a leading 00 are dropped, the result goes to the local number, and the
			// country code is emptied so the fax number equals it.
			OpenSendFax();
			Click("SendFax_Agenda");
			Pick(contact);
			Assert.Equal("", Text("SendFax_CountryCode"));
			Assert.Equal("442079460000", Text("SendFax_LocalNumber"));
			Assert.Equal("442079460000", Text("SendFax_FaxNumber"));
		}

		[Fact]
		public void ChosenHistoryNumberFillsTheFields()
		{
			Global.PermanentStorage.Settings.HistoryNumbers.Add(new HistoryNumbersModel { CountryCode = "33", AreaCode = "1", LocalNumber = "40000000" });
			Global.PermanentStorage.Settings.HistoryNumbers.Add(new HistoryNumbersModel { CountryCode = "1", AreaCode = "415", LocalNumber = "5550100" });
			OpenSendFax();
			Click("SendFax_History");
			Assert.Equal(new[] { "33 | 1 | 40000000", "1 | 415 | 5550100" }, Rows());
			// Picks the second row; its parts fill the fields and join into 1 + 415 + 5550100 =
			// 14155550100.
			Device.Item(1);
			Idle();
			Assert.Equal("SendFaxActivity", Screen);
			Assert.Equal("14155550100", Text("SendFax_FaxNumber"));
			Assert.Equal("415", Text("SendFax_AreaCode"));
		}

		[Fact]
		public void EmptyFaxNumberIsNotSent()
		{
			OpenSendFax();
			// With the country code cleared the fax number is empty, so sending stops at a toast
			// and opens no dialog.
			Type("SendFax_CountryCode", "");
			Click("SendFax_SendFax");
			Assert.Equal("please enter a fax number", LastToast);
			Assert.Null(Device.Dialog);
		}

		[Fact]
		public void NumberNotCorrectAsksBeforeSending()
		{
			OpenSendFax();
			Type("SendFax_CountryCode", "999");
			// The dash is dropped, giving 9991234; 999 is no known country code, so a confirm
			// dialog appears, cancel sends nothing, and send submits it with the 00 prefix.
			Type("SendFax_LocalNumber", "12-34");
			Click("SendFax_SendFax");
			Assert.Equal("9991234", Text("SendFax_FaxNumber"));
			Assert.Equal("the number 9991234 does not start with a known country code", DialogMessage);
			PressDialog("cancel");
			Assert.Empty(ServerUser(Email).Faxes);

			Click("SendFax_SendFax");
			PressDialog("send");
			Assert.StartsWith("Fax submitted", DialogMessage);
			Assert.Equal("009991234", ServerUser(Email).Faxes.Single().FaxNumber);
		}

		[Fact]
		public void HistoryKeepsFifteenNumbersAndRedatesARepeatedOne()
		{
			// Fifteen entries dated 30 to 16 days ago, with local numbers 140000000 for i = 0 up
			// to 1400000014 for i = 14.
			for (int i = 0; i < 15; i++)
				Global.PermanentStorage.Settings.HistoryNumbers.Add(new HistoryNumbersModel { RecordDate = DateTime.Now.AddDays(i - 30), CountryCode = "33", AreaCode = "", LocalNumber = "14000000" + i });
			OpenSendFax();
			Type("SendFax_CountryCode", "44");
			Type("SendFax_LocalNumber", "2079460000");
			Click("SendFax_SendFax");
			PressDialog("ok");
			Back();

			var history = StoredLogin().Settings.HistoryNumbers;
			// Adding a sixteenth number drops the oldest entry, 140000000 from i = 0, so the count
			// stays at 15.
			Assert.Equal(15, history.Count);
			Assert.DoesNotContain(history, h => h.LocalNumber == "140000000");
			Type("SendFax_CountryCode", "33");
			Type("SendFax_LocalNumber", "140000001");
			Click("SendFax_SendFax");
			// Sending a number already in history keeps 15 entries and sets that entry's record
			// date to now instead of adding a copy.
			history = StoredLogin().Settings.HistoryNumbers;
			Assert.Equal(15, history.Count);
			Assert.True(history.Single(h => h.LocalNumber == "140000001").RecordDate > DateTime.Now.AddMinutes(-1));
		}

		[Fact]
		public void CryptologyRoundTripKeepsTheTextAndEscapesPlus()
		{
			// "secret" encrypts to Base64 that holds a "+" before it is escaped.
			var encrypted = CryptologyWrapper.Encrypt("secret");
			// %2B is the percent-encoded "+"; decrypting the escaped text still gives back
			// "secret".
			Assert.Contains("%2B", encrypted);
			Assert.DoesNotContain("+", encrypted);
			Assert.Equal("secret", CryptologyWrapper.Decrypt(encrypted));
		}
	}
}
