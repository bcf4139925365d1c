// Stand-in for the Android display-metrics plugin: the screen's density in dots per inch.
using UnityEngine;

public static class DisplayMetricsAndroid
{
	public static int DensityDPI
	{
		get { return (int)Screen.dpi; }
	}
}
