/*
 * Checks that player progress survives a restart and is wiped on demand, and that a missing or
 * cut-off progress file gives fresh progress. A restart is imitated by
 * StaticGameData.ResetStaticData followed by InitializeGameDataOnce. The corrupt case writes
 * PlayerProgress.json under Application.persistentDataPath before startup and counts the error
 * logs.
 */
using System.Collections.Generic;
using System.IO;
using App;
using Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BootSaveTests
    {
        [Fact]
        public void PostedLevelResultIsSavedAndLoadedBackAtTheNextBootUntilProgressIsWiped()
        {
            BootWorld.Fresh();
            StaticGameData.InitializeGameDataOnce();
            StaticGameData.LaunchLevelWithLoaderNew("LevelFiles/level2", "Room1", 1);
            StaticGameData.PostGameResultData(new GameResultData { gameWon = true, score = 250, stars = 2, key = true });

            StaticGameData.ResetStaticData();
            StaticGameData.InitializeGameDataOnce();
            LevelProgressData level = StaticGameData.GetLevelProgressData(1);
            Assert.Equal((250, 2, true), (level.score, level.numStars, level.key));
            // The result of level index 1 comes back from the file, and the last played index
            // reads 2.
            Assert.Equal(2, StaticGameData.CurrentProgressData.lastPlayedLevelIdx);

            // After the wipe a reset must not reload the saved result: score and last played index
            // are both back to 0.
            StaticGameData.ObliterateProgressData();
            StaticGameData.ResetStaticData();
            Assert.Equal(0, StaticGameData.GetLevelProgressData(1).score);
            Assert.Equal(0, StaticGameData.CurrentProgressData.lastPlayedLevelIdx);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("{\"levelProgress\":{\"1\":")]
        public void MissingOrCorruptProgressFileGivesFreshProgress(string fileText)
        {
            BootWorld.Fresh();
            if (fileText != null)
            {
                File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerProgress.json"), fileText);
            }
            List<string> errors = new List<string>();
            Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

            StaticGameData.InitializeGameDataOnce();

            Assert.Equal(3, StaticGameData.CurrentProgressData.levelProgress.Count);
            Assert.Equal(0, StaticGameData.GetLevelProgressData(1).score);
            // Only the cut-off file may log the corrupt-file error, and only once; a missing file
            // logs none.
            Assert.Equal(fileText == null ? 0 : 1, errors.FindAll(e => e.Contains("Progress file is corrupt")).Count);
        }
    }
}
