// Stand-in for the ad service's banner placement: the screen edge the banner sits on.
public enum AdSystemBannerPosition
{
	Bottom
}
