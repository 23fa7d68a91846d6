using System;

public class SkillEditorBattleParams
{
    public int DamageValue;
    public DamageCondition DamageCondition;
}

[Flags]
public enum DamageCondition
{
    None = 0,
    Critical = 1,
    Dodge = 2,
    SeriousInjury = 4,
    Die = 8,
}
