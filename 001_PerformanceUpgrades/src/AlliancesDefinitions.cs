/// <summary>Fixed values of the crew screens.</summary>
public static class AlliancesDefinitions
{
    /// <summary>Where an emblem stands in the crews' divisions; None for an emblem shown outside them (no division border colour).</summary>
    public static class Axis
    {
        public const int None = AllianceEmblemHelper.INVALID_DIVISION;
    }
}
