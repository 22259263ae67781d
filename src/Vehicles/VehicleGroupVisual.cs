/*
 * Draws a world-space marker for a vehicle formation. Update keeps it 100 units above
 * FollowTransform, and a handler on RenderPipelineManager.beginCameraRendering rescales and turns
 * it before each camera renders. InitializeAll sets the icons, colour, label and follow target
 * together, and each setter can also be called alone later.
 */
using TMPro;
using Falcon.Factions;
using UnityEngine;
using UnityEngine.Rendering;
using Falcon;
using Shapes;

namespace Falcon.Vehicles
{
    public class VehicleGroupVisual : MonoBehaviour
    {
        [SerializeField] private TextMeshPro IconText;
        [SerializeField] private TextMeshPro StatusText;

        [SerializeField] private GameObject ArmorIcon;
        [SerializeField] private GameObject InfantryIcon;
        [SerializeField] private GameObject AirDefenseIcon;
        [SerializeField] private GameObject MissileIcon;
        [SerializeField] private GameObject GunIcon;
        [SerializeField] private GameObject CombinedIcon;

        public Transform FollowTransform;

        /// <summary>
        /// Removing the handler in OnDisable stops the static event from calling a disabled or
        /// destroyed marker.
        /// </summary>
        private void OnEnable()
        {
            RenderPipelineManager.beginCameraRendering += BillboardToCamera;
        }

        private void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= BillboardToCamera;
        }

        private void Update()
        {
            if (FollowTransform != null)
            {
                transform.position = FollowTransform.position + Vector3.up * 100f;
            }
        }

        /// <summary>
        /// Runs once per rendering camera, so the last camera's values remain. Example: at 1000
        /// units, 1000/100 = 10 (clamped to 1–50), times 1.25 is 12.5, and a 60° field of view over
        /// 60 keeps it at 12.5; at 30° it becomes 6.25. Using the camera's forward keeps the marker
        /// parallel to the view plane.
        /// </summary>
        private void BillboardToCamera(ScriptableRenderContext ctx, Camera cam)
        {
            float dist = Mathf.Clamp(Vector3.Distance(cam.transform.position, transform.position) / 100, 1f, 50f);

            dist *= 1.25f;
            float fov = cam.fieldOfView / 60;
            dist *= fov;

            transform.localScale = Vector3.one * dist;
            transform.rotation = Quaternion.LookRotation(cam.transform.forward, Vector3.up);
        }

        public void InitializeAll(string name, FormationType iconType, Color color, Transform followTarget)
        {
            SetIconType(iconType);
            SetColor(color);
            SetName(name);
            FollowTransform = followTarget;
        }

        /// <summary>
        /// Icons stack. Mechanized shows armour and infantry, AirDefenseMissile shows air defence
        /// and missile, AirDefenseCombined adds missile and combined, and AirDefenseGun shows air
        /// defence and gun.
        /// </summary>
        public void SetIconType(FormationType type)
        {
            ArmorIcon.SetActive(type == FormationType.Armor || type == FormationType.Mechanized);
            InfantryIcon.SetActive(type == FormationType.Mechanized);
            AirDefenseIcon.SetActive(type == FormationType.AirDefense || type == FormationType.AirDefenseCombined || type == FormationType.AirDefenseGun || type == FormationType.AirDefenseMissile);
            MissileIcon.SetActive(type == FormationType.AirDefenseMissile || type == FormationType.AirDefenseCombined);
            GunIcon.SetActive(type == FormationType.AirDefenseGun);
            CombinedIcon.SetActive(type == FormationType.AirDefenseCombined);
        }

        public void SetName(string name)
        {
            IconText.text = name;
        }

        public void SetStatus(string status, string option)
        {
            StatusText.text = $"{status}\n{option}";
        }

        public void SetColor(Color color)
        {
            // Passing true includes inactive children, so icons hidden by SetIconType also take
            // the colour.
            ShapeRenderer[] shapes = GetComponentsInChildren<ShapeRenderer>(true);

            foreach (ShapeRenderer shape in shapes)
            {
                shape.Color = color;
            }

            TextMeshPro[] text = GetComponentsInChildren<TextMeshPro>(true);

            foreach (TextMeshPro t in text)
            {
                t.color = color;
            }
        }
    }
}
