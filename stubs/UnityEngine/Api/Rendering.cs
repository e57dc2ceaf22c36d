// Stand-in for Unity's UnityEngine.Sprite, Renderer, SpriteRenderer, Camera, Ray, RaycastHit, Collider, Collider2D,
// Physics and RectTransformUtility (headless engine; see README "Stand-ins"). Nothing is drawn and there is no
// physics: a raycast hits nothing. The camera's projection is plain perspective math on its transform.
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite() { }
        // Host API: a blank placeholder sprite with this name.
        public Sprite(string spriteName) { name = spriteName; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Collider2D : Behaviour
    {
        // No 2D physics shapes exist here, so no point lies inside.
        public bool OverlapPoint(Vector2 point) => false;
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int pixelWidth = 1920, pixelHeight = 1080;

        // The first enabled, active camera tagged MainCamera, else the first enabled, active camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float Focal => pixelHeight * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);

        // Screen x/y in pixels (origin bottom-left) and z = depth along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Focal, z = local.z == 0f ? 1e-6f : local.z;
            return new Vector3(pixelWidth * 0.5f + local.x * f / z, pixelHeight * 0.5f + local.y * f / z, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float f = Focal;
            Vector3 local = new Vector3((position.x - pixelWidth * 0.5f) / f, (position.y - pixelHeight * 0.5f) / f, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public static class RectTransformUtility
    {
        // Where the screen point's ray (from the camera, or straight into the screen when cam is null)
        // meets the rectangle's plane; false when the ray runs parallel to it.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), new Vector3(0f, 0f, 1f)) : cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Vector3 n = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(ray.direction, n);
            if (Math.Abs(denom) < 1e-6f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / denom;
            worldPoint = ray.GetPoint(t);
            return true;
        }
    }
}
