/*
 * Fetches a user's account bundles through the authorization service and flattens them with
 * AccountBundle.CreateFullAccountList. The result is stored both on the view model and in
 * Settings. A busy flag makes overlapping refreshes return at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
	using Settings = Calvanix.LANNORIA.Mobile.Helpers.Settings;

	public class WidgetViewModel : BaseViewModel
	{
		private static readonly string TAG = "WidgetViewModel";

		readonly IAuthorizationService _authorizationService = ServiceLocator.Instance.Get<IAuthorizationService>();

		private int _isBusy = 0;

		private List<Account> _accounts;

		public List<Account> Accounts
		{
			get => _accounts;
			set
			{
				Settings.Accounts = value;
				this.RaiseAndSetIfChanged(ref _accounts, value);
			}
		}

		public async Task RefreshAccountBundlesAsync(string username, CancellationToken cancellationToken = default)
		{
			if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
			{
				return;
			}

			IsRefreshing = true;

			try
			{
				Accounts = AccountBundle.CreateFullAccountList(await _authorizationService.GetListBundle(username, cancellationToken));
				return;
			}
			catch (Exception ex) when (ex.IsUnauthorized())
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleThrownException(exception, default);
				return;
			}
			finally
			{
				IsRefreshing = false;

				Interlocked.Exchange(ref _isBusy, 0);
			}
		}
	}
}
