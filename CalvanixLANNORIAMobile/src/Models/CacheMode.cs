/*
 * Read caching strategies; Default (0) is the default argument in IContentService.
 */
namespace Calvanix.LANNORIA.Mobile.Models
{
  public enum CacheMode
  {
    Default,
    CacheElseNetwork,
    NetworkElseCache
  }
}
