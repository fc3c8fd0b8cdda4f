/*
 * Research study status and the status of a research subject.
 */
namespace ValmeRex.Data.Models;

public enum ResearchStudyStatus { Draft, Active, AdministrativelyCompleted, Closed, Withdrawn }
public enum ResearchSubjectStatus { Candidate, Eligible, Enrolled, OnStudy, Withdrawn, Completed }
