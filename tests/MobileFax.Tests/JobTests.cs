/*
 * Drives the MobileFax Android app end to end through a simulated device, one test per user job,
 * starting either from launch or from a logged-in state reached through inherited helpers such as
 * LoggedIn. Each test acts by view id with Type, Click and Select. It then checks three places:
 * what the device shows, the login stored on the phone, and the user record the fax server holds.
 * Where a test must see state before a server reply is handled, it runs those steps inside
 * UiThread.Invoke and calls Idle afterwards to let the reply complete.
 */
extern alias server;
using System;
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MobileFax_Android;
using MobileFax_WCF.Models;
using Xunit;

namespace MobileFax.Tests
{
	/// <summary>
	/// One test for each job of MobileFax, from the launcher as the user does it.
	/// </summary>
	public class JobTests : AppTest
	{
		[Fact]
		public void StartShowsMainDisabledThenLogsInWithTheStoredLogin()
		{
			CreateAccount();
			StoreLogin(Email, Password);
			Device.Launch(typeof(MainActivity).Assembly);
			// These checks run on the UI thread right after launch, before the stored login's
			// reply is handled, so they see every main button disabled, the preview hidden and the
			// login progress dialog.
			UiThread.Invoke(() =>
			                	{
			                		Assert.All(new[] { "Main_AddPage", "Main_Send", "Main_Delete", "Main_Settings" }, id => Assert.False(Enabled(id)));
			                		Assert.Equal(ViewStates.Invisible, View<WebView>("Main_WebView").Visibility);
			                		Assert.Equal("loging in...", ((Android.App.ProgressDialog)Device.Dialog).Message);
			                	});
			// Idle lets the pending login finish; after it Add Page and Settings are enabled, but
			// Send and Delete stay off because no page exists yet.
			Idle();
			Assert.Equal("MainActivity", Screen);
			Assert.True(Enabled("Main_AddPage") && Enabled("Main_Settings"));
			Assert.False(Enabled("Main_Send") || Enabled("Main_Delete"));
			Assert.Equal(Email, Global.RemoteUserInfo.Email);
		}

		[Fact]
		public void LoginSavesTheLoginAndReturnsToMain()
		{
			CreateAccount();
			Launch();
			Assert.Equal("LoginActivity", Screen);
			Type("Login_Email", Email);
			// A wrong password gives a toast and must not store the login; only the later
			// successful login saves both email and password.
			Type("Login_Password", "wrong");
			Click("Login_Login");
			Assert.Equal("wrong password", LastToast);
			Assert.Null(StoredLogin());

			Type("Login_Password", Password);
			Click("Login_Login");
			Assert.Equal("MainActivity", Screen);
			Assert.True(Enabled("Main_AddPage") && Enabled("Main_Settings"));
			Assert.Equal(Email, StoredLogin().Settings.User.Email);
			Assert.Equal(Password, StoredLogin().Settings.User.Password);
		}

		[Fact]
		public void CreateUserSendsTheAccountAndLogsIn()
		{
			Launch();
			Click("Login_CreateUser");
			// The country spinner starts on United States, and that value reaches the server
			// record unchanged.
			Assert.Equal("United States", View<Spinner>("CreateUser_Country").SelectedItem);
			SignUp(Email, Password, Password, "Ann", "Lee");
			// A new account starts with five free pages, reported in a dialog that must be
			// acknowledged before Main opens.
			Assert.Equal("account created, you have 5 free pages", DialogMessage);
			PressDialog("ok");

			Assert.Equal("MainActivity", Screen);
			Assert.True(Enabled("Main_AddPage") && Enabled("Main_Settings"));
			Assert.Equal(Password, StoredLogin().Settings.User.Password);
			Assert.Equal("United States", ServerUser(Email).Country);
		}

		[Fact]
		public void CameraPageIsUploadedWithItsOptimisationAndShown()
		{
			LoggedIn();
			// The camera page is expected on the server at 2592 by 1944 with optimisation 2 for
			// image optimisation, and the preview WebView loads the server's ShowHtmlPage with the
			// session token.
			AddCameraPage("SelectDocument_ImageOptimization");

			Assert.Single(Gallery.Pages);
			Assert.True(Enabled("Main_Send") && Enabled("Main_Delete"));
			var page = Assert.Single(ServerUser(Email).Pages);
			Assert.Equal(2, page.Optimisation);
			Assert.Equal(new[] { 2592, 1944 }, Size(page.Jpeg));
			Assert.Equal(ServerUrl + "/Fax/ShowHtmlPage?Token=" + Global.RemoteUserInfo.Token, View<WebView>("Main_WebView").Url);
			Assert.Equal(ViewStates.Visible, View<WebView>("Main_WebView").Visibility);
			Assert.Empty(Device.Toasts);
		}

