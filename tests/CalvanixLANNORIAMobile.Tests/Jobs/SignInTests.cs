/*
 * Exercises the sign-in screen and the session it creates: field validation, the SMS password
 * request, remembering the user, sign-out and token refresh, plus password change and the terms
 * pages. Tests inspect Settings for the stored authorization. ServerTakes asks the identity server
 * directly whether a refresh token still works, so revocation is checked on the server side and
 * not only in the app. ExpireToken ages the stored token so that the next request must refresh it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.Appwidget;
using Android.Content;
using Calvanix.LANNORIA.Mobile.Droid.Widget;
using Calvanix.LANNORIA.Mobile.Helpers;
using CalvanixLANNORIAMobile.Tests.Remote;
using Engine;
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    /// <summary>
    /// Sign in, the SMS password, sign out, automatic sign-in, password change and terms of use.
    /// </summary>
    [Collection(nameof(Phone))]
    public class SignInTests
    {
        /// <summary>
        /// These three steps lead from a signed-in profile to the password change screen; Phone.Do
        /// takes the array as its list of commands.
        /// </summary>
        private static readonly string[] OpenSettings = { "menu menu_user_accounts", "tap accountEditImageView", "tap passwordChangeButton" };

        /// <summary>Whether the identity server still takes the refresh token.</summary>
        private static bool ServerTakes(string refreshToken)
        {
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["username"] = Phone.Number,
                ["refresh_token"] = refreshToken,
                ["client_id"] = "mobile-app.client"
            });
            // Posts the form-encoded refresh_token grant to the token endpoint and waits for it
            // synchronously; any non-success status, such as a rejected token, gives false.
            return client.PostAsync(RemoteServer.Url + "/connect/token", form).GetAwaiter().GetResult().IsSuccessStatusCode;
        }

        private static void ExpireToken(string refreshToken = null)
        {
            // Needs a signed-in session, since Settings.Authorization is read and changed without
            // a null check.
            var authorization = Settings.Authorization;
            // Moving the issue time two hours back makes the token count as expired, so the next
            // request refreshes it first.
            authorization.IssuedAt = DateTimeOffset.Now.AddHours(-2);
            authorization.RefreshToken = refreshToken ?? authorization.RefreshToken;
            // The changed authorization is assigned back so that Settings holds it for the app's
            // next request.
            Settings.Authorization = authorization;
        }

        [Fact]
        public void SignInChecksBothFieldsFormatsTheNumberAndOpensTheProfile()
        {
            var finger = Phone.Start();
            // A small widget is placed before signing in so the test can later check that sign-in
            // updated it.
            finger.Execute("widget AppWidgetSmall");

            // Tapping login with both fields empty puts the required-field error on each of them
            // at once.
            var screen = Phone.Do("menu menu_guest_login", "type phoneNumberInput ", "tap loginButton");
            Assert.Contains("phoneNumberInputLayout TextInputLayout error=\"Обязательное поле\"", screen);
            Assert.Contains("passwordInputLayout TextInputLayout error=\"Обязательное поле\"", screen);

            screen = Phone.Do("type phoneNumberInput 7978000", "tap loginButton");
            Assert.Contains("error=\"Неверный номер телефона\"", screen);

            screen = Phone.Do("type phoneNumberInput +7" + Phone.Number);
            // Typing a full number formats it as it is typed and clears the earlier error.
            Assert.Contains("phoneNumberInput AppCompatEditText \"+7 978 000-00-01\"", screen);
            Assert.DoesNotContain("Неверный номер телефона", screen);

            screen = Phone.Do("type passwordInput " + Phone.Password, "tap loginButton");
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.Contains("toolbar_title AppCompatTextView \"+7 (978) 000-00-01\"", screen);
            // The stored username is the ten digits without the +7 prefix, and remembering the
            // user is on by default.
            Assert.Equal(Phone.Number, Settings.Authorization.Username);
            Assert.True(Settings.RememberMainUser);

            // The placed widget was updated by the sign-in itself.
            var app = AndroidRuntime.Application;
            var manager = AppWidgetManager.GetInstance(app);
            var widget = manager.GetAppWidgetIds(new ComponentName(app, Java.Lang.Class.FromType(typeof(AppWidgetSmall)))).Single();
            Assert.Contains("+7" + Phone.Number, manager.GetAppWidgetViews(widget).Texts.Values);
        }

        [Fact]
        public void SignInOpenedForAServiceGoesOnToThatService()
        {
            Phone.Start();
            // Activating a service as a guest opens sign-in, and after logging in the app goes on
            // to the service that was asked for instead of the profile.
            var screen = Phone.Do("menu menu_guest_services", "row view_list 0", "tap itemview_service_view_disabled_switch",
                "type phoneNumberInput +7" + Phone.Number, "type passwordInput " + Phone.Password, "tap loginButton");

            Assert.Contains("== NavigationDrawerActivity / UserServiceFragment", screen);
            Assert.Contains("headerText AppCompatTextView \"Опция услуги «Мобильный интернет+»\"", screen);
        }

        [Fact]
        public void NewPasswordIsSentBySmsOnceAMinute()
        {
            Phone.Start();
            // A placeholder password is typed before asking for the SMS password, and the next
            // assertion checks that neither field shows an error.
            var screen = Phone.Do("menu menu_guest_login", "type phoneNumberInput +79780000003", "type passwordInput x", "tap getPasswordButton");

            Assert.Contains("== dialog: Пароль отправлен Пароль придёт в SMS. Повторный запрос возможен через 59 секунд.", screen);
            Assert.DoesNotContain("error=", screen);
            // Once the new password has been sent, the earlier one no longer signs in.
            screen = Phone.Do("dialog OK", "type passwordInput 333333", "tap loginButton");
            Assert.Contains("passwordInputLayout TextInputLayout error=\"Неверный номер телефона или пароль\"", screen);

            // Within the minute the request is not sent again (the server would refuse it under the number).
            screen = Phone.Do("tap getPasswordButton");
            // The countdown has moved on from 59, so a value from 50 to 58 shows that the same
            // wait is still running and no second request was made.
            Assert.Matches("Повторный запрос возможен через 5[0-8] секунд", screen);
            Assert.DoesNotContain("phoneNumberInputLayout TextInputLayout error", screen);
        }

        [Fact]
        public void SignOutRevokesTheTokensAndShowsTheGuestHome()
        {
            Phone.SignIn();
            var refreshToken = Settings.Authorization.RefreshToken;

            var screen = Phone.Do("menu item_logout");

            Assert.Contains("== NavigationDrawerActivity / HomeFragment", screen);
            Assert.Contains("action_authorization AppCompatTextView \"Войти\"", screen);
            Assert.Null(Settings.Authorization);
            Assert.Null(Settings.MainUser);
            // The revoked refresh token must be refused by the server itself, not merely forgotten
            // by the app.
            Assert.False(ServerTakes(refreshToken));
            Assert.Contains("== NavigationDrawerActivity / AuthorizationFragment", Phone.Do("menu menu_guest_login"));
        }

        [Fact]
        public void SignOutWithTheServerOutOfReachKeepsTheSession()
        {
            Phone.SignIn();
            // With the server stopped, sign-out cannot revoke the tokens, and the app keeps the
            // session instead of signing out locally.
            RemoteServer.Stop();

            var screen = Phone.Do("menu item_logout");

            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.Contains("== snackbar: Ошибка сервера. Попробуйте позже.", screen);
            Assert.Equal(Phone.Number, Settings.Authorization?.Username);
            Assert.Equal(Phone.Number, Settings.CurrentUsername);
        }

        [Fact]
        public void NextStartIsSignedInOnlyWhenRemembered()
        {
            var finger = Phone.Start();
            Phone.Do("menu menu_guest_login", "type phoneNumberInput +7" + Phone.Number, "type passwordInput " + Phone.Password,
                "check rememberMeSwitch off", "tap loginButton");
            Assert.False(Settings.RememberMainUser);
            Assert.Contains("== NavigationDrawerActivity / HomeFragment", finger.Restart());
            Assert.Null(Settings.Authorization);

            Phone.SignIn();
            // Phone.SignIn leaves remembering on, so this restart opens the profile with the
            // session restored.
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", finger.Restart());
            Assert.Equal(Phone.Number, Settings.Authorization?.Username);
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndARefusedRefreshSignsOut()
        {
            Phone.SignIn();
            var spent = Settings.Authorization.RefreshToken;

            // Expiring the token makes the refresh tap renew it first; the server hands out a new
            // refresh token and the session stays valid.
            ExpireToken();
            var screen = Phone.Do("tap refreshButton");
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
            Assert.NotEqual(spent, Settings.Authorization.RefreshToken);
            Assert.True(Settings.Authorization.IsValid);

            // Putting back the refresh token that was already spent makes the server refuse it,
            // and the refused refresh signs the user out.
            ExpireToken(spent);
            screen = Phone.Do("tap refreshButton");
            Assert.Contains("== NavigationDrawerActivity / HomeFragment", screen);
            Assert.Null(Settings.Authorization);
        }

        [Fact]
        public void PasswordChangeChecksTheCurrentPasswordAndTakesTheNewOne()
        {
            Phone.SignIn();
            var screen = Phone.Do(OpenSettings);
            Assert.Contains("fragment_settings_phone_number_text_view AppCompatTextView \"+7 (978) 000-00-01\"", screen);

            // A wrong current password marks only the current-password field; the new password
            // abc123 passes its rules.
            screen = Phone.Do("type current_password_input 654321", "type new_password_input abc123", "tap settings_update_password_button");
            Assert.Contains("current_password_input_layout TextInputLayout error=\"Неверный пароль\"", screen);
            Assert.DoesNotContain("new_password_input_layout TextInputLayout error", screen);

            screen = Phone.Do("type current_password_input " + Phone.Password, "tap settings_update_password_button");
            Assert.Contains("== dialog:  Пароль успешно изменен", screen);

            // The switch there decides the next start.
            Phone.Do("dialog OK", "check fragment_settings_automatic_login_switch off");
            Assert.False(Settings.RememberMainUser);

            // Signing out and in again with abc123 proves that the server took the new password.
            screen = Phone.Do("menu item_logout", "menu menu_guest_login", "type phoneNumberInput +7" + Phone.Number,
                "type passwordInput abc123", "tap loginButton");
            Assert.Contains("== NavigationDrawerActivity / ProfileFragment", screen);
        }

        [Fact]
        public void PasswordChangeShowsTheFirstFailingRuleOnEachField()
        {
            Phone.SignIn();
            Phone.Do(OpenSettings);

            // Each row gives the two inputs and the first error expected on each field. A null
            // means the current password is accepted and its field shows no error. The 26 letters
            // plus one digit make a 27-character password, which is too long.
            var cases = new (string Current, string New, string CurrentError, string NewError)[]
            {
                ("", "", "Обязательное поле", "Обязательное поле"),
                ("123", "abc1", "Неверный пароль", "Пароль слишком короткий"),
                (Phone.Password, new string('a', 26) + "1", null, "Пароль слишком длинный"),
                (Phone.Password, "abc-123", null, "Пароль может содержать только латинские буквы и цифры"),
                (Phone.Password, "abcdef", null, "Пароль должен содержать латинскую букву и цифру"),
            };
            foreach (var c in cases)
            {
                var screen = Phone.Do($"type current_password_input {c.Current}", $"type new_password_input {c.New}", "tap settings_update_password_button");
                // When no error is expected, the line must end right after the layout name, so an
                // error attribute there would fail the match.
                Assert.Contains($"current_password_input_layout TextInputLayout{(c.CurrentError != null ? $" error=\"{c.CurrentError}\"" : "")}\n", screen);
                Assert.Contains($"new_password_input_layout TextInputLayout error=\"{c.NewError}\"", screen);
            }
            Assert.DoesNotContain("Пароль успешно изменен", Phone.Do("screen"));
        }

        [Fact]
        public void TermsOfUseShowTheServersTextAndHowToJoinOpensTheServersLink()
        {
            Phone.Start();
            var screen = Phone.Do("menu menu_guest_login", "tap userAgreementLink");
            Assert.Contains("== NavigationDrawerActivity / TermsOfUseFragment", screen);
            const string terms = "webView WebView url=\"file:///android_asset/\" page=\"Условия использования Приложение предоставляется абонентам сети бесплатно.\"";
            Assert.Contains(terms, screen);

            screen = Phone.Do("back", "tap howToJoinLink");
            Assert.Contains(Phone.Opened + "https://operator-portal.example/join", screen);
            // The opened link is reported on the next screen only, so a later dump no longer shows
            // it.
            Assert.DoesNotContain("== opened", Phone.Do("screen"));

            // The terms also open by route and load without the retry button that an error would
            // show.
            screen = Phone.Do("route volnaapp://content/termsOfUse");
            Assert.Contains("== NavigationDrawerActivity / TermsOfUseFragment", screen);
            Assert.Contains(terms, screen);
            Assert.DoesNotContain("recoverableExceptionRetryButton", screen);
        }
    }
}
