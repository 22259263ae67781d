namespace Falcon.UniversalAircraft
{
	public partial class UniAircraft
	{
		#region Static Methods

		/// <summary>
		/// True only for the aircraft held in Player. A destroyed or missing aircraft is never the
		/// player.
		/// </summary>
		private static bool IsPlayer(UniAircraft aircraft)
		{
			return aircraft != null && aircraft == Player;
		}

		#endregion Static Methods
	}
}
