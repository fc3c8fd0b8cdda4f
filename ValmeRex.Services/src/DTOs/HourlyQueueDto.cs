/*
 * One hour's queue count and average wait, as plain numbers.
 */
namespace ValmeRex.Services.DTOs;

public class HourlyQueueDto
{
    public int Hour { get; set; }
    public int Count { get; set; }
    public double AverageWait { get; set; }
}
