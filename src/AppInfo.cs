// The version of this build, as shown on the options screen.
public class AppInfo : Singleton<AppInfo>
{
    public string Version
    {
        get { return "1.0"; }
    }

    public string Revision
    {
        get { return "0"; }
    }
}
