// Stand-in for the ad service's record of the app a touched house banner advertises. No house banner is drawn
// here, so it carries nothing.
public class AppType
{
}