		[Fact]
		public void GalleryPageIsUploadedFromItsContentUri()
		{
			LoggedIn();
			AddGalleryPage(Picture(2000, 2000));

			Assert.Single(Gallery.Pages);
			var page = Assert.Single(ServerUser(Email).Pages);
			// A gallery page is uploaded with optimisation 1 and keeps its 2000 by 2000 size.
			Assert.Equal(1, page.Optimisation);
			Assert.Equal(new[] { 2000, 2000 }, Size(page.Jpeg));
			Assert.True(Enabled("Main_Send"));
		}

		[Fact]
		public void CoverPageIsDrawnAndUploadedFirst()
		{
			LoggedIn();
			AddGalleryPage(Picture(2000, 2000));
			Click("Main_AddPage");
			Click("SelectDocument_CoverPage");
			// The cover page counts itself plus the one gallery page, so Pages No shows 2, and the
			// sent date defaults to today in short date form.
			Assert.Equal("2", Text("CoverPage_PagesNo"));
			Assert.Equal(DateTime.Now.ToShortDateString(), Text("CoverPage_SentDate"));
			Type("CoverPage_To", "Bob");
			Click("CoverPage_Ok");

			var pages = ServerUser(Email).Pages;
			Assert.Equal(2, pages.Count);
			// The cover page lands first on the server even though it was added last, with
			// optimisation 9 and a portrait 1240 by 1754 image; its gallery thumbnail is likewise
			// taller than wide.
			Assert.Equal(9, pages[0].Optimisation);
			Assert.Equal(new[] { 1240, 1754 }, Size(pages[0].Jpeg));
			Assert.Equal(2, Gallery.Pages.Count);
			Assert.True(Gallery.Pages[0].Height > Gallery.Pages[0].Width);
			Assert.Empty(Device.Toasts);
		}

		[Fact]
		public void DeleteRemovesTheSamePageOnTheServerAndInTheGallery()
		{
			LoggedIn();
			foreach (var width in new[] { 2000, 2100, 2200 })
				AddGalleryPage(Picture(width, 2000));
			// Selects the third page, the one 2200 wide.
			Device.Select("Main_ImageList", "2");
			// The selection changes before the server's reply arrives.
			UiThread.Invoke(() =>
			                	{
			                		Device.Click("Main_Delete");
			                		Device.Select("Main_ImageList", "0");
			                	});
			Idle();

			// The server keeps 2000 and 2100, so the page deleted is the one selected when Delete
			// was clicked, not index 0 chosen while the reply was pending; thumbnails are one
			// sixteenth of the page width, 125 and 131 with integer division.
			Assert.Equal(new[] { 2000, 2100 }, ServerUser(Email).Pages.Select(p => Size(p.Jpeg)[0]));
			Assert.Equal(new[] { 2000 / 16, 2100 / 16 }, Gallery.Pages.Select(p => p.Width));
		}

		[Fact]
		public void SendFaxComposesTheNumberAndSendsIt()
		{
			OpenSendFax();
			// The send screen opens on United Kingdom with its code 44 already filled.
			Assert.Equal("United Kingdom", View<Spinner>("SendFax_CountryName").SelectedItem);
			Assert.Equal("44", Text("SendFax_CountryCode"));
			Type("SendFax_AreaCode", "20");
			Type("SendFax_LocalNumber", "79460000");
			// The fax number is the plain join of the fields: 44 + 20 + 79460000 = 442079460000.
			Assert.Equal("442079460000", Text("SendFax_FaxNumber"));
			Click("SendFax_SendFax");

			Assert.StartsWith("Fax submitted", DialogMessage);
			var fax = Assert.Single(ServerUser(Email).Faxes);
			// The server receives the number with a 00 prefix, while history keeps country, area
			// and local parts separately.
			Assert.Equal("00442079460000", fax.FaxNumber);
			Assert.Equal(1, fax.Pages);
			var history = Assert.Single(StoredLogin().Settings.HistoryNumbers);
			Assert.Equal("44|20|79460000", history.CountryCode + "|" + history.AreaCode + "|" + history.LocalNumber);
			PressDialog("ok");
			// Acknowledging the submission opens the account screen; logging out from its user
			// data tab ends the app.
			Assert.Equal("LogActivity", Screen);
			Device.Tab("user data");
			Idle();
			Click("Settings_LogOut");
			Assert.True(Device.Ended);
		}

		[Fact]
		public void AccountLoadsAndShowsFourTabs()
		{
			LoggedIn();
			Click("Main_Settings");
			Assert.Equal("LogActivity", Screen);
			// The account is loaded by the time the Log screen shows, holding the five pages of a
			// new account.
			Assert.Equal("5", Global.UserAccount.Account.AvailablePages);
			// LogActivity is the first tab; the loop visits the other three and ends on help.
			foreach (var tab in new[] { "balance", "user data", "help" })
			{
				Device.Tab(tab);
				Idle();
			}
			Assert.Equal("HelpActivity", Screen);
		}

