/*
 * Groups resize items under one target screen aspect ratio; AndroidResizeManager applies its items
 * only when the ratio it detected equals m_aspect_ratio.
 */
using UnityEngine;

public class AndroidResize : MonoBehaviour
{

	public enum AspectRatio
	{
		NexusOne_480x800,
		Droid_480x854,
		TegraTablet_600x1024,
		HTCLegend_320x480,
		Xoom_800x1280,
	}

	[SerializeField]private AspectRatio m_aspect_ratio;
	[SerializeField]private AndroidResizeItem[] m_resize_item_list;

	public AndroidResizeItem[] get_resize_item_list()
	{
		return m_resize_item_list;
	}

	public AspectRatio get_aspect_ratio()
	{
		return m_aspect_ratio;
	}

}
