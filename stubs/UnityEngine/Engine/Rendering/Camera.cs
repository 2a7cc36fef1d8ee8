// Stand-in for UnityEngine.Camera (Unity engine): renders nothing here. Camera.main is the first enabled
// camera of an active object tagged "MainCamera". WorldToScreenPoint is computed for real from the camera's
// transform and a plain perspective projection (vertical field of view, the screen's aspect): x and y in
// pixels from the bottom left, z the distance in front of the camera. Command buffers added are taken.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                        return camera;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public DepthTextureMode depthTextureMode { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float depth = local.z;
            float ndcX = local.x / (depth * tanHalf * aspect);
            float ndcY = local.y / (depth * tanHalf);
            return new Vector3((ndcX + 1f) * 0.5f * pixelWidth, (ndcY + 1f) * 0.5f * pixelHeight, depth);
        }
    }
}
