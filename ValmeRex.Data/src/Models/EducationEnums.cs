/*
 * Education topic categories and content and material formats.
 */
namespace ValmeRex.Data.Models;

public enum EducationCategory { General, PreventiveCare, ChronicDisease, MedicationGuidance, PostProcedure, Nutrition, Exercise, MentalHealth, Pediatric, Maternal, Other = 99 }
/// <summary>
/// EducationMaterialType also names PDF and Video but numbers PDF differently: it is 3 here and 0
/// there.
/// </summary>
public enum EducationContentType { Article, Video, Infographic, PDF, ExternalLink, Other = 99 }
public enum EducationMaterialType { PDF, Video, Link, Text }
