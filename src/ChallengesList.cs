/*
 * Holds the configured challenge presets and resolves a stored preset id back to one of them. When
 * no preset has that id, it falls back to the preset whose coin reward is closest to the given
 * value.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class ChallengesList : MonoBehaviour
{
    public List<ChallengePreset> ChallengePresets = new List<ChallengePreset>();

    public ChallengePreset TryGetById(string id, int coinsReward)
    {
        var result = ChallengePresets.FirstOrDefault(p => p.Id == id);
        if (result == null)
        {
            Debug.LogWarning(name + ": No preset with such a name. Trying to find the most similar in terms of reward.");

            // The strict comparison keeps the first preset on a tie: rewards 100 and 200 against
            // 150 both differ by 50, so the 100 preset wins. With an empty list the result stays
            // null.
            int minDelta = Int32.MaxValue;
            foreach (var preset in ChallengePresets)
            {
                if (Mathf.Abs(preset.CoinsReward - coinsReward) < minDelta)
                {
                    minDelta = Mathf.Abs(preset.CoinsReward - coinsReward);
                    result = preset;
                }
            }
        }

        return result;
    }
}

[Serializable]
public class ChallengePreset
{
    public string Id;
    public string Name;
    public Sprite Picture;
    public Sprite Picture2;
    public Sprite Picture3;

    public int CoinsPrice;
    public int LivesDamage;
    public int VehicleDamageSeconds;
    public int CoinsReward;
    public int HintsReward;
    public int DonutsReward;
    public int AvoidDonutsPrice;
    public int RecoveryDonutsPrice;
    public int SecondsPerQuestion;
    public int SecondsPerLevel;
    public int LevelsToBeat;
}
