// Stand-in for UnityEngine.Gizmos: editor drawing, which draws nothing here.
namespace UnityEngine
{
    public static class Gizmos
    {
        /// <summary>
        /// Starts as all-zero here, whereas Unity's Gizmos.color starts white.
        /// </summary>
        public static Color color;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }
    }
}
