/*
 * Confirms the achievement when the equipped teeth include at least two Diamond-colored ones.
 */
using LuckyTower.CharacterSystem;

public class WeirdFlexAchievementTracker : AchievementTracker
{
    private const int c_requiredDiamondTeethCount = 2;

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackEquip(CharacterStats.Equipment currentEquipment)
    {
        // Recounted from scratch on every equip; for example, Diamond, Diamond and one other color
        // give 2, which confirms.
        int diamondCount = 0;
        foreach (WanstTooth tooth in currentEquipment.Teeth)
            if (tooth.Color == WanstTooth.ToothColor.Diamond)
                ++diamondCount;

        if(diamondCount >= c_requiredDiamondTeethCount)
            ConfirmAchievementProgress();
    }
}
