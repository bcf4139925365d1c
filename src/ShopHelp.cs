/*
 * Shows a help text box just above this object's button and hides it again after m_time_to_live
 * seconds or when hideHelp is called. init must run first: it finds the button, and the box's
 * TextMesh and ForceDeactivate. Only when all of these are present does it hide the box and let
 * showHelp work.
 */
using UnityEngine;
using System.Collections;

public class ShopHelp : MonoBehaviour
{
    [SerializeField]
    private string m_help_text = string.Empty;

    [SerializeField]
    private GameObject m_text_box;

    [SerializeField]
    private float m_time_to_live = 2.0f;

    [SerializeField]
    private Vector3 m_offset = new Vector3(0, 0.075f, 0);

    private UIButton m_associated_button;

    private TextMesh m_textMesh;
    private ForceDeactivate m_forceDeactivate;

    private bool m_canShow = false;
    private bool m_showing = false;

    public void init()
    {
        m_associated_button = gameObject.GetComponent<UIButton>();

        if ((!m_associated_button) || (!m_text_box))
        {
            Debug.Log("Incomplete declaration of ShopHelp");
            return;
        }

        m_textMesh = m_text_box.GetComponent<TextMesh>();
        m_forceDeactivate = m_text_box.GetComponent<ForceDeactivate>();

        if ((!m_textMesh) || (!m_forceDeactivate))
        {
            Debug.Log("Incomplete declaration of Help Textbox");
            return;
        }

        m_forceDeactivate.stay_disabled = true;
        m_forceDeactivate.gameObject.active = false;
        m_canShow = true;
    }

    public void showHelp()
    {
        if (m_canShow)
        {
            m_textMesh.text = m_help_text;

            // The box takes this object's world position and then moves by m_offset in its
            // parent's space, so the default offset lifts it 0.075 above the button.
            m_text_box.transform.localPosition = gameObject.transform.localPosition;
            m_text_box.transform.position = gameObject.transform.position;
            m_text_box.transform.localPosition += m_offset;

            // stay_disabled is cleared before the box is activated, and it is set again whenever
            // the box is hidden.
            m_forceDeactivate.stay_disabled = false;
            m_forceDeactivate.gameObject.active = true;

            // An older timer is stopped first, so it cannot hide this popup early.
            StopAllCoroutines();
            StartCoroutine(waitToDie());
        }
    }

    public void hideHelp()
    {
        if (m_showing)
        {
            StopAllCoroutines();

            m_showing = false;

            m_forceDeactivate.stay_disabled = true;
            m_forceDeactivate.gameObject.active = false;
        }
    }

    /// <summary>
    /// m_showing is true only while this timer runs, which is why hideHelp does nothing after the
    /// box has timed out.
    /// </summary>
    private IEnumerator waitToDie()
    {
        m_showing = true;

        yield return new WaitForSeconds(m_time_to_live);

        m_showing = false;

        m_forceDeactivate.stay_disabled = true;
        m_forceDeactivate.gameObject.active = false;
    }

    public UIButton get_shop_help_button()
    {
        return m_associated_button;
    }
}
