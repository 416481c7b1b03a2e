using EB.Sparx;

// Opponent panel in simultaneous race
public class SimRaceOpponentInfo : SimRacePlayerInfo
{
}
