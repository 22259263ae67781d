/*
 * Integer IDs for the Rewired input system, in two groups: Maps holds seven map IDs, and the
 * nested classes under RewiredConstants.Action hold action IDs sorted by area, namely camera,
 * system, flight, view, weapons, UI and map. Each action constant carries Rewired's
 * ActionIdFieldInfo attribute with a category name and a display name; that is metadata, and
 * callers pass only the int. These numbers must equal the IDs configured in Rewired's input data,
 * so changing one here alone points code at another action or at none. Every action ID below is
 * distinct, but the IDs are neither contiguous nor sorted.
 */
using Rewired;
using UnityEngine;

namespace Falcon
{
	/// <summary>
	/// Map IDs are separate numbers from action IDs even where names repeat: Maps.Weapons is 8
	/// while View_Control.Weapons is 72, and Maps.UI is unrelated to the Action.UI class.
	/// Declaration order does not follow value, since Camera is 11 while Weapons is 8.
	/// </summary>
	public static class Maps
	{
		/// <summary>
		/// Default is 0, so an int map field left at its default value refers to this map.
		/// </summary>
		public const int Default = 0;
		public const int Flight = 3;
		public const int Camera = 11;
		public const int Weapons = 8;
		public const int View = 4;
		public const int Map = 9;
		public const int UI = 10;
	}

