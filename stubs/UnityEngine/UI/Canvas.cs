// Stand-in for UnityEngine.Canvas and RectTransformUtility: the root of a UI; a disabled canvas hides the
// elements under it. Without a camera a canvas is a screen-space overlay: its world space is screen pixels.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }

    public sealed class RectTransformUtility
    {
        // Where the line of sight through the screen point (the camera's ray, or straight into an overlay canvas)
        // meets the rectangle's plane, in the rectangle's local space; false when it runs along the plane or
        // meets it behind the camera.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, 0f), Vector3.forward);
            Vector3 normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(normal, ray.direction);
            if (Mathf.Abs(along) < 1e-6f) return false;
            float distance = Vector3.Dot(normal, rect.position - ray.origin) / along;
            if (cam != null && distance < 0f) return false;
            Vector3 local = rect.InverseTransformPoint(ray.GetPoint(distance));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
