/*
 * Fetches content items and lists from the middle API and keeps each response body in local
 * storage, keyed by the full request URI. The public methods only build that URI and pass it to
 * the private GetAsync. GetAsync reads the stored entry first and lets the CacheMode choose
 * between it and the network. It sends the stored ETag on a conditional request and saves each
 * fresh body with the new ETag. Results read from storage carry NotModified; fresh ones carry the
 * response status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Calvanix.LANNORIA.Mobile.Exceptions;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;
using UriBuilder = Calvanix.LANNORIA.Mobile.Helpers.UriBuilder;

namespace Calvanix.LANNORIA.Mobile.Services.MiddleApi
{
    /// <summary>
    /// Reads the middle API's content ({MapiBaseUrl}/content/{route}) and keeps each answer in the
    /// local store by its address. StatusCode is OK for a new answer and NotModified for one
    /// served from the store.
    /// </summary>
    public class ContentService : IContentService
    {
        private readonly IRequestHandler _requestHandler = ServiceLocator.Instance.Get<IRequestHandler>();
        private readonly IStorageService _storageService = ServiceLocator.Instance.Get<IStorageService>();
        /// <summary>
        /// Trailing slashes are trimmed before "/content/" is added, so the base ends in exactly
        /// one slash whether or not MapiBaseUrl has one.
        /// </summary>
        private readonly Uri _baseUri = new Uri(AppBuildSettings.MapiBaseUrl.TrimEnd('/') + "/content/");

        public Task<Content<T>> GetAsync<T>(string route, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default)
        {
            // For route "news" the path becomes "news/single"; the by-id and external-id methods
            // below give "news/42" and "news/external/42" for id 42.
            return GetAsync<Content<T>>(new UriBuilder(_baseUri).Path(route + "/single"), cacheMode, cancellationToken);
        }

        public Task<Content<T>> GetByIdAsync<T>(string route, long id, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default)
        {
            return GetAsync<Content<T>>(new UriBuilder(_baseUri).Path($"{route}/{id}"), cacheMode, cancellationToken);
        }

        public Task<Content<T>> GetByExternalId<T>(string route, long externalId, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default)
        {
            return GetAsync<Content<T>>(new UriBuilder(_baseUri).Path($"{route}/external/{externalId}"), cacheMode, cancellationToken);
        }

        public Task<ContentList<T>> GetAllAsync<T>(string route, int? page = null, int? count = null, string orderBy = null, string eventPeriod = null, bool includeDescription = false, bool includeMetadata = true, string excludeMetadata = null, List<(string Name, object Value)> parameters = null, CacheMode cacheMode = CacheMode.Default, CancellationToken cancellationToken = default)
        {
            // All seven pairs are passed even when a value is null; how a null value appears in
            // the URI is left to UriBuilder.Query.
            var query = new List<(string name, object value)>
            {
                ("page", page),
                ("count", count),
                ("orderBy", orderBy),
                ("eventPeriod", eventPeriod),
                ("includeDescription", includeDescription),
                ("includeMetadata", includeMetadata),
                ("excludeMetadata", excludeMetadata)
            };
            if (parameters != null)
            {
                // The caller's pairs are appended after the fixed ones. The tuple element names
                // differ from this list's, but names are not part of a tuple type, so AddRange
                // accepts them.
                query.AddRange(parameters);
            }
            return GetAsync<ContentList<T>>(new UriBuilder(_baseUri).Path(route).Query(query), cacheMode, cancellationToken);
        }

        /// <summary>
        /// Default asks the network, sending the stored answer's ETag; CacheElseNetwork asks the
        /// network only when nothing is stored; NetworkElseCache falls back to the stored answer
        /// when the network fails.
        /// </summary>
        private async Task<TContent> GetAsync<TContent>(Uri uri, CacheMode cacheMode, CancellationToken cancellationToken)
            where TContent : class, IContent
        {
            // The same string is the storage key when saving, so each distinct route, id or query
            // has its own cache entry.
            var entity = await _storageService.GetAsync<ContentServiceEntity>(uri.ToString());
            if (cacheMode == CacheMode.CacheElseNetwork && entity != null)
            {
                return FromStore<TContent>(entity);
            }

            try
            {
                var request = new HttpRequestMessageBuilder()
                    .Method(HttpMethod.Get)
                    .Uri(uri)
                    .Accept("application/json");
                // With a stored ETag the request is conditional; RequestHandler lets a 304 answer
                // through instead of throwing, so it can be served from storage.
                if (entity?.ETag != null)
                {
                    request.Header("If-None-Match", entity.ETag);
                }

                HttpResponseMessage response = await _requestHandler.MakeRequestAsync(request, AuthenticationType.None, cancellationToken);
                if (response.StatusCode == HttpStatusCode.NotModified && entity != null)
                {
                    return FromStore<TContent>(entity);
                }

                var content = await response.Content.ReadAsStringAsync();
                var result = JsonConvert.DeserializeObject<TContent>(content);
                result.StatusCode = response.StatusCode;
                // The stored entry's Id is kept, null when none was found, so CreateOrUpdateAsync
                // gets the same record. The raw JSON text is saved, not the parsed object, and
                // LastAccessed is stamped with the current time.
                await _storageService.CreateOrUpdateAsync(new ContentServiceEntity
                {
                    Id = entity?.Id,
                    Key = uri.ToString(),
                    ETag = response.Headers.ETag?.Tag,
                    Content = content,
                    LastAccessed = DateTimeOffset.Now
                });
                return result;
            }
            catch (NetworkConnectionException) when (cacheMode == CacheMode.NetworkElseCache && entity != null)
            {
                // Only a connection failure, with NetworkElseCache and a stored entry, falls back
                // to storage; otherwise the exception goes on to the next clause.
                return FromStore<TContent>(entity);
            }
            catch (Exception exception) when (exception is IContentServiceException contentServiceException)
            {
                // The stored entry, possibly null, is attached to the exception before it is
                // rethrown; the bare throw keeps the original stack trace.
                contentServiceException.ContentServiceEntity = entity;
                throw;
            }
        }

        private static TContent FromStore<TContent>(ContentServiceEntity entity)
            where TContent : IContent
        {
            var result = JsonConvert.DeserializeObject<TContent>(entity.Content);
            result.StatusCode = HttpStatusCode.NotModified;
            return result;
        }
    }
}
