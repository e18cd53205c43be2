/*
 * Lists a user's services, lets them open one, and lets them switch a service on or off. Tapping
 * opens UserServiceFragment with the service's id and externalId and a view model wrapping this
 * list's. Flipping a switch shows a confirmation dialog: confirming runs ToggleAsync, and
 * cancelling puts the switch back. ToggleAsync shows progress, asks the view model to toggle, then
 * shows a success dialog or an error dialog that also reverts the switch. If the user is
 * unauthorized, the activity restarts on a services link instead.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Calvanix.LANNORIA.Mobile.Droid.Adapters;
using Calvanix.LANNORIA.Mobile.Droid.Helpers;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using Calvanix.LANNORIA.Mobile.ViewModels;

namespace Calvanix.LANNORIA.Mobile.Droid.Fragments
{
    public class UserServicePreviewListFragment : ServicePreviewListFragment<UserServiceListViewModel>
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The arguments must carry "username"; it is read after base.OnCreate.
            ViewModel.Username = Arguments.GetString("username");
        }

        /// <summary>
        /// Wires tap and switch events onto the adapter the base class hands over.
        /// </summary>
        protected override void OnServiceListAdapterSet(ServicesAdapter adapter)
        {
            adapter.ItemClick += Adapter_ItemClick;
            adapter.SwitchCheckedChange += Adapter_SwitchCheckedChange;
        }

        private void Adapter_ItemClick(object sender, EventArgs<Content<Service>> e)
        {
            Router.Add(new UserServiceFragment
            {
                Arguments = new BundleBuilder()
                    .PutLong("id", e.Value.Id)
                    .PutLong("externalId", e.Value.ExternalId),
                ViewModel = new UserServiceViewModel
                {
                    InnerViewModel = ViewModel
                },
            });
        }

        private void Adapter_SwitchCheckedChange(object sender, EventArgs<Content<Service>, bool> e)
        {
            // The sender is kept as ISilentSwitch so SetSilently can later restore its previous
            // position.
            var @switch = (ISilentSwitch)sender;
            var service = e.Value1;
            var state = e.Value2;
            // The action word follows the requested state (connect or disconnect), and the subject
            // word follows whether the service is an option.
            var actionString = state ? "Подключить" : "Отключить";
            var subjectString = service.Metadata.Option ? "опцию" : "услугу";

            var dialogBuilder = new DialogBuilder()
                .SetTitle($"{actionString} {subjectString} «{service.Title}»?")
                .SetPositiveButton(actionString, async () => await ToggleAsync(service, state, @switch))
                .SetNegativeButton(() => @switch.SetSilently(!state));

            // A message is only built when enabling. The activation price comes first, then the
            // service's own message after a blank line; with neither, the dialog shows only the
            // title.
            string message = null;

            if (state && service.Metadata.ActivationPrice.IsPresent())
            {
                message = $"Стоимость подключения — {service.Metadata.ActivationPrice}";
            }

            if (state && service.Metadata.Message.IsPresent())
            {
                if (message.IsMissing())
                {
                    message = service.Metadata.Message;
                }
                else
                {
                    message += "\n\n" + service.Metadata.Message;
                }
            }

            if (message.IsPresent())
            {
                dialogBuilder.SetMessage(message);
            }

            dialogBuilder.Show();
        }

        private async Task ToggleAsync(Content<Service> service, bool state, ISilentSwitch @switch)
        {
            // The progress dialog is dismissed in finally on every path, including after a restart
            // or an error dialog.
            var progressDialog = AndroidUtilities.ShowProgressDialog();

            try
            {
                await ViewModel.ToggleAsync(service.ExternalId, state);

                new DialogBuilder()
                    .SetTitle("Заявка принята")
                    .SetMessage($"Услуга будет {(state ? "подключена" : "отключена")} в ближайшее время")
                    .EnablePositiveButton()
                    .Show();
            }
            catch (Exception e) when (e.IsUnauthorized())
            {
                Router.RestartActivity("volnaapp://content/services/0000");
            }
            catch (ApiException e)
            {
                // The request failed, so the switch is returned to its former position.
                @switch.SetSilently(!state);

                var dialogBuilder = new DialogBuilder()
                    .SetTitle($"Ошибка при {(state ? "подключении" : "отключении")} услуги")
                    .EnablePositiveButton();

                // The error body's Reason is shown when it can be read as a Failure; otherwise the
                // dialog has only its title.
                var reason = e.GetDeserializedContentOrDefault<Failure>()?.Reason;

                if (reason.IsPresent())
                {
                    dialogBuilder.SetMessage(reason);
                }

                dialogBuilder.Show();
            }
            catch
            {
                @switch.SetSilently(!state);

                new DialogBuilder()
                    .SetTitle($"Ошибка при {(state ? "подключении" : "отключении")} услуги")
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
