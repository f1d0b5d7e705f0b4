// Keys of a lobby's properties (CreateServerUI writes them, the lobby lists read them)
public static class CustomSpawner
{
    public const string LEVEL = "level", IS_RANDOM = "random", POCET_JAMIEK = "pocetJamiek", STARTHOLE = "startHole", TYPE = "type";
}
