using UnityEngine;

public class LinkBtn : MonoBehaviour
{
    // Public Members

        public enum LinkBtnBehavior
        {
            RATE_US = 0,
            LIKE_US,
            NONE,
        }

        [SerializeField] private string m_identifier = string.Empty;
        [SerializeField] private LinkBtnBehavior m_behavior = LinkBtnBehavior.NONE;
        [SerializeField] private float m_priority = 0.0f;
        [SerializeField] private int m_consumables_rewarded = 0;

        private const string LIKE_US_URL = "https://studio-page.example/like-us";

    // Private Members


        private LinkBtnManager m_link_button_mgr = null;

    // Public Methods

        public void Start()
        {
            m_link_button_mgr = LinkBtnManager.get_instance();
            if(m_link_button_mgr == null)
            {
                Debug.LogWarning("Link button manager could not be found for LinkBtnHelper!");
            }

            UIButton button = gameObject.GetComponent<UIButton>();
            if(button)
            {
                button.AddInputDelegate(link_button_used);
            }
        }

        public string get_identifier()
        {
            return m_identifier;
        }

        public float get_priority()
        {
            return m_priority;
        }

        public int get_consumables_rewarded()
        {
            return m_consumables_rewarded;
        }

        public LinkBtnBehavior get_behavior()
        {
            return m_behavior;
        }

    // Private / Protected Methods
        private void go_to_URL()
        {
            if(Application.internetReachability != NetworkReachability.NotReachable)
            {
                Application.OpenURL(LIKE_US_URL);
            }
        }

    // Event Methods

        public void link_button_used(ref POINTER_INFO ptr)
        {
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && Application.internetReachability == NetworkReachability.NotReachable)
            {
                GameUIManager guimgr = GameUIManager.get_instance();
                if (guimgr)
                {
                    guimgr.display_no_internet_connection_message();
                }
                return;
            }

            if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
            {
                Player player = Player.get_instance();
                if(player)
                {
                    player.increment_current_consumable(m_consumables_rewarded, false, Player.GrabRewardType.FreeGrabs);
                }

                switch (m_behavior)
                {
                    case LinkBtnBehavior.RATE_US:
                        #if UNITY_ANDROID
                        EtceteraAndroid.askForReviewNow("Rate Us", "Would you like to rate us now?", Platforms.IsAmazon);
                        #endif
                        break;
                    case LinkBtnBehavior.LIKE_US:
                        go_to_URL();
                        break;
                    default:
                        break;
                }

                if(m_link_button_mgr)
                {
                    m_link_button_mgr.link_button_used(m_identifier);
                }
            }
        }
}
