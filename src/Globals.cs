using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State shared by every scene: the chosen village, training options and the event server.
/// </summary>
public class Globals : Singleton<Globals>
{
    public string currentVillage;
    public bool isTraining;
    public string trainingRespawnPointName;
    public bool showTutorial = true;

    /// <summary>
    /// Scene name to display name; built in code because Unity can't serialise a dictionary.
    /// </summary>
    public Dictionary<string, string> LEVEL_NAMES = new Dictionary<string, string>();

    public bool infiniteDash;
    public bool infiniteMeter;
    public bool invincibleTargets;

    /// <summary>
    /// The player's id on the event platform, set by the host.
    /// </summary>
    public string externalId;

    /// <summary>
    /// Base address of the event server, a setting.
    /// </summary>
    public string HENS_URL;

    /// <summary>
    /// Minutes, seconds and hundredths, the hundredths floored: 83.456 gives "01:23.45".
    /// </summary>
    public static string formatTime(float time, bool showMilliseconds)
    {
        int fraction = showMilliseconds ? 1000 : 100;
        int total = Mathf.FloorToInt(time * fraction);
        int seconds = total / fraction;
        return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00") + "." + (total % fraction).ToString(showMilliseconds ? "000" : "00");
    }
}
