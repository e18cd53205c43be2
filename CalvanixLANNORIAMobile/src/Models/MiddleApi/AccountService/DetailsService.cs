/*
 * One charge in a bill's detail: the service's id and name, the sum charged and when, as text.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.AccountService
{
    public class DetailsService
    {
        public long IdService { get; set; }
        public string NameService { get; set; }
        public double SumCharge { get; set; }
        /// <summary>
        /// Formatted as "yyyy-MM-dd H:mm:ss".
        /// </summary>
        public string DateCharge { get; set; }
    }
}
