// Stand-in for the metrics service's packet store: the folder its packets are saved in, under the data folder.
using System.IO;
using UnityEngine;

public static class GCMetricsAdapter
{
	// Ends with a separator: packet file names are appended to it.
	public static string SaveDirectory
	{
		get { return Path.Combine( Application.persistentDataPath, "metrics" ) + Path.DirectorySeparatorChar; }
	}
}
