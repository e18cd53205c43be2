/*
 * Loads the terms-of-use text from the content service under the "termsOfUse" key and keeps it.
 * RefreshAsync skips the call when text is already present and ignores overlapping calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
	public class TermsOfUseViewModel : BaseViewModel
	{
		private int _isBusy = 0;

		private string _termsOfUse;

		public string TermsOfUse
		{
			get => _termsOfUse;
			set => this.RaiseAndSetIfChanged(ref _termsOfUse, value);
		}

		public async Task RefreshAsync(CancellationToken cancellationToken = default)
		{
			if (TermsOfUse.IsPresent())
			{
				return;
			}

			if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
			{
				return;
			}

			IsRefreshing = true;

			try
			{
				var content = await _contentService.GetAsync<object>("termsOfUse", Models.CacheMode.Default, cancellationToken);

				if (content.Description.IsPresent())
				{
					TermsOfUse = content.Description;

					return;
				}

				// An empty description leaves TermsOfUse unset, so the next refresh tries again.
				ExceptionThrown = _stringResources.ErrorLoadingDataWarning;
			}
			catch (Exception ex)
			{
				HandleThrownException(ex, default);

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
