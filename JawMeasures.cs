/// <summary>
/// Pairs a name with a double length value, stored without checks.
/// </summary>
internal class JawMeasures
{
    public double Legth { get; set; }
    public string Name { get; set; }
}
