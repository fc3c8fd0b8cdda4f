using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models;

/// <summary>
/// Pre-visit questionnaire templates
/// </summary>
public class PreVisitQuestionnaire : NamedEntity
{
    [MaxLength(500)]
    public string? Description { get; set; }
    
    /// <summary>
    /// Visit type this questionnaire applies to
    /// </summary>
    [MaxLength(50)]
    public string? VisitType { get; set; }
    
    /// <summary>
    /// Questions in JSON format
    /// </summary>
    [MaxLength(4000)]
    public string? QuestionsJson { get; set; }
    
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Starts empty so responses can be added without a null check.
    /// </summary>
    public virtual ICollection<PreVisitResponse> Responses { get; set; } = new List<PreVisitResponse>();
}
