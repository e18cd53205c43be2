using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using ReactiveUI;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.ViewModels
{
    /// <summary>
    /// An error to report to the analytics, with the text the user saw.
    /// </summary>
    public class AppExceptionInfo
    {
        public string Message { get; set; }
        public Exception ExceptionApp { get; set; }
    }

    public class BaseViewModel : ReactiveObject, IExceptionThrownNotifier, IRefreshable
    {
        private string _exceptionThrown;
        private bool _isRefreshing;
        private bool _isSwitchToMainUser;
        private AppExceptionInfo _appException;

        /// <summary>
        /// Services are looked up when first used, so a screen needs only the ones it calls.
        /// </summary>
        protected IContentService _contentService => ServiceLocator.Instance.Get<IContentService>();

        protected ILocationService _locationService => ServiceLocator.Instance.Get<ILocationService>();

        protected IStringResources _stringResources => ServiceLocator.Instance.Get<IStringResources>();

        public string ExceptionThrown
        {
            get => _exceptionThrown;
            set => RaiseAndSetIfChanged(ref _exceptionThrown, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => RaiseAndSetIfChanged(ref _isRefreshing, value);
        }

        /// <summary>
        /// Set when the server refuses a linked number to the main one, so the screen goes back to
        /// the main number.
        /// </summary>
        public bool IsSwitchToMainUser
        {
            get => _isSwitchToMainUser;
            set => RaiseAndSetIfChanged(ref _isSwitchToMainUser, value);
        }

        public AppExceptionInfo AppException
        {
            get => _appException;
            set => RaiseAndSetIfChanged(ref _appException, value);
        }

        protected TRet RaiseAndSetIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            return IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref backingField, newValue, propertyName);
        }

        /// <summary>
        /// A reply of 304 Not Modified keeps the list on screen; any other reply replaces it.
        /// </summary>
        public bool IsModified<T>(List<Content<T>> current, List<Content<T>> received, HttpStatusCode statusCode)
        {
            return current == null || statusCode != HttpStatusCode.NotModified;
        }

        /// <summary>
        /// Shows the text for the exception in ExceptionThrown; a text given for the reply's status
        /// code wins over the general ones. Cancellation shows nothing.
        /// </summary>
        public virtual void HandleThrownException(Exception exception, Dictionary<HttpStatusCode, string> exceptionMessagesByStatusCode = null)
        {
            if (exception is AggregateException aggregateException)
            {
                exception = aggregateException.FirstOrDefault() ?? exception;
            }

            string message;
            switch (exception)
            {
                case OperationCanceledException _:
                    return;

                case ApiException apiException when apiException.IsForbiddenForUser():
                    IsSwitchToMainUser = true;
                    return;

                case ApiException apiException when exceptionMessagesByStatusCode != null
                                                    && exceptionMessagesByStatusCode.TryGetValue(apiException.StatusCode, out var text):
                    message = text;
                    break;

                case ApiException apiException when (int)apiException.StatusCode >= 500:
                    message = _stringResources.GeneralServerErrorWarning;
                    break;

                case ApiException apiException:
                    message = apiException.HttpMethod == HttpMethod.Get ? _stringResources.ErrorLoadingDataWarning : _stringResources.ErrorSendingDataWarning;
                    break;

                case NetworkConnectionException networkConnectionException:
                    message = networkConnectionException.Message;
                    break;

                case HttpRequestException _:
                    message = _stringResources.NoInternetAccessWarning;
                    break;

                default:
                    message = _stringResources.GeneralErrorWarning;
                    break;
            }

            LogHelper.E(GetType().Name, message, exception);
            ExceptionThrown = message;
            AppException = new AppExceptionInfo { Message = message, ExceptionApp = exception };
        }
    }
}
