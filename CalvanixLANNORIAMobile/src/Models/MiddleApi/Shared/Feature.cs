/*
 * One key and value pair describing a plan or service.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared
{
    public class Feature
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
