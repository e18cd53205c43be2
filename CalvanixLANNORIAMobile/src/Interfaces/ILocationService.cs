/*
 * Supplies the last known coordinate or a default, picks a city the same way from a list the
 * caller supplies, and starts location updates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService;
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Interfaces
{
  public interface ILocationService
  {
    Task<Coordinate> GetLastLocationOrDefaultAsync();
    Task<Content<City>> GetLastCityOrDefaultAsync(List<Content<City>> cities);
    Task StartLocationUpdatesAsync();
  }
}
