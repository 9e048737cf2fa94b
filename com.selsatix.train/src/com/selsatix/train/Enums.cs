/*
 * Shared enums for scenes, lesson states and lesson types.
 */
namespace com.selsatix.train
{
    public enum SceneType
    {
        Logo, Login, Main
    }

    public enum LessonState
    {
        none, normal, locked, unpay, download, update
    }

    /// <summary>
    /// UserPrefs stores this as its int value and falls back to Nt when nothing is stored.
    /// </summary>
    public enum LessonType
    {
        Zh = 308,
        Nt = 319,
    }
}
