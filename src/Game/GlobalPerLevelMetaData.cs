/*
 * Holds a level's three star score thresholds and its secret mission goal, copied field by field
 * from a GlobalPerLevelPrefs; HasSecretMission is true for any goal other than Disabled.
 */
namespace Game
{
	public class GlobalPerLevelMetaData : App.SerializablePrefs 
	{
		public int star1score = 1000;
		public int star2score = 2000;
		public int star3score = 3000;

		public GlobalPerLevelPrefs.SecretMissionGoal secretMissionGoal;

		public GlobalPerLevelMetaData() {}

		public GlobalPerLevelMetaData(GlobalPerLevelPrefs levelPrefs)
		{
			star1score = levelPrefs.star1score;
			star2score = levelPrefs.star2score;
			star3score = levelPrefs.star3score;

			secretMissionGoal = levelPrefs.secretMissionGoal;
		}

		public bool HasSecretMission
		{
			get 
			{
				return secretMissionGoal != GlobalPerLevelPrefs.SecretMissionGoal.Disabled;
			}
		}
	}
}
