using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Prediction result for a specific instance
/// </summary>
public class PredictionResult : BaseEntity
{
    /// <summary>
    /// Required link to the producing model; PatientId and BookingId are each optional.
    /// </summary>
    public Guid PredictionModelId { get; set; }
    
    public Guid? PatientId { get; set; }
    
    public Guid? BookingId { get; set; }
    
    [MaxLength(50)]
    public string PredictionType { get; set; } = "NoShow";
    
    /// <summary>
    /// Predicted probability (0-1)
    /// </summary>
    public decimal PredictedProbability { get; set; }
    
    /// <summary>
    /// Stored as text beside PredictedProbability; nothing in this class derives one from the
    /// other.
    /// </summary>
    [MaxLength(20)]
    public string? RiskLevel { get; set; } // Low, Medium, High
    
    public DateTime PredictionDate { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// Actual outcome (for validation/feedback)
    /// </summary>
    public bool? ActualOutcome { get; set; }
    
    [MaxLength(4000)]
    public string? FeatureValuesJson { get; set; }

    public virtual PredictionModel PredictionModel { get; set; } = null!;
    public virtual Patient? Patient { get; set; }
}
