/*
 * Task categories, with Other at 99 after Communication (7).
 */
namespace ValmeRex.Data.Models;

public enum TaskCategory { Clinical, Administrative, LabReview, PrescriptionReview, FollowUp, ChartCompletion, Billing, Communication, Other = 99 }
