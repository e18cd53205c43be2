using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class PromoteButton
    {
        public string Label { get; set; }
        public Promote Promote { get; set; }
    }

    /// <summary>
    /// What a promote button offers: a plan or a service.
    /// </summary>
    public class Promote
    {
        public Content<Plan> Tariff { get; set; }
        public Content<Service> Service { get; set; }
    }
}
