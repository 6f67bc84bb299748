/// <summary>
/// Seeded generator (Park-Miller minimal standard) whose sequence depends only on its seed, so a
/// spell replays the same way for the same cell and frame on every device.
/// </summary>
public class CustomRandom
{
    private const int Modulus = 2147483647;
    private const int Multiplier = 48271;

    private int _state;

    private CustomRandom(int seed)
    {
        _state = (int)((uint)seed % (Modulus - 1)) + 1;
    }

    /// <summary>
    /// The generator for a falling spell cast at cell (x, y) on frame initialFrame.
    /// </summary>
    public static CustomRandom CreateRandomStoneFall(int x, int y, int initialFrame)
    {
        unchecked
        {
            int seed = x * 73856093 ^ y * 19349663 ^ initialFrame * 83492791;
            return new CustomRandom(seed);
        }
    }

    /// <summary>
    /// Next value in [0, 1).
    /// </summary>
    public double NextDouble()
    {
        _state = (int)((long)_state * Multiplier % Modulus);
        return (_state - 1) / (double)(Modulus - 1);
    }
}
