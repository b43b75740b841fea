/*
 * Holds a level section's goal settings and, through AdjustSectionGoalsIfNeeded, reconciles them
 * with what the section actually contains. The hider check runs first, then the falling-tile
 * check; each counts items in the section and rewrites the prefs in place. The treasure goal is
 * recomputed only when findTreasure is set. A goal whose objects are absent is switched off rather
 * than left unreachable, and a missing target amount is filled in from the section.
 */
using App;
using UnityEngine;

namespace Game {
public class SectionPrefs : SerializablePrefs {
  public bool clearFixedNumberOfTiles;
  public int clearFixedNumber0;
  public int clearFixedNumber1;
  public int clearFixedNumber2;
  public int clearFixedNumber3;
  public int clearFixedNumber4;
  public int clearFixedNumber5;
  public int clearFixedNumber6;

  public bool scoreFixedNumberOfPoints;
  public int scoreFixedNumberOfPointsAmount;

  public bool clearFixedNumberOfHiders;
  public int clearFixedHiderAmount;
  public bool breakFixedNumberOfCages;
  public int breakFixedCageAmount;

  public bool clearFixedNumberOfMold;

  public bool findTreasure;
  public int minTreasureWidth = 1;
  public int maxTreasureWidth = 1;
  public int minTreasureHeight = 1;
  public int maxTreasureHeight = 1;

  public int minPossibleTreasureGenCount;
  public int maxPossibleTreasureGenCount;
  public int definiteTreasureTileCount;

  public bool bringDownFixedNumberOfFT;
  public int bringDownFixedFTAmount;
  public int totalFTAmountAtStart;

  public bool debugPressF12ToWin;


  public static void AdjustSectionGoalsIfNeeded(LevelSection section) {
    AdjustHiderGoalInconsistencies(section);
    AdjustFallingTileGoalInconsistencies(section);
    if (section.sectionPrefs.findTreasure) {
      CalculateFindTreasureGoal(section);
    }
  }

  /// <summary>
  /// Stores the controller's definite treasure shape count in the prefs; a count of zero turns the
  /// treasure goal off.
  /// </summary>
  private static void CalculateFindTreasureGoal(LevelSection section) {
    int definiteTreasureTileCount = section.treasureTileController.GetTotalDefiniteTreasureShapeCount();
    section.sectionPrefs.definiteTreasureTileCount = definiteTreasureTileCount;
    if (definiteTreasureTileCount == 0 && section.sectionPrefs.findTreasure) {
      section.sectionPrefs.findTreasure = false;
    }
  }

  /// <summary>
  /// Runs only when the falling-tile goal is on with no amount set. It counts grid cells holding
  /// tile value 37. A nonzero totalFTAmountAtStart takes precedence over that count; otherwise the
  /// count is used, and a count of zero disables the goal.
  /// </summary>
  private static void AdjustFallingTileGoalInconsistencies(LevelSection section) {
    if (section.sectionPrefs.bringDownFixedNumberOfFT && section.sectionPrefs.bringDownFixedFTAmount == 0) {
      int totalFTOnGridAtStart = 0;
      var grid = section.sectionTileGrid;
      for (int x = 0; x < grid.width; x++) {
        for (int y = 0; y < grid.height; y++) {
          if (grid.GetTileAt(x, y) == 37) {
            totalFTOnGridAtStart++;
          }
        }
      }
      // if no value set, fall back to ALL FT on grid at start
      if (section.sectionPrefs.totalFTAmountAtStart == 0) {
        section.sectionPrefs.bringDownFixedFTAmount = totalFTOnGridAtStart;
        if (totalFTOnGridAtStart == 0) {
          section.sectionPrefs.bringDownFixedNumberOfFT = false;
        }
      } else {
        section.sectionPrefs.bringDownFixedFTAmount = section.sectionPrefs.totalFTAmountAtStart;
      }
    }
  }

  private static void AdjustHiderGoalInconsistencies(LevelSection section) {
    var totalHinders = 0;
    // Counts every hider block on the background layer by walking each cell's collection, so a
    // cell holding several blocks counts once per block.
    for (var col = 0; col < section.backgroundLayer.height; col++) {
      for (var row = 0; row < section.backgroundLayer.width; row++) {
        var hiderBlocks = section.backgroundLayer.GetHiderBlocksAt(col, row);
        using (var enumerator = hiderBlocks.GetEnumerator()) {
          while (enumerator.MoveNext()) {
            totalHinders++;
          }
        }
      }
    }
    // Example: with 5 hiders placed, a requested amount of 8 becomes 5, an amount of 0 becomes 5,
    // and an amount of 3 stays 3. With none placed, the goal is disabled and its amount zeroed.
    if (section.sectionPrefs.clearFixedNumberOfHiders) {
      if (totalHinders == 0) {
        section.sectionPrefs.clearFixedNumberOfHiders = false;
        section.sectionPrefs.clearFixedHiderAmount = 0;
      } else if (totalHinders < section.sectionPrefs.clearFixedHiderAmount) {
        // amount specified greater than actual hiders placed, use total
        section.sectionPrefs.clearFixedHiderAmount = totalHinders;
      } else if (section.sectionPrefs.clearFixedHiderAmount == 0) {
        section.sectionPrefs.clearFixedHiderAmount = totalHinders;
      }
    }
  }
}
}
