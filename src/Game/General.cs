/*
 * Declares three small enumerations. Only the overlay layer kinds have explicit values, 0 through
 * 8; the other two number from 0 in order.
 */
namespace Game
{
	public enum LoaderTrigger
	{
		Street,
        LevelSelect,
        Level,
	}

	public enum LoaderSceneType
	{
		LoaderSceneNew,
		LoaderMenuScene,
	}

	public enum OverlayTileLayerType
	{
		Background = 0,
        Dust = 1,
        Item = 2,
        Hider = 3,
        Treasure = 4,
        Cage = 5,
        Cover = 6,
        Modifier = 7,
        Obscurity = 8,
	}
}
