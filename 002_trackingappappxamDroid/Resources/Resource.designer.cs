// The resource ids of the Android head, as the Android build generates them from Resources/.
namespace trackingapp_appxam.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int Tabbar = 2131427440;
            public const int Toolbar = 2131427441;
        }

        public partial class Mipmap
        {
            public const int icon = 2131558400;
        }
    }
}
