using System;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// ML prediction model configuration
/// </summary>
public class PredictionModel : NamedEntity
{
    /// <summary>
    /// Type of prediction (NoShow, Readmission, DiseaseRisk)
    /// </summary>
    [Required]
    [MaxLength(50)]
    public string ModelType { get; set; } = "NoShow";
    
    /// <summary>
    /// Free text up to 50 characters; nothing here ties it to the file named by ModelPath.
    /// </summary>
    [MaxLength(50)]
    public string? Version { get; set; }
    
    /// <summary>
    /// Set to construction time in UTC unless a stored or assigned value replaces it.
    /// </summary>
    public DateTime TrainedDate { get; set; } = DateTime.UtcNow;
    
    public bool IsActive { get; set; } = true;
    
    /// <summary>
    /// Model accuracy (0-1)
    /// </summary>
    public decimal? Accuracy { get; set; }
    
    /// <summary>
    /// Model precision (0-1)
    /// </summary>
    public decimal? Precision { get; set; }
    
    /// <summary>
    /// Model recall (0-1)
    /// </summary>
    public decimal? Recall { get; set; }
    
    /// <summary>
    /// Features used by the model (JSON array)
    /// </summary>
    [MaxLength(2000)]
    public string? Features { get; set; }
    
    /// <summary>
    /// Path to the serialized model file
    /// </summary>
    [MaxLength(500)]
    public string? ModelPath { get; set; }
}
