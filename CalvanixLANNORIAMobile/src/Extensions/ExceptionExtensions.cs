/*
 * Classifies exceptions from API calls so callers can react to expired sessions, forbidden access
 * and client errors. IsUnauthorized looks through flattened AggregateException trees as well as
 * single exceptions. It counts an AuthorizationException, or an ApiException that is a
 * Bearer-authenticated 401. IsForbiddenForUser compares the current username with the one stored
 * in the saved authorization settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Helpers;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class ExceptionExtensions
    {
        public static bool IsUnauthorized(this Exception exception)
        {
            // An AggregateException with no matching inner exception falls through to the checks
            // below, none of which match it, so it yields false.
            if (exception is AggregateException aggregateException
                && aggregateException.All().Any(x => x is AuthorizationException
                                                  || x is ApiException apiException && apiException.IsUnauthorized()))
            {
                return true;
            }

            if (exception is ApiException apiException)
            {
                return apiException.IsUnauthorized();
            }

            if (exception is AuthorizationException)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// A 401 counts only for Bearer requests; a 401 under any other authentication type is not
        /// treated as unauthorized.
        /// </summary>
        public static bool IsUnauthorized(this ApiException apiException)
        {
            return apiException.AuthenticationType == AuthenticationType.Bearer
                && apiException.StatusCode == System.Net.HttpStatusCode.Unauthorized;
        }
        
        public static bool IsForbidden(this ApiException apiException)
        {
            return apiException.StatusCode == System.Net.HttpStatusCode.Forbidden;
        }
        
        /// <summary>
        /// True only for a 403 while both usernames are set and differ, meaning the stored
        /// authorization belongs to a user other than the current one.
        /// </summary>
        public static bool IsForbiddenForUser(this ApiException apiException)
        {
            return apiException.IsForbidden()
                && Helpers.Settings.CurrentUsername.IsPresent()
                && Helpers.Settings.Authorization.IsPresent()
                && Helpers.Settings.Authorization.Username.IsPresent()
                && Helpers.Settings.CurrentUsername != Helpers.Settings.Authorization.Username;
        }
        
        /// <summary>
        /// Covers the 4xx codes except 408: 404 gives true, while 408 and 500 give false.
        /// </summary>
        public static bool IsClientException(this ApiException apiException)
        {
            return (int)apiException.StatusCode >= 400
                && (int)apiException.StatusCode < 500
                && apiException.StatusCode != System.Net.HttpStatusCode.RequestTimeout;
        }

        /// <summary>
        /// Flatten unwraps nested aggregates, so callers see only the leaf exceptions; a null input
        /// gives null.
        /// </summary>
        public static IEnumerable<Exception> All(this AggregateException aggregateException)
        {
            return aggregateException?.Flatten()?.InnerExceptions;
        }

        public static Exception FirstOrDefault(this AggregateException aggregateException)
        {
            return aggregateException?.All()?.FirstOrDefault();
        }
    }
}
