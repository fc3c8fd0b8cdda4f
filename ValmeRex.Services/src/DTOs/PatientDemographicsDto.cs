/*
 * Counts patients by age group, blood type and gender, each as a label-to-count map that starts
 * empty.
 */
namespace ValmeRex.Services.DTOs;

public class PatientDemographicsDto
{
    public Dictionary<string, int> AgeGroupDistribution { get; set; } = new();
    public Dictionary<string, int> BloodTypeDistribution { get; set; } = new();
    public Dictionary<string, int> GenderDistribution { get; set; } = new();
}
