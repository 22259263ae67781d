/*
 * Holds a snapshot of an aircraft's position, orientation and motion, refreshed by
 * UpdateFlightStats from a Transform and a Rigidbody. Wind from the optional Environment is
 * subtracted before airspeeds, Mach and angle of attack are derived, so these describe motion
 * through the air. Speed and GroundSpeed stay relative to the world. PitchGSmooth carries over
 * between calls, so each call should pass that step's deltaTime.
 */
using U = UnityEngine;
using Falcon.Utilities;
using Falcon.Constants;
using Falcon.World;

namespace Falcon.Vehicles
{
	public class FlightStats
	{
		//Position/Velocity
		public U.Vector3 Position = U.Vector3.zero;

		public float PitchG;
		public float PitchGSmooth;

		public float Altitude;
		public float AltitudeAGL;
		public float AltitudeFeet;
		public float AltitudeFeetAGL;

		public float Mach;

		public float AngleOfAttack;

		public float Speed;

		public float IndicatedAirspeed;
		public float IndicatedAirspeedKnots;
		public float TrueAirspeed;
		public float TrueAirspeedKnots;

		public float GroundSpeed;
		public float GroundSpeedKnots;

		public U.Vector3 Velocity = U.Vector3.zero;
		public U.Vector3 VelocityRelativeToWind = U.Vector3.zero;

		public U.Vector3 AngularVelocity = U.Vector3.zero;
		public U.Vector3 AngularVelocityDegrees = U.Vector3.zero;

		public U.Vector3 LocalAngularVelocity = U.Vector3.zero;
		public U.Vector3 LocalAngularVelocityDegrees = U.Vector3.zero;

		public U.Vector3 LocalVelocity = U.Vector3.zero;
		public U.Vector3 LocalVelocityRelativeToWind = U.Vector3.zero;

		public U.Vector3 Forward = U.Vector3.zero;
		public U.Vector3 Up = U.Vector3.zero;
		public U.Vector3 Right = U.Vector3.zero;

		public U.Vector3 EulerAngles = U.Vector3.zero;

		public bool IsParked;

		public void UpdateFlightStats(U.Transform transform, U.Rigidbody rigidbody, Environment environment, float deltaTime)
		{
			Position = transform.position;
			// Adds the floating-origin shift so that altitude stays absolute after the world is
			// recentred.
			Altitude = Position.y + FloatingOrigin.TotalOffset.y;
			AltitudeFeet = Altitude * Units.MetersToFeet;
			AltitudeAGL = TerrainTools.GetHeightAboveTerrainAtPosition(Position);
			AltitudeFeetAGL = AltitudeAGL * Units.MetersToFeet;

			Forward = transform.forward;
			Up = transform.up;
			Right = transform.right;

			EulerAngles = transform.eulerAngles;

			//Get velocity, ground speed, true and indicated airspeed
			Velocity = rigidbody.velocity;
			// Counts all motion, including sideslip and climb, and ignores wind.
			Speed = Velocity.magnitude;
			U.Vector3 wind = environment != null ? environment.WindVelocityMS : U.Vector3.zero;
			U.Vector3 forwardVel = transform.InverseTransformDirection(Velocity - wind);
			// Only the forward component of air-relative velocity counts as true airspeed, so the
			// value is negative when moving backward through the air.
			TrueAirspeed = forwardVel.z;
			TrueAirspeedKnots = TrueAirspeed * Units.MetersPerSecondToKnots;
			IndicatedAirspeed = TrueAirspeed * Atmosphere.TASToIASAtAltitudeMeters(Altitude);
			IndicatedAirspeedKnots = IndicatedAirspeed * Units.MetersPerSecondToKnots;

			VelocityRelativeToWind = Velocity - wind;

			LocalVelocity = transform.InverseTransformDirection(Velocity);
			LocalVelocityRelativeToWind = transform.InverseTransformDirection(VelocityRelativeToWind);
			// Horizontal speed only; vertical velocity is dropped.
			GroundSpeed = new U.Vector3(Velocity.x, 0, Velocity.z).magnitude;
			GroundSpeedKnots = GroundSpeed * Units.MetersPerSecondToKnots;

			//Angular Velocity
			AngularVelocity = rigidbody.angularVelocity;
			// Radians per second converted to degrees per second.
			AngularVelocityDegrees = AngularVelocity * 57.29578f;
			LocalAngularVelocity = transform.InverseTransformDirection(AngularVelocity);
			LocalAngularVelocityDegrees = LocalAngularVelocity * 57.29578f;

			//Mach
			Mach = TrueAirspeedKnots / Atmosphere.SpeedOfSoundKtAtAltitudeMeters(Altitude);

			//Angle of attack
			U.Vector3 localForwardVel = LocalVelocityRelativeToWind;
			// Drops sideslip so the angle is measured in the pitch plane only; the sign follows
			// the opposite of the local vertical velocity.
			localForwardVel.x = 0f;
			// Example: a local air velocity of (0, -5, 100) gives an angle of about 2.86 degrees,
			// and the negative y makes the result positive.
			AngleOfAttack = U.Vector3.Angle(U.Vector3.forward, localForwardVel) * -U.Mathf.Sign(localForwardVel.y);

			//PitchG
			PitchG = FlightCalculator.CalculatePitchG(transform, rigidbody);
			// Eases from the previous smoothed value toward PitchG at rate 10.
			PitchGSmooth = SmoothDamp.Move(PitchGSmooth, PitchG, 10f, deltaTime);

		}

	}
}
