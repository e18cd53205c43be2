/*
 * Shows one FAQ entry by id. It reuses the matching question from the list view model when
 * IsComplete accepts it. Otherwise it fetches the entry from the "FAQ" collection and either
 * copies the description into the local item or uses the remote item when there is none. A fetched
 * entry without a description yields a warning instead of a question. Overlapping refreshes are
 * dropped through an Interlocked busy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    public class QuestionViewModel : BaseViewModel
    {
        //refresh
        private int _isBusy;

        //display
        private Content<QuestionAnswer> _question;

        public QuestionListViewModel InnerViewModel { get; set; }

        public Content<QuestionAnswer> Question
        {
            get => _question;
            set => this.RaiseAndSetIfChanged(ref _question, value);
        }

        public async Task RefreshAsync(long questionId, CancellationToken cancellationToken = default)
        {
            if (Interlocked.CompareExchange(ref _isBusy, 1, 0) == 1)
            {
                return;
            }
            IsRefreshing = true;

            try
            {
                var inner = InnerViewModel?.Questions?.FirstOrDefault(x => x.Id == questionId);
                if (inner.IsComplete())
                {
                    Question = inner;
                    // Returning inside try still runs finally, so IsRefreshing and the busy flag
                    // are reset.
                    return;
                }

                var remote = await _contentService.GetByIdAsync<QuestionAnswer>("FAQ", questionId, CacheMode.Default, cancellationToken);

                // An entry without a description counts as not found: Question keeps its earlier
                // value and ExceptionThrown gets the warning text.
                if (remote.Description.IsMissing())
                {
                    ExceptionThrown = _stringResources.QuestionNotFoundWarning;
                    return;
                }

                if (inner == null)
                {
                    inner = remote;
                }
                else
                {
                    // Only the description is copied, so the list item keeps its other fields.
                    inner.Description = remote.Description;
                }

                Question = inner;
            }
            catch (Exception e)
            {
                // Only NotFound is given a custom message; other statuses go to
                // HandleThrownException without an override.
                var message = new Dictionary<HttpStatusCode, string>
                {
                    [HttpStatusCode.NotFound] = "Здесь должен был быть ответ на вопрос, но мы его не нашли"
                };
                HandleThrownException(e, message);
            }
            finally
            {
                IsRefreshing = false;
                Interlocked.Exchange(ref _isBusy, 0);
            }
        }
    }
}
