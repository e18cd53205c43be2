/*
 * Backs the account screen, holding the account list and one account chosen for editing,
 * identified by EditUsername and named by EditAccountName. Refresh, rename and delete share one
 * _isBusy flag, so only one of them runs at a time; a call made while another is running returns
 * at once and does nothing. Each operation sets IsRefreshing while it works and clears it and the
 * flag in finally. Unauthorized exceptions go back to the caller, and all other exceptions go to
 * HandleThrownException. The list is read from Settings.Accounts at construction and written back
 * on every assignment to Accounts.
 */
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Reactive;
using System;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class AccountViewModel : BaseViewModel
    {
        #region Fields
        private static readonly string TAG = "AccountViewModel";
        private readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();
        /// <summary>
        /// 0 means idle and 1 means an operation is running; it only changes through Interlocked,
        /// so two concurrent calls cannot both claim it.
        /// </summary>
        private int _isBusy;

        #region Bindable fields

        /// <summary>
        /// Read once from Settings when the view model is created; later changes to Settings are
        /// not picked up unless Accounts is reassigned.
        /// </summary>
        private List<Account> _accounts = Settings.Accounts;
        private string _editAccountName;
        #endregion
        #endregion

        #region Bindable properties
        public string MainUsername { get; set; }
        public string EditUsername { get; set; }
        public string EditAccountName
        {
            get => _editAccountName;
            set => this.RaiseAndSetIfChanged(ref _editAccountName, value);
        }
        public List<Account> Accounts
        {
            get => _accounts;
            set
            {
                // Settings is written before the notification, even when the value is the same
                // instance; in that case RaiseAndSetIfChanged raises nothing.
                Settings.Accounts = value;
                this.RaiseAndSetIfChanged(ref _accounts, value);
            }
        }
        #endregion

        #region Methods
        public async Task RefreshAsync(string username, CancellationToken cancellationToken = default)
        {
            // CompareExchange returns the old value, so 1 means another refresh, rename or delete
            // already holds the flag.
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // Assigning through the property rather than the field also persists the rebuilt
                // list to Settings.
                Accounts = AccountBundle.CreateFullAccountList( await _authorizationService.GetListBundle(username, cancellationToken));
                // Re-reads the edited account's name from the fresh list; it becomes null when no
                // account has PhoneAdditional equal to EditUsername.
                EditAccountName = Accounts.Find(x => x.PhoneAdditional == this.EditUsername)?.NameAccountAdditional;
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                // Rethrown instead of handled here; the finally block still clears IsRefreshing
                // and the busy flag.
                throw;
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                IsRefreshing = false;
                // Released in finally, so a failed call cannot leave all three operations blocked.
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
        public async Task UpdateAccountNameAsync(CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                // The server update comes first; the local list is changed only if it completes
                // without throwing.
                await _authorizationService.UpdateNameAccount(
                    EditUsername,
                    EditAccountName,
                    cancellationToken);
                // The local name is updated only when the list holds an account with that phone;
                // otherwise only the server is changed.
                if (_accounts.Exists(x => x.PhoneAdditional == this.EditUsername))
                {
                    _accounts.Find(x => x.PhoneAdditional == this.EditUsername).NameAccountAdditional = EditAccountName;
                    this.Accounts = _accounts;
                }

            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
        public async Task DeleteAccountAsync(CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }

            IsRefreshing = true;

            try
            {
                await _authorizationService.DeleteAccount(
                    EditUsername,
                    cancellationToken);
                // Find returns null for an unknown phone, and Remove(null) then returns false, so
                // nothing is stored. A copy is assigned, so the change is raised.
                if (_accounts.Remove(_accounts.Find(x => x.PhoneAdditional == this.EditUsername)))
                {
                    this.Accounts = _accounts.ToList();
                }
                // If the deleted account was the current one, the current user falls back to the
                // main user, and the current username to the authorized username, or null when
                // Authorization is null.
                if (this.EditUsername == Settings.CurrentUsername)
                {
                    Settings.CurrentUser = Settings.MainUser;
                    Settings.CurrentUsername = Settings.Authorization?.Username;
                }
            }
            catch (Exception ex) when (ex.IsUnauthorized())
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleThrownException(ex);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
        #endregion
    }
}