	namespace RewiredConstants
	{
		/// <summary>
		/// Inside the Falcon.RewiredConstants namespace the name Action resolves to this class
		/// before System.Action, so code there that wants the delegate type has to write
		/// System.Action.
		/// </summary>
		public static class Action
		{
			/// <summary>
			/// Zoom has both buttons and an axis: ZoomIn 112 and ZoomOut 113 are separate actions
			/// from ZoomAxis 114, and no constant here uses 115 before QuickZoom 116.
			/// </summary>
			public static class Camera_Control
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Mouse Free Look")]
				public const int CameraFreeLook = 89;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Pitch Camera")]
				public const int CameraPitch = 81;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Yaw Camera")]
				public const int CameraYaw = 82;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Longitudinal")]
				public const int CameraForward = 93;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Lateral")]
				public const int CameraRight = 94;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Vertical")]
				public const int CameraVertical = 95;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Camera Speed")]
				public const int CameraSpeed = 97;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Turbo")]
				public const int CameraTurbo = 96;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Center Camera")]
				public const int CameraCenter = 84;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Zoom In")]
				public const int CameraZoomIn = 112;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Zoom Out")]
				public const int CameraZoomOut = 113;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Zoom (Axis)")]
				public const int CameraZoomAxis = 114;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Manipulate the ingame cameras", friendlyName = "Quick Zoom")]
				public const int CameraQuickZoom = 116;
			}
			/// <summary>
			/// System actions; the class name matches the map constant Maps.Default (0), but these
			/// members are action IDs, not map IDs.
			/// </summary>
			public static class Default
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "System", friendlyName = "Reload TrackIR")]
				public const int ResetTrackIR = 17;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "System", friendlyName = "Pause Game")]
				public const int PauseGame = 56;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "System", friendlyName = "Open Menu")]
				public const int OpenMenu = 57;
			}
			/// <summary>
			/// Digital and axis inputs for the same control are separate actions: throttle up and
			/// down are 3 and 4 with the axis at 5, VTOL raise and lower are 9 and 10 with the axis
			/// at 11, and brakes have axis 52, momentary 53 and toggle 54. Most IDs here lie
			/// between 0 and 54, with ToggleEngine 106, ThrottleZero 110, ThrottleMax 111 and
			/// Afterburner 117 far outside that block.
			/// </summary>
			public static class Flight_Control
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Pitch Axis")]
				public const int Pitch = 0;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Roll Axis")]
				public const int Roll = 1;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Yaw Axis")]
				public const int Yaw = 2;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Throttle Up (Digital)")]
				public const int ThrottleUp = 3;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Throttle Down (Digital)")]
				public const int ThrottleDown = 4;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Throttle Axis")]
				public const int ThrottleAxis = 5;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Instantly Zero Throttle")]
				public const int ThrottleZero = 110;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Instantly Max Throttle")]
				public const int ThrottleMax = 111;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Toggle Afterburner")]
				public const int Afterburner = 117;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Toggle Landing Gear")]
				public const int GearToggle = 6;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Toggle Flaps")]
				public const int FlapsToggle = 7;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "VTOL Raise Nozzle")]
				public const int VTOLRaise = 9;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "VTOL Lower Nozzle")]
				public const int VTOLLower = 10;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "VTOL Nozzle (Axis)")]
				public const int VTOLAxis = 11;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Brake (Axis)")]
				public const int BrakeAxis = 52;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Brakes (Momentary)")]
				public const int BrakesMomentary = 53;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Brakes (Toggle)")]
				public const int BrakesToggle = 54;

				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Essentials of Flight", friendlyName = "Toggle Engine")]
				public const int ToggleEngine = 106;
			}
			/// <summary>
			/// View IDs are scattered: External is 13 and Chase 14, while their Previous variants
			/// are 98 and 90.
			/// </summary>
			public static class View_Control
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Cockpit")]
				public const int Cockpit = 12;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "External")]
				public const int External = 13;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "External (Previous)")]
				public const int ExternalPrev = 98;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Chase")]
				public const int Chase = 14;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Chase (Previous)")]
				public const int ChasePrev = 90;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Hardpoint")]
				public const int Hardpoint = 60;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Flyby (Static)")]
				public const int FlybyStatic = 15;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Flyby (Follow)")]
				public const int FlybyFollow = 99;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Padlock (Cockpit)")]
				public const int PadlockCockpit = 103;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Weapons")]
				public const int Weapons = 72;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Vehicles")]
				public const int Vehicles = 61;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Change between camera views", friendlyName = "Free Camera")]
				public const int FreeCamera = 16;
			}
			/// <summary>
			/// ChaffFlare 109 is its own action ID, separate from Chaff 107 and Flares 108, so
			/// reading those two does not report it.
			/// </summary>
			public static class Weapon_Control
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Fire Gun")]
				public const int FireGun = 58;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Release Weapon")]
				public const int ReleaseWeapon = 59;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Select Next Weapon")]
				public const int NextWeapon = 71;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Lock Target (Hold to unlock)")]
				public const int LockTargetFront = 100;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Unlock Target")]
				public const int UnlockTarget = 101;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Drop Chaff")]
				public const int Chaff = 107;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Drop Flares")]
				public const int Flares = 108;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Weapon Control", friendlyName = "Drop Chaff Flare")]
				public const int ChaffFlare = 109;
			}
			/// <summary>
			/// Navigation IDs fill 73 to 80 but not in declaration order: Up 73, Right 74, Left 75,
			/// Down 76.
			/// </summary>
			public static class UI
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Navigate up")]
				public const int Up = 73;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Navigate down")]
				public const int Down = 76;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Navigate left")]
				public const int Left = 75;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Navigate right")]
				public const int Right = 74;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Select")]
				public const int Select = 77;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Back")]
				public const int Back = 78;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Tab left")]
				public const int TabLeft = 79;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Actions for UI", friendlyName = "Tab right")]
				public const int TabRight = 80;
			}
			/// <summary>
			/// Map actions use 62 to 70: stick-style axes MapRight 64 and MapUp 65, mouse axes 66
			/// and 67, and zoom 68 to 70, where MapMouseZoom is 70 although it is declared before
			/// the zoom buttons.
			/// </summary>
			public static class Map_Control
			{
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Select")]
				public const int MapSelect = 62;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Drag")]
				public const int MapDrag = 63;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Horizontal")]
				public const int MapRight = 64;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Vertical")]
				public const int MapUp = 65;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Mouse Vertical")]
				public const int MapMouseUp = 66;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Mouse Horizontal")]
				public const int MapMouseRight = 67;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Map Mouse Zoom")]
				public const int MapMouseZoom = 70;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Zoom In")]
				public const int MapZoomIn = 68;
				[Rewired.Dev.ActionIdFieldInfo(categoryName = "Arena map controls", friendlyName = "Zoom In")]
				public const int MapZoomOut = 69;
			}
		}
	}
}
