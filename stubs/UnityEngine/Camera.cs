// Stand-in for UnityEngine.Camera: the main camera and its projection between world and Screen's pixels.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    if (((Camera)o).CompareTag("MainCamera"))
                        return (Camera)o;
                }
                return null;
            }
        }

        /// <summary>
        /// This is read-only here and comes from Screen, or is 1 when the height is 0; Unity's
        /// aspect can also be set and follows the camera's viewport.
        /// </summary>
        public float aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        // Half the view's height at depth z.
        float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(l.z);
            return new Vector3((l.x / (h * aspect) + 1f) * 0.5f * Screen.width, (l.y / h + 1f) * 0.5f * Screen.height, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 l = new Vector3((position.x / Screen.width * 2f - 1f) * h * aspect, (position.y / Screen.height * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * l;
        }
    }
}
