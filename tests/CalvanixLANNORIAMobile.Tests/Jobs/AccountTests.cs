/*
 * Drives the running app through Phone.Do, which takes text commands and returns a text dump of
 * the screen, to check the screen of linked numbers. It covers switching between numbers, linking,
 * renaming, unlinking, avatars and losing the right to a number. Server reads the bundle straight
 * from the remote server with its own token, so the app's screens are checked against the server's
 * state. The Collection attribute puts these tests in xUnit's Phone collection, so they do not run
 * in parallel with other tests sharing it. Each test signs in as the main number, which starts
 * with one linked number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.ViewModels;
using CalvanixLANNORIAMobile.Tests.Remote;
using Engine;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class AccountTests
    {
        /// <summary>The shown views with that id, in screen order.</summary>
        private static List<T> Views<T>(string id) where T : View =>
            AndroidRuntime.CurrentActivity.Content.Descendants().Where(v => v.Id == ResourceTable.GetId("id", id) && v.IsShown).Cast<T>().ToList();

        /// <summary>The main number's linked numbers and names as the server holds them, asked as another phone would.</summary>
        internal static Dictionary<string, string> Server(string unlink = null)
        {
            using var http = new HttpClient { BaseAddress = new Uri(RemoteServer.Url) };
            // A separate password grant for the main number, so the check does not depend on the
            // app's own session.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["client_id"] = "mobile-app.client", ["grant_type"] = "password", ["username"] = Phone.Number, ["password"] = Phone.Password });
            var token = JsonDocument.Parse(http.PostAsync("/connect/token", form).Result.Content.ReadAsStringAsync().Result).RootElement.GetProperty("access_token").GetString();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            // Unlinking here happens behind the app's back, before the list is read.
            if (unlink != null)
                http.PostAsync("/api/v1.0/bundle/delete-bundle-account", new StringContent($"{{\"msisdnMain\":\"{Phone.Number}\",\"msisdnAdditional\":\"{unlink}\"}}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            var list = JsonDocument.Parse(http.GetAsync("/api/v1.0/bundle/get-list-bundle/" + Phone.Number).Result.Content.ReadAsStringAsync().Result);
            // Only linked numbers are listed, keyed by number with the name as value. After the
            // last one is unlinked, the dictionary is empty.
            return list.RootElement.GetProperty("accounts").EnumerateArray().ToDictionary(x => x.GetProperty("phoneAdditional").GetString(), x => x.GetProperty("nameAccountAdditional").GetString());
        }

        [Fact]
        public void ListShowsTheNumbersWithTheCurrentOneBoldAndATapSwitchesToAnother()
        {
            Phone.SignIn();
            var screen = Phone.Do("menu menu_user_accounts");
            // The main number's row is followed by phoneMainTextView.
            Assert.Contains("nameTextView AppCompatTextView \"Мой номер\"\nphoneTextView AppCompatTextView \"+7 (978) 000-00-01\"\nphoneMainTextView", screen);
            Assert.Contains("nameTextView AppCompatTextView \"Мама\"\nphoneTextView AppCompatTextView \"+7 (978) 000-00-02\"", screen);
            Assert.DoesNotContain("recoverableExceptionRetryButton", screen);
            // Bold marks the number now shown: the main number, first in the list.
            Assert.Equal(new[] { TypefaceStyle.Bold, TypefaceStyle.Normal }, Views<TextView>("phoneTextView").Select(v => v.TypefaceStyle));

            // The profile of the other number comes from the server for that number.
            screen = Phone.Do("row accountList 1");
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-02\"", screen);
            Assert.Contains("tpTextView AppCompatTextView \"Волна Смарт\"", screen);
            Assert.Contains("balanceTextView AppCompatTextView \"120.40₽\"", screen);

            Assert.Contains("== NavigationDrawerActivity / AccountListFragment", Phone.Do("tap toolbar_title_layout"));
            // Back on the list, the bold has moved to the linked number.
            Assert.Equal(new[] { TypefaceStyle.Normal, TypefaceStyle.Bold }, Views<TextView>("phoneTextView").Select(v => v.TypefaceStyle));
        }

        [Fact]
        public void LinkingANumberAsksToConfirmBothNumbersAndTheServerLinksIt()
        {
            Phone.SignIn();
            // Each argument is one step: open the list, start adding, type the new number and its
            // password, then submit.
            var screen = Phone.Do("menu menu_user_accounts", "tap btnAddAccount", "type phoneNumberInput +79780000003", "type passwordInput 333333", "tap loginButton");
            Assert.Contains("Подтвердить привязку номера\n +79780000003\n к номеру\n +79780000001?", screen);

            // btn_dialog_1 is the confirming button. The dialog closes and the new number joins
            // the list.
            screen = Phone.Do("tap btn_dialog_1");
            Assert.Contains("== NavigationDrawerActivity / AccountListFragment", screen);
            Assert.DoesNotContain("== dialog", screen);
            Assert.Contains("phoneTextView AppCompatTextView \"+7 (978) 000-00-03\"", screen);
            // The name comes from the server's record, since none was typed.
            Assert.Equal("Пётр", Server()["9780000003"]);
        }

        [Theory]
        [InlineData("+79780000003", "000000", "Неверный номер телефона или пароль")]
        [InlineData("+79780000002", "222222", "Этот номер уже есть в списке")]
        public void ARefusedLinkShowsTheServersTextUnderThePassword(string number, string password, string text)
        {
            Phone.SignIn();
            // The server's text shows as the password field's error, and the dialog is gone. The
            // server still lists only the one linked number.
            var screen = Phone.Do("menu menu_user_accounts", "tap btnAddAccount", $"type phoneNumberInput {number}", $"type passwordInput {password}", "tap loginButton", "tap btn_dialog_1");
            Assert.Contains($"passwordInputLayout TextInputLayout error=\"{text}\"", screen);
            Assert.DoesNotContain("== dialog", screen);
            Assert.Equal(new[] { "9780000002" }, Server().Keys);
        }

        [Fact]
        public void RenamingSavesTheNameOnTheServerAndTheListShowsIt()
        {
            Phone.SignIn();
            var number = Phone.Do("menu menu_user_accounts", "tap accountEditImageView 1");
            Assert.Contains("accountNameView AppCompatEditText \"Мама\"", number);
            Assert.DoesNotContain("recoverableExceptionRetryButton", number);
            // After clearing, the field is dumped without a quoted value.
            Assert.Contains("accountNameView AppCompatEditText\n", Phone.Do("tap btnDeleteAccountName"));

            var screen = Phone.Do("type accountNameView Мама Маша", "tap btnDone");
            Assert.Contains("== NavigationDrawerActivity / AccountListFragment", screen);
            Assert.Contains("nameTextView AppCompatTextView \"Мама Маша\"", screen);
            Assert.Equal("Мама Маша", Server()["9780000002"]);
        }

        [Theory]
        [InlineData(true, "ProfileFragment", "toolbar_title AppCompatTextView \"+7 (978) 000-00-01\"")]
        [InlineData(false, "AccountListFragment", "phoneMainTextView")]
        public void UnlinkingAfterConfirmationRemovesTheNumberAndLeavesItIfCurrent(bool current, string fragment, string shown)
        {
            Phone.SignIn();
            // With current set, the linked number is opened first, so removing the number on
            // screen is what gets tested.
            if (current)
                Phone.Do("menu menu_user_accounts", "row accountList 1");
            var screen = Phone.Do("menu menu_user_accounts", "tap accountEditImageView 1", "tap logoutButton");
            Assert.Contains("tv_dialog_message AppCompatTextView \"Вы уверены, что хотите отвязать номер?\"", screen);

            // Unlinking the shown number returns to the main number's profile. Unlinking another
            // number stays on the list, which now holds only the main number.
            screen = Phone.Do("tap btn_dialog_1");
            Assert.Contains("== NavigationDrawerActivity / " + fragment, screen);
            Assert.Contains(shown, screen);
            Assert.DoesNotContain("+7 (978) 000-00-02", screen);
            Assert.Empty(Server());
        }

        [Fact]
        public void UnlinkingTellsTheListsObserversOfTheShorterList()
        {
            Phone.SignIn();
            // Built without a screen; EditUsername names the number that DeleteAccountAsync
            // removes.
            var viewModel = new AccountViewModel { EditUsername = "9780000002" };
            viewModel.RefreshAsync(Phone.Number).Wait();
            var raised = new List<string>();
            viewModel.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            viewModel.DeleteAccountAsync().Wait();
            // The Accounts change is announced so bound lists can redraw, and only the main number
            // is left.
            Assert.Contains(nameof(AccountViewModel.Accounts), raised);
            Assert.Equal(new[] { Phone.Number }, viewModel.Accounts.Select(x => x.PhoneAdditional));
        }

        [Theory]
        [InlineData("Выбрать фото", "")]
        [InlineData("Снять фото", "")]
        [InlineData("Выбрать фото", "Download")]
        public void TheChosenAvatarIsKeptForThatNumberAndShownAgain(string source, string folder)
        {
            // The source picture sits in the temp folder, optionally in a subfolder, under a
            // random name.
            var picture = System.IO.Path.Combine(System.IO.Path.GetTempPath(), folder, System.IO.Path.GetRandomFileName());
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(picture));
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0x11, 0xFF, 0xD9 });
            // ANDROID_PICTURE names the file handed back for both the picking and the taking
            // source.
            Environment.SetEnvironmentVariable("ANDROID_PICTURE", picture);
            try
            {
                Phone.SignIn();
                Phone.Do("menu menu_user_accounts", "tap accountEditImageView 1", "tap btnChangeAvatar", "dialog " + source);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ANDROID_PICTURE", null);
                File.Delete(picture);
            }

            // The copy is stored in the app folder, named after the linked number.
            var kept = System.IO.Path.Combine(Plugin.Settings.CrossSettings.AppFolder, "avatar_9780000002.jpg");
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0x11, 0xFF, 0xD9 }, File.ReadAllBytes(kept));
            Phone.Do("back");
            // The main number's row has no avatar, while the linked number's row shows the kept
            // copy.
            Assert.Equal(new[] { null, kept }, Views<ImageView>("accountAvatar").Select(v => v.ImageUri?.Path));
            Phone.Do("tap accountEditImageView 1");
            Assert.Equal(kept, Views<ImageView>("accountAvatarView").Single().ImageUri?.Path);
        }

        [Fact]
        public void ALinkedNumberNoLongerAllowedOffersTheMainNumberAndRestartsOnIt()
        {
            Phone.SignIn();
            Phone.Do("menu menu_user_accounts", "row accountList 1");
            // Revoking the link on the server while the app shows that number makes the next
            // refresh refused.
            Server(unlink: "9780000002");

            var screen = Phone.Do("tap refreshButton");
            Assert.Contains("У номера +7 (978) 000-00-01 отсутствует право управление номером\n +7 (978) 000-00-02.", screen);

            // Confirming restarts on the main number's profile, with its own plan.
            screen = Phone.Do("tap btn_dialog_1");
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-01\"", screen);
            Assert.Contains("tpTextView AppCompatTextView \"Волна Старт\"", screen);
            Assert.DoesNotContain("== dialog", screen);
        }
    }
}
