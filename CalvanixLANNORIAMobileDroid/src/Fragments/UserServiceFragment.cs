/*
 * Shows a service for a given user and lets that user turn it on or off. The user name comes from
 * the arguments in OnCreate and is read again before a reload when it is still missing. The button
 * reflects the service's activation status; a click asks for confirmation through ChangeService,
 * and the confirmed request goes through ToggleAsync, which reports the outcome in a dialog. A
 * failed reload or an unauthorized toggle restarts the activity on a route carrying this service's
 * ids.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using Calvanix.LANNORIA.Mobile.Droid.Extensions;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Droid.Views;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class UserServiceFragment : ServiceFragment<UserServiceViewModel>
    {
        /// <summary>
        /// ChangeService is static, so the request is passed in through this delegate rather than
        /// called on a fragment instance.
        /// </summary>
        public delegate Task ChangeServiceDelegate(long externalId, bool state);

        public override void OnCreate(Bundle savedInstanceState)
        {
            // The base OnCreate can start RefreshAsync, which runs up to its first await before
            // the next line sets the user name; RefreshAsync therefore reads the name from the
            // arguments itself.
            base.OnCreate(savedInstanceState);
            ViewModel.Username = Arguments.GetString("username");
        }

        protected override async Task RefreshAsync()
        {
            var serviceId = Arguments.GetLong("id");
            var serviceExternalId = Arguments.GetLong("externalId");

            if (ViewModel.Username.IsMissing())
            {
                ViewModel.Username = Arguments.GetString("username");
            }

            try
            {
                // Both ids are passed together, and id 0 is passed as is.
                await ViewModel.RefreshAsync(serviceId, serviceExternalId, CancellationToken);
            }
            catch
            {
                // Any failure restarts the activity on a route carrying both ids, so the same
                // service opens again.
                var uri = $"volnaapp://content/service/{serviceId}?externalId={serviceExternalId}";
                Router.RestartActivity(uri);
            }
        }

        protected override void SetButtonAppearance()
        {
            // The button is hidden when the service is not activatable or its status says it
            // cannot be activated.
            if (!ViewModel.Service.Metadata.IsActivatable ||
                ViewModel.Service.Metadata.ActivationStatus == ActivationStatus.CannotBeActivated)
            {
                _button.Visibility = ViewStates.Gone;
                return;
            }

            // Pending shows a disabled button; a status outside these three cases changes neither
            // text nor enabled state but still shows the button below.
            switch (ViewModel.Service.Metadata.ActivationStatus)
            {
                case ActivationStatus.CanBeActivated:
                    _button.SetText(Resource.String.toggle_service_on);
                    _button.Enabled = true;
                    break;
                case ActivationStatus.Activated:
                    _button.SetText(Resource.String.toggle_service_off);
                    _button.Enabled = true;
                    break;
                case ActivationStatus.Pending:
                    _button.SetText(Resource.String.toggle_service_pending);
                    _button.Enabled = false;
                    break;
            }

            _button.Visibility = ViewStates.Visible;
        }

        protected override void Button_Click(object sender, EventArgs e)
        {
            ClickEventHandler.Run(() =>
            {
                var service = ViewModel.Service;

                // Maps the status to the state to request: can be activated asks to turn on,
                // activated asks to turn off, and any other status, such as pending, gives null so
                // the click does nothing.
                var state = service.Metadata.ActivationStatus switch
                {
                    ActivationStatus.CanBeActivated => true,
                    ActivationStatus.Activated => false,
                    _ => (bool?) null
                };

                if (!state.HasValue)
                    return;

                ChangeService(service, state, (externalId, s) => ToggleAsync(externalId, s));
            }, true, false);
        }

        public static void ChangeService(Models.MiddleApi.Shared.Content<Models.MiddleApi.ContentService.Service> service,
            bool? state, ChangeServiceDelegate changeServiceAsync)
        {
            // state must be non-null here; the verb for turning on or off is used both in the
            // title and on the confirming button.
            var action = state.Value ? "Подключить" : "Отключить";
            var option = service.Metadata.Option ? "опцию" : "услугу";

            var dialogBuilder = new DialogBuilder()
                .SetTitle($"{action} {option} «{service.Title}»?")
                .SetPositiveButton(action, async () => { await changeServiceAsync(service.ExternalId, state.Value); })
                .EnableNegativeButton();

            string description = null;
            // Extra text is built only when turning on: the activation price first, then the
            // message after a blank line. With both present the dialog shows the price line, an
            // empty line and the message; with only the message, the message alone.
            if (state.Value && service.Metadata.ActivationPrice.IsPresent())
            {
                description = "Стоимость подключения — " + service.Metadata.ActivationPrice;
            }

            if (state.Value && service.Metadata.Message.IsPresent())
            {
                if (description.IsMissing())
                {
                    description = service.Metadata.Message;
                }
                else
                {
                    description += "\n\n" + service.Metadata.Message;
                }
            }

            // When turning off, or when neither value is present, the dialog has a title but no
            // message.
            if (description.IsPresent())
            {
                dialogBuilder.SetMessage(description);
            }

            dialogBuilder.Show();
        }

        private async Task ToggleAsync(long externalId, bool state)
        {
            // Dismissed in finally, so the progress dialog closes on success and on every error
            // path.
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                await ViewModel.ToggleServiceAsync(externalId, state);
                // After success the button is disabled and shows an in-progress text locally; the
                // service is not reloaded here.
                _button.Enabled = false;
                _button.Text = "В процессе " + (state ? "подключения" : "отключения") + "...";
                new DialogBuilder()
                    .SetTitle("Заявка принята")
                    .SetMessage("Услуга будет " + (state ? "подключена" : "отключена") + " в ближайшее время")
                    .EnablePositiveButton()
                    .Show();
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                // The unauthorized filter comes before the other catches, so these errors restart
                // the activity on the current service's route instead of showing an error dialog.
                var uri = $"volnaapp://content/service/{ViewModel.Service.Id}?externalId={ViewModel.Service.ExternalId}";
                Router.RestartActivity(uri);
            }
            catch (ApiException apiException)
            {
                var dialogBuilder = new DialogBuilder()
                    .SetTitle("Ошибка при " + (state ? "подключении" : "отключении") + " услуги")
                    .EnablePositiveButton();

                // The reason is shown only when the error body deserializes into a Failure whose
                // reason is present; otherwise the dialog has a title alone.
                var reason = apiException.GetDeserializedContentOrDefault<Failure>()?.Reason;
                if (reason.IsPresent())
                {
                    dialogBuilder.SetMessage(reason);
                }

                dialogBuilder.Show();
            }
            catch
            {
                // Any other exception gets the same error title with no message.
                new DialogBuilder()
                    .SetTitle("Ошибка при " + (state ? "подключении" : "отключении") + " услуги")
                    .EnablePositiveButton()
                    .Show();
            }
            finally
            {
                progressDialog.Dismiss();
            }
        }
    }
}
