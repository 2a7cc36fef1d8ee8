// Stand-in for UnityEngine.Rendering.CameraEvent (Unity engine): points in a camera's rendering where a
// command buffer can run.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterForwardOpaque = 11
    }
}
