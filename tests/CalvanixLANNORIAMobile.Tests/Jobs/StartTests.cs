/*
 * Checks that a fresh start, before any sign-in, opens the guest home with the server's city
 * caption and the two newest news items.
 */
using Xunit;

namespace CalvanixLANNORIAMobile.Tests.Jobs
{
    [Collection(nameof(Phone))]
    public class StartTests
    {
        [Fact]
        public void GuestHomeShowsTheServersCitiesBannersAndTwoLatestNews()
        {
            var screen = Phone.Start().Screen();

            Assert.Contains("== NavigationDrawerActivity / HomeFragment", screen);
            Assert.Contains("textViewCaption AppCompatTextView \"Симферополь\"", screen);
            Assert.Contains("Сеть 4G запущена в Бахчисарае", screen);
            Assert.Contains("Новый салон связи в Ялте", screen);
        }
    }
}
