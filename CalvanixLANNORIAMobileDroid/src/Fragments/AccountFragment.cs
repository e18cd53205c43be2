/*
 * Shows and edits one stored account: its display name, avatar, password entry point, and a logout
 * or unlink action. The account is chosen by the "account" argument, falling back to the signed-in
 * user. A refresh starts in OnCreate, and the reactive subscriptions built in OnCreateView show
 * the layout, the progress bar and errors as the view model changes. Click handlers are attached
 * in OnStart and removed in OnStop. Avatar changes go out to the camera or a gallery picker,
 * possibly after a storage permission request, and come back through OnActivityResult keyed by the
 * request codes.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.ViewModels;
using ReactiveUI;
using System.Collections.Generic;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Android.Graphics;
using Android.Content;
using Uri = Android.Net.Uri;
using Android;
using MediaStore = Android.Provider.MediaStore;
using Refractored.Controls;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Google.Android.Material.Snackbar;
using Android.Database;
using Size = Android.Util.Size;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class AccountFragment : RoutableFragment<AccountViewModel>
    {
        private static readonly string TAG = nameof(AccountFragment);

        /// <summary>
        /// These three codes tell apart the gallery result, the permission result and the camera
        /// result in the callbacks below.
        /// </summary>
        public static readonly int REQUEST_PICK_IMAGE = 1000;
        public static readonly int REQUEST_PERMISSION = 1001;
        public static readonly int REQUEST_CAMERA = 1002;

        public Button BtnChangeAvatar { get; set; }
        public Button BtnChangePassword { get; set; }
        public Button BtnQuitOrRemoveAccount { get; set; }
        public ImageView BtnDeleteAccountName { get; set; }
        public ImageView BtnDoneAccount { get; set; }
        public EditText AccountName { get; set; }
        public CircleImageView AccountAvatar { get; set; }
        public View LayoutAvatar { get; set; }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // MainUsername is null when no authorization is stored.
            ViewModel.MainUsername = Settings.Authorization?.Username;
            // With no "account" argument the screen edits the signed-in user, which makes
            // IsMainUser true.
            ViewModel.EditUsername = Arguments.GetString("account", ViewModel.MainUsername);

            // This runs as async void, so the refresh may end before or after the view is created;
            // the Accounts subscription shows the layout once data arrives.
            await RefreshAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_account, container, false);

            // The toolbar title is the edited username, formatted with the default StringFormat.
            SetSupportActionBar(view, ViewModel.EditUsername.ToString(default(StringFormat)));

            BtnDoneAccount = view.FindViewById<ImageView>(Resource.Id.btnDone);
            // The done button is hidden by default in the layout and shown only on this screen,
            // where it saves the name.
            BtnDoneAccount.Visibility = ViewStates.Visible;

            var progressBar = view.FindViewById<View>(Resource.Id.progressBar);
            // The retry action of the error view reruns the same refresh as OnCreate.
            var exceptionView = view.FindViewById<RecoverableExceptionView>(Resource.Id.exceptionView)
                .WithAsyncRetryAction(RefreshAsync);

            AccountAvatar = view.FindViewById<CircleImageView>(Resource.Id.accountAvatarView);
            AccountName = view.FindViewById<EditText>(Resource.Id.accountNameView);
            var accountLayout = view.FindViewById<View>(Resource.Id.accountLayout);
            BtnChangeAvatar = view.FindViewById<Button>(Resource.Id.btnChangeAvatar);
            BtnChangePassword = view.FindViewById<Button>(Resource.Id.passwordChangeButton);
            BtnQuitOrRemoveAccount = view.FindViewById<Button>(Resource.Id.logoutButton);
            BtnDeleteAccountName = view.FindViewById<ImageView>(Resource.Id.btnDeleteAccountName);
            LayoutAvatar = view.FindViewById<View>(Resource.Id.layoutAvatar);

            PhotoHelper.SetAvatarOnView(ViewModel.EditUsername, AccountAvatar);

            // Password change and logout apply only to the signed-in account; other accounts get a
            // delete action instead.
            BtnChangePassword.Visibility = IsMainUser() ? ViewStates.Visible : ViewStates.Gone;
            BtnQuitOrRemoveAccount.Text = IsMainUser() ? Context.Resources.GetString(Resource.String.quit) : Context.Resources.GetString(Resource.String.delete_account);

            // Two-way binding, so typing updates EditAccountName and clearing the text field in
            // code also reaches the view model.
            var accountNameBinding = this.Bind(ViewModel, vm => vm.EditAccountName, v => v.AccountName.Text);
            Subscriptions = new List<IDisposable>
            {
                accountNameBinding,
                // The stored list is skipped only while the first load runs or after it failed.
                ViewModel.WhenAnyValue(x => x.Accounts).Skip(ViewModel.IsRefreshing || ViewModel.ExceptionThrown.IsPresent() ? 1 : 0).Subscribe(accounts => { accountLayout.Visibility = ViewStates.Visible;}),
                ViewModel.SubscribeOnRefresh(progressBar),
                ViewModel.SubscribeOnExceptionThrown(exceptionView, () => accountLayout.Visibility)
            };

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            // Handlers are attached here and removed in OnStop, so a stop and restart never leaves
            // a button with two handlers. The avatar image area and the button share one handler.
            BtnDoneAccount.Click += UpdateAccountNameButton_Click;
            BtnDeleteAccountName.Click += DeleteAccountNameButton_Click;
            BtnChangePassword.Click += ChangePasswordButton_Click;
            BtnQuitOrRemoveAccount.Click += QuitOrRemoveAccountButton_Click;
            BtnChangeAvatar.Click += ChangeAvatarButton_Click;
            LayoutAvatar.Click += ChangeAvatarButton_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            BtnDoneAccount.Click -= UpdateAccountNameButton_Click;
            BtnDeleteAccountName.Click -= DeleteAccountNameButton_Click;
            BtnChangePassword.Click -= ChangePasswordButton_Click;
            BtnQuitOrRemoveAccount.Click -= QuitOrRemoveAccountButton_Click;
            BtnChangeAvatar.Click -= ChangeAvatarButton_Click;
            LayoutAvatar.Click -= ChangeAvatarButton_Click;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            LogHelper.D(TAG, $"OnActivityResult requestCode = {requestCode} resultCode = {resultCode}");
            // Only a successful pick that returned an intent is used; a cancelled pick leaves the
            // current avatar untouched.
            if (requestCode == REQUEST_PICK_IMAGE)
                if (resultCode == (int) Result.Ok)
                    if (data != null)
                    {
                        LogHelper.D(TAG, $"g data.Data = {data.Data}");

                        // The image is shown right away from the URI and then saved under the
                        // edited username, so the same avatar appears wherever that account is
                        // shown.
                        AccountAvatar.SetImageURI(data.Data);

                        PhotoHelper.SaveAvatarImageFromUri(Activity, ViewModel.EditUsername, data.Data);
                    }

            if (requestCode == REQUEST_CAMERA)
                if (resultCode == (int) Result.Ok)
                    if (data != null)
                    {
                        // ActionImageCapture is started without an output URI, so the camera app
                        // returns only a small thumbnail bitmap in the "data" extra.
                        var bitmap = (Bitmap) data.Extras.Get("data");
                        AccountAvatar.SetImageBitmap(bitmap);
                        PhotoHelper.SaveAvatarImageFromBitmap(ViewModel.EditUsername, bitmap);
                    }
        }

        /// <summary>
        ///     Callback received when a permissions request has been completed.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            LogHelper.D(TAG, $"OnRequestPermissionsResult requestCode = {requestCode}");

            // Only ReadExternalStorage is requested with this code, so exactly one granted result
            // means the gallery can open. An empty or denied result shows a snackbar instead.
            if (requestCode == REQUEST_PERMISSION)
            {
                LogHelper.D(TAG, "Received response for permission request.");
                // Check if the only required permission has been granted
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                {
                    // Permission has been granted
                    LogHelper.D(TAG, "Permission has now been granted.");
                    OpenGallery();
                }
                else
                {
                    // Permission request was denied.
                    LogHelper.D(TAG, "Permission was NOT granted.");
                    new SnackbarBuilder()
                        .SetText("Для установки изображения нужен доступ к фото")
                        .SetDuration(BaseTransientBottomBar.LengthLong)
                        .Show();
                }
            }
            else
            {
                // Results for other request codes are handed to the base class unchanged.
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }

        private bool IsMainUser()
        {
            // Compares against the live authorization rather than MainUsername, so a sign-out
            // since OnCreate changes the answer.
            return ViewModel.EditUsername == Settings.Authorization?.Username;
        }

        private async Task RefreshAsync()
        {
            try
            {
                // Loads for MainUsername, not EditUsername; the account list it fills holds the
                // edited account too.
                await ViewModel.RefreshAsync(ViewModel.MainUsername, CancellationToken);
            }
            catch
            {
                // Errors are logged and not rethrown, so the async void OnCreate and the retry
                // action never throw from here.
                LogHelper.D(TAG, "RefreshAsync error");
            }
        }

        private async void UpdateAccountNameButton_Click(object sender, EventArgs e)
        {
            async Task asyncMethod()
            {
                // The progress dialog opens before the save and is dismissed in finally whether or
                // not the update succeeds.
                var progressDialog = AndroidUtilities.ShowProgressDialog();
                try
                {
                    await ViewModel.UpdateAccountNameAsync(CancellationToken);

                    // After a successful save the screen closes by popping the back stack; when
                    // this is the only entry it stays open. A failed save is swallowed and the
                    // screen also stays open.
                    if (Router.SupportFragmentManager.BackStackEntryCount > 0)
                    {
                        Router.SupportFragmentManager.PopBackStack();
                    }
                }
                catch
                {
                }
                finally
                {
                    progressDialog.Dismiss();
                }
            }

            await ClickEventHandler.RunAsync(asyncMethod, true, true);
        }

        private void DeleteAccountNameButton_Click(object sender, EventArgs e)
        {
            void method()
            {
                // Clearing the field also clears EditAccountName through the binding set up in
                // OnCreateView.
                AccountName.Text = "";
            }

            ClickEventHandler.Run(method);
        }

        private void ChangePasswordButton_Click(object sender, EventArgs e)
        {
            void method()
            {
                // The password change lives on the settings screen, opened with no arguments.
                Router.Add<SettingsFragment>(null);
            }

            ClickEventHandler.Run(method);
        }

        private void ChangeAvatarButton_Click(object sender, EventArgs e)
        {
            void method()
            {
                SelectImage();
            }

            ClickEventHandler.Run(method);
        }

        private void SelectImage()
        {
            var camera = "Снять фото";
            var gallery = "Выбрать фото";
            // The choice is matched by item text: the first item opens the camera, the second
            // checks permission and opens the gallery, and the third matches neither and just
            // closes the dialog.
            var items = new[] {camera, gallery, "Отменить"};
            var alert = new AlertDialog.Builder(Activity);
            alert.SetItems(items, (sender, e) =>
            {
                LogHelper.D(TAG, $"handler e.Which = {e.Which}");
                LogHelper.D(TAG, "handler sender = " + sender.ToString());
                if (items[e.Which].Equals(camera))
                {
                    OpenCamera();
                }
                else if (items[e.Which].Equals(gallery))
                {
                    CheckOpenGallery();
                }
            });
            alert.Show();
        }

        private void CheckOpenGallery()
        {
            // Three paths: permission already granted opens the gallery now; after an earlier
            // denial an indefinite snackbar waits for OK before asking; otherwise the system
            // dialog is shown at once. Both request paths answer in OnRequestPermissionsResult
            // under REQUEST_PERMISSION.
            if (ContextCompat.CheckSelfPermission(Activity,
                    Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
            {
                // Should we show an explanation?
                if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity,
                    Manifest.Permission.ReadExternalStorage))
                {
                    LogHelper.i(TAG, "ReadExternalStorage permission rationale to provide additional context.");

                    var permissions = new[] {Manifest.Permission.ReadExternalStorage};

                    void OpenPermission()
                    {
                        RequestPermissions(permissions, REQUEST_PERMISSION);
                    }

                    new SnackbarBuilder()
                        .SetText("Нет доступа к фото, мультимедиа и файлам, настоить?")
                        .SetDuration(BaseTransientBottomBar.LengthIndefinite)
                        .SetAction("OK", () => OpenPermission())
                        .Show();
                }
                else
                {
                    var permissions = new[] {Manifest.Permission.ReadExternalStorage};
                    RequestPermissions(permissions, REQUEST_PERMISSION);
                }
            }
            else
            {
                OpenGallery();
            }
        }

        private void OpenCamera()
        {
            var intent = new Intent(MediaStore.ActionImageCapture);
            // The result comes back to OnActivityResult with REQUEST_CAMERA.
            StartActivityForResult(intent, REQUEST_CAMERA);
        }

        private void OpenGallery()
        {
            var intent = new Intent();

            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            // GET_CONTENT with an image MIME type lets any app that supplies images answer; the
            // chooser forces the user to pick one, and the URI returns under REQUEST_PICK_IMAGE.
            StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), REQUEST_PICK_IMAGE);
        }

        private async void QuitOrRemoveAccountButton_Click(object sender, EventArgs e)
        {
            async Task asyncMethod()
            {
                if (IsMainUser())
                {
                    // For the signed-in user this button logs out through the host activity, which
                    // is cast to NavigationDrawerActivity, and no confirmation is shown.
                    await ((NavigationDrawerActivity) Activity).LogoutAsync();
                    return;
                }

                // For any other account a confirmation dialog with a cancel button comes first;
                // only the confirm button deletes.
                DialogBuilder.ShowDialogOneButtonsWithCancel("Отвязать номер",
                    "Вы уверены, что хотите отвязать номер?",
                    "Отвязать номер", (s, a) =>
                    {
                        void action()
                        {
                            async void actionTask()
                            {
                                var progressDialog = AndroidUtilities.ShowProgressDialog();
                                try
                                {
                                    // After deletion, if the removed account is the one the router
                                    // is showing, the activity restarts so no screen keeps using
                                    // it. Otherwise this screen closes by popping the back stack
                                    // when there is an entry.
                                    await ViewModel.DeleteAccountAsync(CancellationToken);
                                    LogHelper.D(TAG, "Router.Username = " + Router.Username + " CurrentUsername = " +
                                                     Settings.CurrentUsername);
                                    if (ViewModel.EditUsername == Router.Username)
                                        Router.RestartActivity();
                                    else if (Router.SupportFragmentManager.BackStackEntryCount > 0)
                                        Router.SupportFragmentManager.PopBackStack();
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    progressDialog.Dismiss();
                                }
                            }

                            // actionTask is async void, so the click runner returns as soon as the
                            // deletion starts, not when it ends.
                            actionTask();
                        }

                        ClickEventHandler.Run(action, true, false);
                    }, true, GetString(Resource.String.no), (s, c) =>
                    {
                        void action()
                        {
                        }

                        // The cancel button does nothing but still goes through the click runner
                        // like every other button here.
                        ClickEventHandler.Run(action);
                    });
            }

            await ClickEventHandler.RunAsync(asyncMethod, true, false);
        }
    }
}
