/*
 * Loads the question-and-answer content stored under the "FAQ" key from the content service and
 * groups it into categories with ToCategoryList. It exposes both the grouped list and a flat view
 * of every entry. RefreshAsync is guarded so that overlapping calls never start a second load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
	public class QuestionListViewModel : BaseViewModel
	{
		private int _isBusy = 0;

		private List<Category<QuestionAnswer>> _categories;

		public List<Category<QuestionAnswer>> Categories
		{
			get => _categories;
			set => this.RaiseAndSetIfChanged(ref _categories, value);
		}

		public IEnumerable<Content<QuestionAnswer>> Questions =>
			Categories?.SelectMany(x => x);

		public async Task RefreshAsync(CancellationToken cancellationToken = default)
		{
			// CompareExchange returns the old flag value. A 1 means a refresh is already running,
			// so this call returns at once instead of waiting for it.
			if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
			{
				return;
			}

			IsRefreshing = true;

			try
			{
				var response = await _contentService.GetAllAsync<QuestionAnswer>("FAQ", default, default, default, default, false, true, default, default, Models.CacheMode.Default, cancellationToken);
				Categories = response.List.ToCategoryList();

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
