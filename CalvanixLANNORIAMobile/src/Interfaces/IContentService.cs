/*
 * Declares generic reads of content by route: a single item, an item by id or by external id, and
 * a paged, filtered list. Each read takes a CacheMode, Default unless given, that chooses between
 * cached and network data.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IContentService
  {
    Task<Content<T>> GetAsync<T>(
      string route,
      CacheMode cacheMode = CacheMode.Default,
      CancellationToken cancellationToken = default
    );

    Task<Content<T>> GetByIdAsync<T>(
      string route,
      long id,
      CacheMode cacheMode = CacheMode.Default,
      CancellationToken cancellationToken = default
    );

    Task<Content<T>> GetByExternalId<T>(
      string route,
      long externalId,
      CacheMode cacheMode = CacheMode.Default,
      CancellationToken cancellationToken = default
    );

    /// <summary>
    /// page, count and orderBy stay null unless set, extra named values go in parameters as pairs,
    /// and includeMetadata is the only flag that defaults to true.
    /// </summary>
    Task<ContentList<T>> GetAllAsync<T>(
      string route,
      int? page = null,
      int? count = null,
      string orderBy = null,
      string eventPeriod = null,
      bool includeDescription = false,
      bool includeMetadata = true,
      string excludeMetadata = null,
      List<(string Name, object Value)> parameters = null,
      CacheMode cacheMode = CacheMode.Default,
      CancellationToken cancellationToken = default
    );
  }
}
