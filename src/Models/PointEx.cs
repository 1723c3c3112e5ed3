/*
 * A mutable pair of double coordinates, used for the key mapping positions.
 */
namespace ZalveLix.Models;

public class PointEx
{
    public double X { get; set; }
    public double Y { get; set; }
}
