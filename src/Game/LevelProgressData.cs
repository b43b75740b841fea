/*
 * Holds a level's saved progress (stars, score and key flag) and converts it to and from a plain
 * dictionary. Only numStars, score and key go through ToDict and FromDict; the high score lists
 * are not part of that dictionary. RegenerateFakeHighScores builds fake entries from the level's
 * star score thresholds through GenerateFakeUser, and FakeUserData has its own string-valued
 * dictionary form.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;

namespace Game
{

  // Data saved and read between game sessions.
  public class LevelProgressData
  {
    public class RealScoreData
    {
      public string playfabID;
      public int score;
      public int stars;
    }

    public class FakeUserData
    {
      public string displayName = string.Empty;
      public int picID;
      public int score;
      public int gender;

      /// <summary>
      /// Expects all four keys, with string values as ToDict writes them. A missing key throws, and
      /// int.Parse throws on a null or non-numeric value.
      /// </summary>
      public static FakeUserData FromDict(Dictionary<string, object> dict)
      {
        return new FakeUserData
        {
          picID = int.Parse(dict["picID"] as string),
          displayName = dict["displayName"] as string,
          score = int.Parse(dict["score"] as string),
          gender = int.Parse(dict["gender"] as string),
        };
      }

      public static FakeUserData GenerateFakeUser(int score)
      {
        FakeUserData newFakeUser = new FakeUserData();

        // The integer Random.Range excludes its upper bound, so this adds 0 to 900 in steps of
        // 100: score 1000 becomes a value from 1000 to 1900.
        newFakeUser.score = score + (Random.Range(0, 10) * 100);

        // Values 0 to 29 out of 0 to 99 pass, giving 30 in 100 odds.
        bool isFemale = (Random.Range(0, 100) < 30);
        newFakeUser.gender = isFemale ? 1 : 0;
     
        string displayName = isFemale ? femaleNames[Random.Range(0, femaleNames.Count)] : maleNames[Random.Range(0, maleNames.Count)];
        // lastNameDigit is a random capital letter from A to Z.
        char lastNameDigit = (char)('A' + Random.Range(0, 26));
        newFakeUser.displayName = displayName + " " + lastNameDigit + ".";

        newFakeUser.picID = Random.Range(0, 65536);

        return newFakeUser;
      }

      /// <summary>
      /// Every value is written as a string so FromDict can int.Parse it back.
      /// </summary>
      public Dictionary<string, object> ToDict()
      {
        return new Dictionary<string, object>()
        {
          {"picID", this.picID.ToString()},
          {"displayName", this.displayName},
          {"score", this.score.ToString()},
          {"gender", this.gender.ToString()}
        };
      }
    }

    public static List<string> maleNames = new List<string>() { "Tom", "Peter", "John", "Jerry", "Paul", "Adam", "Rob" };
    public static List<string> femaleNames = new List<string>() { "Anna", "Chloe", "Kim", "Leah", "Rita", "Mary" };

    public int numStars = -1; // Number of stars. -1 represents unknown.
    public int score;
    public bool key;
    public List<FakeUserData> fakeHighScores = new List<FakeUserData>();
    public List<RealScoreData> realHighScores = new List<RealScoreData>();

    /// <summary>
    /// True once any positive score has been saved; stars are not checked.
    /// </summary>
    public bool CanAccessNextLevel
    {
      get
      {
        return (score > 0);
      }
    }

    /// <summary>
    /// Values keep their own types here, unlike FakeUserData.ToDict, and FromDict converts them
    /// back with Convert.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
      return new Dictionary<string, object>()
      {
          { "numStars", numStars },
          { "score", score },
          { "key", key },
      };
    }

    /// <summary>
    /// Missing keys keep the defaults: numStars -1, score 0 and key false.
    /// </summary>
    public static LevelProgressData FromDict(Dictionary<string, object> dict)
    {
      LevelProgressData data = new LevelProgressData();

      if (dict.ContainsKey("numStars"))
        data.numStars = System.Convert.ToInt32(dict["numStars"]);

      if (dict.ContainsKey("score"))
        data.score = System.Convert.ToInt32(dict["score"]);

      if (dict.ContainsKey("key"))
        data.key = System.Convert.ToBoolean(dict["key"]);

      return data;
    }

    /// <summary>
    /// Replaces the list with four fake entries, each rounded up: 110% and 80% of the three-star
    /// score, then 120% of the two-star and one-star scores. For star3score 1000 the first two
    /// bases are 1100 and 800, before GenerateFakeUser adds its random bonus.
    /// </summary>
    public void RegenerateFakeHighScores(GlobalPerLevelMetaData glp)
    {
      fakeHighScores.Clear();
      fakeHighScores.Add(FakeUserData.GenerateFakeUser(Mathf.CeilToInt(glp.star3score * 1.1f)));
      fakeHighScores.Add(FakeUserData.GenerateFakeUser(Mathf.CeilToInt(glp.star3score * 0.8f)));
      fakeHighScores.Add(FakeUserData.GenerateFakeUser(Mathf.CeilToInt(glp.star2score * 1.2f)));
      fakeHighScores.Add(FakeUserData.GenerateFakeUser(Mathf.CeilToInt(glp.star1score * 1.2f)));
    }
  }
}
