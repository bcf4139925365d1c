// Stand-in for UnityEngine's Camera: Camera.main, and a simple orthographic projection the host can invert:
// the screen centre looks along the camera's forward from its position; one world unit spans
// Screen.height / (2 * orthographicSize) pixels along the camera's right and up.
// Screen point (sx, sy) -> ray from position + rotation * ((sx - W/2) / ppu, (sy - H/2) / ppu, 0) along forward;
// WorldToScreenPoint is the inverse (z is the distance along forward).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // Host: half the view's height in world units.
        public float orthographicSize = 5f;

        // The first enabled camera on an active scene object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineCore.live_objects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy && go.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        private float pixels_per_unit
        {
            get { return Screen.height / (2f * orthographicSize); }
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float ppu = pixels_per_unit;
            Vector3 offset = new Vector3((position.x - Screen.width * 0.5f) / ppu, (position.y - Screen.height * 0.5f) / ppu, 0f);
            return new Ray(transform.position + transform.rotation * offset, transform.forward);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        // Host: the screen point of a world position (the inverse of ScreenPointToRay).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float ppu = pixels_per_unit;
            Vector3 local = Quaternion.inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x * ppu + Screen.width * 0.5f, local.y * ppu + Screen.height * 0.5f, local.z);
        }
    }
}
