public enum SkillRangeType
{
    one,
    SmallRow,
    MiddleRow,
    SmallColumn,
    MiddleColumn,
    SmallRice,
    MiddleRice,
    BigRice,
    SmallCube,
    MiddleCube,
    BigCube,
}

public enum EmSkillPosition
{
    Chest,
    Foot,
}
