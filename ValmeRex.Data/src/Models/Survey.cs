/*
 * A titled survey with a description, active and anonymous flags that default to true and false,
 * and its questions, which start as an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace ValmeRex.Data.Models
{
    public class Survey : BaseEntity
    {
        [Required]
        [MaxLength(200)]
        public string Title { get; set; } = string.Empty;

        [MaxLength(1000)]
        public string Description { get; set; }

        public bool IsActive { get; set; } = true;

        public bool IsAnonymous { get; set; } = false;

        public virtual ICollection<SurveyQuestion> Questions { get; set; } = new List<SurveyQuestion>();
    }
}
