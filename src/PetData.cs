using System;

/// <summary>
/// Serializable with public fields, the form Unity's JsonUtility serialises.
/// </summary>
[Serializable]
public class PetData
{
    public string externalId;
    public string gameversion;
    public string village;
}
