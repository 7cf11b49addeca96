/// <summary>
/// Pairs an integer S with a double Time as one series item.
/// </summary>
public class SampleVx
{
    public int S { get; set; }
    public double Time { get; set; }
}
