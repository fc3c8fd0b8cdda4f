namespace ValmeRex.Services.DTOs;

public class PatientDemographicsDto
{
    public Dictionary<string, int> AgeGroupDistribution { get; set; }
    public string? BloodTypeDistribution { get; set; }
    public string? GenderDistribution { get; set; }
}
