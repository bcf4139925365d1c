// Stand-in for the metrics service's event levels. A level is a number; Metrics drops events below its threshold.
// The A/B packet's "CoreTech_MetricsLevel 30" keeps every level the game tracks; a higher threshold drops the
// lower levels first.
public enum MetricsLevel
{
	Low = 30,
	EVENT = 40,
	CUSTOM = 50,
	LEVEL = 60,
	LEVEL_UP = 70
}
