/*
 * Gives Android the factory that builds the large widget's list rows, creating a new one on each
 * request using the application context.
 */
namespace Calvanix.LANNORIA.Mobile.Droid.Widget
{
    using Android.App;
    using Android.Content;
    using Android.Widget;

    [Service(Permission = "android.permission.BIND_REMOTEVIEWS", Exported = false)]
    public class WidgetLargeService : RemoteViewsService
    {
        public override IRemoteViewsFactory OnGetViewFactory(Intent intent)
        {
            return new WidgetLargeListFactory(ApplicationContext);
        }
    }
}
