/*
 * A scene test harness that spawns a vehicle group or formation at its own transform and steers it
 * with the right mouse button. FixedUpdate casts a ray from the main camera through the screen
 * center onto the terrain layer and stores the hit in MousePosition. Update sends that point to
 * whichever group or formation currently exists, and DrawShapes marks it with a ring and a
 * vertical line. The spawn methods load faction and vehicle data first, and the destroyed events
 * clear the stored references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Falcon.Vehicles.Testing
{
    public class JVehicleFormationTesting : ImmediateModeShapeDrawer
    {
        [Header("Formations")]
        public List<FormationElement> FormationUnits = new List<FormationElement>
        {
            new FormationElement("M60A1", 4),
            new FormationElement("M60A1", 4),
            new FormationElement("M113", 4),
        };

        public string FormationName = "Thunder";

        public Factions.FormationType FormationType = Factions.FormationType.Armor;

        public int FormationSize = 4;

        [Header("Group")]
        public string GroupName = "Thunder";

        public string GroupUnits = "M60A1";

        public int GroupSize = 4;

        [Header("Faction")]
        public string Faction = "USA";

        [NonSerialized]
        public VehicleGroup ControlledGroup;

        public VehicleFormation ControlledFormation;

        [NonSerialized]
        public JVehicle ControlledVehicle;

        private Vector3 MousePosition = Vector3.zero;

        private Vector3 LastCommandPosition = Vector3.zero;

        void Start()
        {
            // The cursor is locked; aiming uses the screen center, never the cursor position.
            TinyCursor.LockState = CursorLockMode.Locked;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(1))
            {
                // Button 1 is the right mouse button; the point sent is the last terrain hit, or
                // Vector3.zero if no ray has hit yet.
                LastCommandPosition = MousePosition;

                // Move group
                if (ControlledGroup != null)
                {
                    ControlledGroup.MoveToPosition(LastCommandPosition);
                }

                // Move formation
                if (ControlledFormation != null)
                {
                    ControlledFormation.MoveToPosition(LastCommandPosition);
                }
            }
        }

        void FixedUpdate()
        {
            // Screen center at a depth of 30000 units; with integer division a 1920x1080 screen
            // gives (960, 540), so the ray runs along the view center.
            Vector3 mousePos = new Vector3(Screen.width / 2, Screen.height / 2, 30000);
            Camera mainCamera = Camera.main;

            if (mainCamera != null)
            {
                Vector3 worldPos = mainCamera.ScreenToWorldPoint(mousePos);

                // The ray is limited to 30000 units and the terrain layer; on a miss MousePosition
                // keeps its previous value.
                if (Physics.Raycast(mainCamera.transform.position, worldPos - mainCamera.transform.position, out RaycastHit result, 30000f, Constants.LayerIDs.Terrain.Mask))
                {
                    MousePosition = result.point;
                }
            }
        }

        public void SpawnGroup()
        {
            // Faction and vehicle data load before spawning so the faction lookup by name and the
            // unit names can resolve.
            Factions.FactionLoader.LoadFactionsSafe();
            VehicleLoader.LoadAllVehiclesSafe();

            ControlledGroup = JVehicle.SpawnVehicleGroup(GroupName, new FormationElement(GroupUnits, GroupSize), Factions.FactionLoader.GetFactionByName(Faction), transform.position, transform.rotation);
            // The group's leader becomes ControlledVehicle.
            ControlledVehicle = ControlledGroup.Leader;

            // Clearing the field on destruction stops Update and DrawShapes from using the
            // destroyed group.
            ControlledGroup.OnGroupDestroyed += _ => ControlledGroup = null;
        }

        public void SpawnFormation()
        {
            Factions.FactionLoader.LoadFactionsSafe();
            VehicleLoader.LoadAllVehiclesSafe();

            ControlledFormation = JVehicle.SpawnVehicleFormation(FormationName, FormationType, FormationUnits, Factions.FactionLoader.GetFactionByName(Faction), transform.position, transform.rotation);
            ControlledFormation.OnFormationDestroyed += _ => ControlledFormation = null;
        }

        public override void DrawShapes(Camera cam)
        {
            base.DrawShapes(cam);

            // Game
            if (ControlledGroup != null)
            {
                ControlledGroup.DrawShapes(cam);
            }

            // Cursor
            using (Shapes.Draw.Command(cam, RenderPassEvent.BeforeRenderingPostProcessing))
            {
                // Draw state is reset first so settings from earlier drawing don't carry into the
                // marker; depth testing is then off, so the marker shows through terrain.
                Draw.ResetAllDrawStates();
                Draw.Color = Color.white;

                Draw.ZTest = CompareFunction.Disabled;
                Draw.ThicknessSpace = Shapes.ThicknessSpace.Pixels;

                Draw.Torus(MousePosition, Vector3.up, 25f, 2f, Color.white);

                Draw.Thickness = 2f;
                Draw.ThicknessSpace = Shapes.ThicknessSpace.Pixels;

                Draw.LineGeometry = LineGeometry.Billboard;

                // A 50-unit vertical line, 2 pixels thick and billboarded, rises from the aim
                // point through the ring.
                Draw.Line(MousePosition, MousePosition + Vector3.up * 50.0f);
            }
        }
    }
}
