/*
 * At start, subtracts the player's full energy cap from the energy keeper, tagged as a developer
 * addition.
 */
namespace App.UI
{
	using UnityEngine;

	public class DepleteEnergyNow : MonoBehaviour
	{
		private void Start()
		{
			int playerEnergyCap = StaticGameData.GetPlayerEnergyCap();
			StaticGameData.EnergyTimeKeeper.AddLife(-1 * playerEnergyCap, Game.Statistics.EnergyGainSource.DevAdd);
		}

		private void Update()
		{

		}
	}
}
