/*
 * Generic storage for IDatabaseEntity types: entities are fetched by int id or string key, created
 * or updated in one call, and deleted by key, all at once, or by a TimeSpan. The class and new()
 * constraints let implementations construct entities themselves.
 */
using System;
using System.Threading.Tasks;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface IStorageService
  {
    Task<T> GetAsync<T>(int id) where T : class, IDatabaseEntity, new();
    Task<T> GetAsync<T>(string key) where T : class, IDatabaseEntity, new();
    Task<T> CreateOrUpdateAsync<T>(T entity) where T : class, IDatabaseEntity, new();
    Task DeleteAsync<T>(string key) where T : class, IDatabaseEntity, new();
    Task DeleteAllAsync<T>() where T : class, IDatabaseEntity, new();
    Task DeleteAllAsync<T>(TimeSpan timeSpan) where T : class, IDatabaseEntity, new();
  }
}
