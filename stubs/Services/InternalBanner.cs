// Stand-in for the ad service's house banner. It raises OnTouchedBannerEvent when the player touches it; the
// stand-in draws no banner, so nothing touches it.
using System;

public static class InternalBanner
{
	public static event Action<AppType> OnTouchedBannerEvent;
}