		[Fact]
		public void LogShowsLastWeekFaxesAndRefreshReloadsThem()
		{
			LoggedIn();
			SendFaxElsewhere("0033140000000");
			OpenAccountTab("log");
			// Each log row reads number | SentDate in general "g" format | page count.
			Assert.Equal(new[] { "0033140000000 | " + ServerUser(Email).Faxes[0].SentDate.ToString("g") + " | 1" }, Rows());

			SendFaxElsewhere("0033140000001");
			// Refresh reloads from the server, and the newer fax comes second.
			Click("Log_Refresh");
			Assert.Equal(2, Rows().Length);
			Assert.StartsWith("0033140000001 | ", Rows()[1]);
		}

		[Fact]
		public void BalanceShowsTheAccountAndBuyingCreditsReloadsIt()
		{
			LoggedIn();
			OpenAccountTab("balance");
			Assert.Equal("5", Text("Balance_AvailablePages"));
			Assert.Equal("0", Text("Balance_PagesSent"));
			Assert.Equal(ServerUser(Email).Expiry.ToShortDateString(), Text("Balance_AccountExpiration"));

			Click("Balance_BuyCredits");
			Assert.Equal("ChargeCreditUriActivity", Screen);
			Assert.Equal(ServerUrl + "/Account/ChargeCredit?Token=" + Global.RemoteUserInfo.Token, View<WebView>("ChargeCreditUri_WebView").Url);
			// The credit page loads with the session token, and its progress bar is gone once
			// loading ends.
			Assert.Equal(ViewStates.Gone, View<ProgressBar>("ChargeCreditUri_ProgressBar").Visibility);
			// The account changes while the credit page is open; after Back the balance shows one
			// page fewer available and one more sent, so it was reloaded on return.
			SendFaxElsewhere("0033140000000");
			Back();

			Assert.Equal("BalanceActivity", Screen);
			Assert.Equal("4", Text("Balance_AvailablePages"));
			Assert.Equal("1", Text("Balance_PagesSent"));
		}

		[Fact]
		public void UserDataShowsTheUserAndLogOutClosesTheApp()
		{
			LoggedIn();
			OpenAccountTab("user data");
			Assert.Equal(new[] { Email, "Ann", "Lee", "United Kingdom" }, new[] { "Settings_Email", "Settings_FirstName", "Settings_LastName", "Settings_Country" }.Select(Text));

			// Logging out ends the app and clears the stored login, so the next launch starts on
			// Login.
			Click("Settings_LogOut");
			Assert.True(Device.Ended);
			Assert.Null(StoredLogin());
			Launch();
			Assert.Equal("LoginActivity", Screen);
		}

		[Fact]
		public void ModifyUserSavesTheChangesOnTheServerAndTheStoredLogin()
		{
			OpenModifyUser();
			// The form opens filled from the current user, with the password in both password
			// fields.
			Assert.Equal(new[] { Email, Password, Password, "Ann", "Lee" }, new[] { "ModifyUser_Email", "ModifyUser_Password1", "ModifyUser_Password2", "ModifyUser_FirstName", "ModifyUser_LastName" }.Select(Text));
			Assert.Equal("United Kingdom", View<Spinner>("ModifyUser_Country").SelectedItem);
			Type("ModifyUser_Password1", "newpass");
			Type("ModifyUser_Password2", "newpass");
			Type("ModifyUser_FirstName", "Anna");
			Click("ModifyUser_ModifyUser");

			// Saving returns to Settings with the new first name and updates both the server
			// record and the stored password.
			Assert.Equal("SettingsActivity", Screen);
			Assert.Equal("Anna", Text("Settings_FirstName"));
			Assert.Equal("Anna", ServerUser(Email).FirstName);
			Assert.Equal("newpass", ServerUser(Email).Password);
			Assert.Equal("newpass", StoredLogin().Settings.User.Password);
		}

		[Fact]
		public void HelpShowsTheVersionAndSharesWithAValidEmail()
		{
			LoggedIn();
			OpenAccountTab("help");
			Assert.Equal("Version " + ApplicationsVersionModel.Android, Text("Help_Version"));
			Type("Help_Email", "friend");
			Click("Help_Share");
			// "friend" is not an email address, so sharing is refused with a toast; a valid
			// address clears the field and records an invitation from the user in the server's
			// store.
			Assert.Equal("please enter a valid email to share MobileFax with a friend", LastToast);

			Type("Help_Email", "bob@example.com");
			Click("Help_Share");
			Assert.Equal("", Text("Help_Email"));
			Assert.Contains(server::FaxServer.FaxServerApp.Store.Invitations, i => i.FromEmail == Email && i.ToEmail == "bob@example.com");
		}
	}
}
