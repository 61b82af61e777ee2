/*
 * A difficulty level with a save id and a language key, plus a static table holding the three
 * fixed levels. DifficultyTypeData.Init, called from Data.Init, creates the instances and the
 * array that lookups search.
 */
using UnityEngine;

public class DifficultyType 
{
    public DifficultyType(int saveId, string languageID)
    {
        this.SaveId = saveId;
        this.LanguageID = languageID;
    }

    public int SaveId
    {
        get; set;
    }

    public string LanguageID
    {
        get; set;
    }

   public DifficultyType Clone()
   {
	   // A shallow copy; both members are an int and a string, so the copy shares nothing that can
	   // be changed through it.
	   return (DifficultyType) this.MemberwiseClone();
   }
}

public static class DifficultyTypeData
{
    public static DifficultyType easy;
    public static DifficultyType normal;
    public static DifficultyType hard;

    static DifficultyType[] difficultyTypes;

    /// <summary>
    /// Unknown ids fall back to normal, e.g. save id 7 returns the normal instance; Init must have
    /// run first.
    /// </summary>
    public static DifficultyType GetDifficultyTypeBySaveId(byte saveId)
    {
        for (int i = 0; i < difficultyTypes.Length; i++)
        {
            DifficultyType difficultyType = difficultyTypes[i];
            if (difficultyType.SaveId == saveId)
                return difficultyType;
        }
        return normal;
    }

    /// <summary>
    /// Each call replaces the instances, so references taken before a second call no longer match
    /// the new ones.
    /// </summary>
    public static void Init()
    {
        easy = new DifficultyType(0, "DIFFICULTY_1");
        normal = new DifficultyType(1, "DIFFICULTY_2");
        hard = new DifficultyType(2, "DIFFICULTY_3");

        difficultyTypes = new DifficultyType[]{ easy, normal, hard };
    }

    public static DifficultyType[] GetAllDifficultyTypes()
    {
        return difficultyTypes;
    }
}
