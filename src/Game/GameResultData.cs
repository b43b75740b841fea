/*
 * Holds one game's outcome: a win flag, score, stars and a key flag.
 */
namespace Game
{
    public class GameResultData
    {
        public bool gameWon;
        public int score;
        public int stars;
        public bool key;
    }
}
