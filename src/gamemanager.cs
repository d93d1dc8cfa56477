/// <summary>
/// Static zombie count and score, shared by every script and kept across scenes.
/// </summary>
public class gamemanager
{
    public static int zombies;

    public static int SCORE;
}
