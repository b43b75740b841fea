/*
 * Each TileClearController creates and keeps its own FXSpawnController.
 */
namespace Game
{
    public class TileClearController
    {
        private FXSpawnController fxOnClear = new FXSpawnController();
    }
}
