/*
 * Adjusts UI object transforms to suit the device screen. Awake maps the screen's width/height
 * ratio to an AndroidResize.AspectRatio and applies every AndroidResize set tagged with that
 * ratio. remove_ads later applies a second list of sets, using the same ratio. Each Change runs as
 * a coroutine on this component, so a delayed change can wait before it sets a transform's local
 * position or scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AndroidResizeManager : MonoBehaviour {
	[SerializeField] private AndroidResize[] m_resize_list;
	[SerializeField] private AndroidResize[] m_resize_list_remove_ads;
	
	/// <summary>
	/// Set once in Awake and reused by remove_ads. If no ratio matches, it keeps its default, which
	/// is the first enum member, NexusOne_480x800.
	/// </summary>
	private AndroidResize.AspectRatio m_ratio;

	private void Awake()
	{
		float resolution_width = Screen.width;
		float resolution_height = Screen.height;
        float aspect_ratio = resolution_width / resolution_height;
						
		// The first matching branch wins. For example, 320x480 gives 0.6666667 (HTCLegend),
		// 480x800 gives 0.6 (NexusOne), 1080x1920 gives 0.5625 (Droid) and 600x1024 gives
		// 0.5859375 (TegraTablet). A landscape screen gives a ratio above 1 and matches no branch.
		if (Mathf.Approximately(aspect_ratio, 0.6666667f))
			m_ratio = AndroidResize.AspectRatio.HTCLegend_320x480;
		else if (Mathf.Approximately(aspect_ratio, 0.6f))
			m_ratio = AndroidResize.AspectRatio.NexusOne_480x800;
		else if (Mathf.Approximately(aspect_ratio, 0.5625f) || Mathf.Approximately(aspect_ratio, 0.5620609f) || Mathf.Approximately(aspect_ratio, 0.56222546f))
			m_ratio = AndroidResize.AspectRatio.Droid_480x854;
		else if (Mathf.Approximately(aspect_ratio, 0.6f) || Mathf.Approximately(aspect_ratio, 0.5859375f))
			m_ratio = AndroidResize.AspectRatio.TegraTablet_600x1024;
		else if (Mathf.Approximately(aspect_ratio, 0.625f))
			m_ratio = AndroidResize.AspectRatio.Xoom_800x1280;
		else
            Debug.Log("No matching aspect ratio found, Resolution: " + resolution_width + "x" + resolution_height + ", Aspect Ratio: " + aspect_ratio + ", Defaulting to 400x800");

        execute_resize(m_resize_list);
	}
	
	/// <summary>
	/// Applies the remove-ads sets with the ratio that Awake found, so it must run after Awake.
	/// </summary>
	public void remove_ads()
	{
		execute_resize(m_resize_list_remove_ads);
	}
	
	/// <summary>
	/// Walks from sets to items to changes. At each level it skips a null entry with a warning that
	/// names the object's hierarchy path, and it skips any set whose ratio differs from m_ratio.
	/// </summary>
	private void execute_resize(AndroidResize[] a_resize)
    {
        if (a_resize == null)
        {
            Debug.LogWarning(GetGameObjectPath(this.gameObject) + " >>> m_resize_list is null");
            return;
        }

        foreach (var resize in a_resize)
        {
            if (resize == null)
            {
                Debug.LogWarning(GetGameObjectPath(this.gameObject) + " >>> resize is null");
                continue;
            }

            if (m_ratio != resize.get_aspect_ratio())
            {
                continue;
            }
            AndroidResizeItem[] item_list = resize.get_resize_item_list();

            if (item_list == null)
            {
                Debug.LogWarning(GetGameObjectPath(resize.gameObject) + " >>> m_resize_item_list is null");
                continue;
            }

            foreach (var item in item_list)
            {
                if (item == null)
                {
                    Debug.LogWarning(GetGameObjectPath(resize.gameObject) + " >>> item is null");
                    continue;
                }

                Change[] change_list = item.get_change_list();

                if (change_list == null)
                {
                    Debug.LogWarning(GetGameObjectPath(item.gameObject) + " >>> m_change_list is null");
                    continue;
                }

                if (item.get_game_object() == null)
                {
                    Debug.LogWarning(GetGameObjectPath(item.gameObject) + " >>> m_game_object is null");
                    continue;
                }

                foreach (var change in change_list)
                {
                    if (change == null)
                    {
                        Debug.LogWarning(GetGameObjectPath(item.gameObject) + " >>> change is null");
                        continue;
                    }

                    // StartCoroutine runs the coroutine up to its first yield at once, so a change
                    // with no delay is applied inside this call. If two changes set the same
                    // property, the one that finishes last wins: with no delays, that is the later
                    // change in the list.
                    StartCoroutine(change_coroutine(item.get_game_object().transform, change.get_change_type(), change.get_change_values(), change.get_start_later()));
                }
            }
        }
	}
	
	/// <summary>
	/// Waits only when delay is positive. The wait belongs to this component, so disabling or
	/// destroying the manager stops any pending changes. Any other change type does nothing.
	/// </summary>
	private IEnumerator change_coroutine(Transform target_transform, Change.ChangeType type, Vector3 new_value, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		
		switch(type)
		{
		case Change.ChangeType.LocalPosition:
		{
			target_transform.localPosition = new_value;
				break;
			}
		case Change.ChangeType.LocalScale:
		{
				target_transform.localScale = new_value;
				break;
			}
		}
	}

    /// <summary>
    /// Builds the path by prepending each parent's name. For example, Leaf under Panel under Canvas
    /// gives "/Canvas/Panel/Leaf".
    /// </summary>
    public static string GetGameObjectPath(GameObject obj)
    {
        string path = "/" + obj.name;
        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;
            path = "/" + obj.name + path;
        }
        return path;
    }
	
}
